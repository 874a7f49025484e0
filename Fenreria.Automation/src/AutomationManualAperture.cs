/*
 * Maps the result engine's manual aperture onto the automation interface, converting its shape
 * enum and casting its geometry to int. It can also produce a per-pixel inclusion mask for the
 * most recently distributed frame. The result engine, the data-source trunk and the frame buffer
 * are resolved in the constructor and throw if any is missing. The aperture itself is looked up
 * lazily on first use and then cached.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
	public class AutomationManualAperture : SingletonRefObject, IAManualAperture
	{
		private readonly ISupportGetInterfaceX _resultEngine;
		private IManualAperture _manualAperture;
		private IFrameBuffer _framebuffer;

		public AutomationManualAperture(ISupportGetInterfaceX trunk)
		{
			_resultEngine = (trunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportGetInterfaceX) ?? throw new AutomationCoreCorruptionException(nameof(ResultEngineInterfaces.RESULT_ENGINE));
			var datasource = (trunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk) ?? throw new AutomationCoreCorruptionException(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));
			_framebuffer = (datasource.GetInterfaceX(nameof(DataSourceInterfaces.FRAMEBUFFER)) as IFrameBuffer) ?? throw new AutomationCoreCorruptionException(nameof(DataSourceInterfaces.FRAMEBUFFER));
		}

		public bool IsEnabled
		{
			get => Aperture.IsEnabled;
			set => Aperture.IsEnabled = value;
		}

		public AApertureShape Shape
		{
			get
			{
				var aperture = Aperture;
				return aperture.Shape == ApertureShape.Ellipse ? AApertureShape.Ellipse : AApertureShape.Rectangle;
			}
			// Every shape other than Ellipse is treated as Rectangle in both directions.
			set => Aperture.Shape = (value == AApertureShape.Ellipse) ? ApertureShape.Ellipse : ApertureShape.Rectangle;
		}

		public int CenterX
		{
			get => (int)Aperture.CenterX;
			set => Aperture.CenterX = value;
		}

		public int CenterY
		{
			get => (int)Aperture.CenterY;
			set => Aperture.CenterY = value;
		}

		public int Width
		{
			get => (int)Aperture.Width;
			set => Aperture.Width = value;
		}

		public int Height
		{
			get => (int)Aperture.Height;
			set => Aperture.Height = value;
		}

		public double Rotation
		{
			get => Aperture.Rotation;
			set => Aperture.Rotation = value;
		}



		public bool[] ApertureMask
		{
			get
			{
				// The mask is sized to this frame, so its length follows the frame's dimensions
				// rather than the aperture's.
				var f = _framebuffer.LastDistributedFrame;
				var ret = new bool[f.Width * f.Height];
				// The aperture's limiting format is broken into horizontal pixel runs on this
				// frame.
				var lines = new LineCollection(f, Aperture.LimitingFormat);
				foreach (var line in lines.Lines)
				{
					// Each run lies on the single row Start.Y, and indexing is row-major.
					var offset = (int)(line.Start.Y * f.Width);
					// The End.X bound is inclusive, so with Width 100, a run from (5, 2) to (8, 2)
					// sets indices 205 to 208.
					for (var i = offset + (int)(line.Start.X); i <= offset + line.End.X; i++)
					{
						ret[i] = true;
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Resolved from the result engine on first use and cached; a null lookup throws.
		/// </summary>
		private IManualAperture Aperture
		{
			get
			{
				if (_manualAperture == null)
				{
					_manualAperture = _resultEngine.GetInterfaceX(ResultEngineInterfaces.MANUAL_APERTURE.ToString()) as IManualAperture;
					if (_manualAperture == null)
					{
						throw new AutomationCoreCorruptionException(ResultEngineInterfaces.MANUAL_APERTURE.ToString());
					}
				}
				return _manualAperture;
			}
		}
	}
}
