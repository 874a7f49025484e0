/*
 * Holds the pan offset and zoom factor of a 2D beam image, clamps both into ranges, and notifies
 * registered pan and zoom listeners when they change. The allowed translation comes from the
 * listeners' own limits, and the zoom limit from the latest frame's size. The constructor
 * registers the instance with the data source trunk's frame computer manager, so both must be
 * reachable from the given trunk. A frame of a new size resets pan and zoom. State saves and
 * restores as a translation and a scale.
 */
using System;
using System.Linq;
using Fenreria.Interfaces.BeamDisplay;
using System.Windows;
using System.Windows.Threading;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

namespace Fenreria.BeamDisplay
{
	public class PanZoom2D : IPan2D, IZoom, IFrameComputer
	{
		ICoreLogicTrunk _beamDisplayTrunk;

		private Point _translation = new Point(0, 0); // x,y
		private double _scale = 1; // scale down / up

		/// <summary>
		/// The size stays zero until a frame with data arrives, which leaves the scale unbounded
		/// above.
		/// </summary>
		private Size _lastImageSize = new Size(0, 0);

        public PanZoom2D(ICoreLogicTrunk beamDisplayTrunk)
		{
			_beamDisplayTrunk = beamDisplayTrunk;
			ICoreLogicTrunk dataSource = _beamDisplayTrunk.GetInterfaceX(nameof(Fenreria.Interfaces.DataSource.DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;
			(dataSource.GetInterfaceX(Fenreria.Interfaces.DataSource.DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers).AddFrameComputer(this);
		}


		#region SetKeys

		private void SetScale(double value)
		{
			_scale = value;
            // if scale is 1 reset translation:
            if (_scale == 1)
            {
                Translation = new Point(0, 0);
            }

			_zoom2DChangeCallbacks.CallAll(cb => cb.ScaleChanged(this));
		}

		private void SetTranslation(Point value)
		{
			_translation = value;
			
			_pan2DChangeCallbacks.CallAll(cb => cb.TranslationChanged(this));
		}

		#endregion
		#region Properties for Translation, Scale

		/// <summary>
		/// Translation of image on control
		/// </summary>
		public Point Translation
		{
			get
			{
				return _translation;
			}
			set
			{
				double minX, minY;
				GetTranslationXRange(out minX, out double maxX);
				GetTranslationYRange(out minY, out double maxY);
				value.X = Math.Min(Math.Max(minX, value.X), maxX);
				value.Y = Math.Min(Math.Max(minY, value.Y), maxY);

				if (value == _translation)
				{
					return;
				}
				SetTranslation(value);
			}
		}

        /// <summary>
        /// Gets the allowable X-translation range
        /// </summary>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <param name="minIn">Default minimum value</param>
        /// <param name="maxIn">Default maximum value</param>
        public void GetTranslationXRange(out double min, out double max, int minIn = -int.MaxValue, int maxIn = int.MaxValue)
        {
            // The range is the intersection of every registered pan listener's MinTranslation and
            // MaxTranslation on this axis. With no listeners it keeps the defaults, ±int.MaxValue.
            min = minIn;
            max = maxIn;
            foreach(IPan2DChange translationChange in _pan2DChangeCallbacks.GetCallbacks())
            {
                min = Math.Max(translationChange.MinTranslation.X, min);
                max = Math.Min(translationChange.MaxTranslation.X, max);
            }
        }

        /// <summary>
        /// Gets the allowable Y-translation range
        /// </summary>
        /// <param name="min">Minimum value</param>
        /// <param name="max">Maximum value</param>
        /// <param name="minIn">Default minimum value</param>
        /// <param name="maxIn">Default maximum value</param>
        public void GetTranslationYRange(out double min, out double max, int minIn = -int.MaxValue, int maxIn = int.MaxValue)
        {
            min = minIn;
            max = maxIn;
            foreach (IPan2DChange translationChange in _pan2DChangeCallbacks.GetCallbacks())
            {
                min = Math.Max(translationChange.MinTranslation.Y, min);
                max = Math.Min(translationChange.MaxTranslation.Y, max);
            }
        }

		/// <summary>
		/// Zoom, limited to the range given by GetScaleRange
		/// </summary>
		public double Scale
		{
			get
			{
				return _scale;
			}
			set
			{
                GetScaleRange(out double minimum, out double maximum);

                value = Math.Min(Math.Max(value, minimum), maximum);

				if (value == _scale)
				{
					return;
				}
				SetScale(value);
			}
		}

		#endregion

        public void GetScaleRange(out double min, out double max)
        {
            min = _scale_min;
            // With no frame size yet there is no upper bound. Otherwise a 640×480 frame gives
            // (640+480)/25 = 44.8, and a tiny frame still gets at least 1.
            if (_lastImageSize.Width == 0.0 || _lastImageSize.Height == 0.0)
            {
                max = double.MaxValue;
                return;
            }
            max = Math.Max((_lastImageSize.Width + _lastImageSize.Height) / 25, _scale_min);
        }

		#region Functions

		const double SCALE_RATE = 0.0025;
        const double _scale_min = 1;

		public void ZoomScaleBy(double delta)
		{
			// The step is multiplicative: delta 120 at scale 2 gives 2 + 120·0.0025·2 = 2.6, which
			// the Scale setter then clamps.
			Scale = _scale + delta * SCALE_RATE * _scale;
		}
		#endregion

		#region for Call Back

		#region Implementation of ISupportServerChange

		ServerChangeCollection<IPan2DChange> _pan2DChangeCallbacks = new ServerChangeCollection<IPan2DChange>();
        ServerChangeCollection<IZoomChange> _zoom2DChangeCallbacks = new ServerChangeCollection<IZoomChange>();

        public bool AddCallback(IServerChange callback)
        {
            bool returnValue = false;

            // A callback may implement either listener interface or both. The as-cast passes null
            // for the one it lacks, and the result is true if either collection reports success.
            returnValue |= _pan2DChangeCallbacks.AddCallback(callback as IPan2DChange);
            returnValue |= _zoom2DChangeCallbacks.AddCallback(callback as IZoomChange);

            return returnValue;
        }
       

        public bool RemoveCallback(IServerChange callback)
        {
            bool returnValue = false;

            returnValue |= _pan2DChangeCallbacks.RemoveCallback(callback as IPan2DChange);
            returnValue |= _zoom2DChangeCallbacks.RemoveCallback(callback as IZoomChange);

            return returnValue;
        }

		public void EventRefresh(IServerChange callback)
		{
            if (callback is IPan2DChange) (callback as IPan2DChange).TranslationChanged(this);
            if (callback is IZoomChange) (callback as IZoomChange).ScaleChanged(this);
        }

        #endregion


		#region Implementation of IFrameComputer

		public FrameComputingPriority ComputingPriority
		{
			get { return FrameComputingPriority.DISPLAY; }
		}

		public void ReceiveFrame(Fenreria.Interfaces.IFrame frame)
		{
            // The first frame only records its size. A later frame of a different size triggers a
            // reset.
            if (frame == null || !frame.HasData) return;
            var newImageSize = new Size(frame.Width, frame.Height);
			if (_lastImageSize.Width == 0.0 && _lastImageSize.Height == 0.0) _lastImageSize = newImageSize;
			if (_lastImageSize != newImageSize)
			{
				if (System.Windows.Application.Current != null)
				{
					// With a WPF application the reset is queued on its dispatcher at render
					// priority; otherwise it runs on the calling thread. The new size is recorded
					// immediately, so a deferred reset already sees the new scale range.
					System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Reset(HandleReset));
				}
				else
				{
					HandleReset();
				}
				_lastImageSize = newImageSize;
			}
		}

		public void ComputeFrame()
		{
		}

		#endregion

		private delegate void Reset();

		private void HandleReset()
		{
			// The setters return silently when the values are already at their defaults. The
			// explicit calls afterwards make sure listeners still hear about every reset.
			Scale = 1;
			Translation = new Point(0, 0);
			_pan2DChangeCallbacks.CallAll(cb => cb.TranslationChanged(this));
			_zoom2DChangeCallbacks.CallAll(cb => cb.ScaleChanged(this));
		}

		#endregion

		#region Implementation of IUniqueKey

		private string _uniqueKey = Guid.NewGuid().ToString();

		public string UniqueKey { get { return _uniqueKey; } }

		#endregion

		#region Implementation of IPersistent

		/// <summary>
		/// Get's State, key value is string, value is object
		/// </summary>
		/// <returns></returns>
		public IPersistentStateDictionary GetState()
		{
			IPersistentStateDictionary pDictionary = new PersistentStateDictionary();
			pDictionary.Add(PanZoom2DState.TRANSLATION.ToString(), _translation);
			pDictionary.Add(PanZoom2DState.SCALE.ToString(), _scale);
			return pDictionary;
		}

		/// <summary>
		/// Each value goes through its property setter, so it is clamped and notified. A missing
		/// key or a wrongly typed value skips only that value. Translation is set first, so a
		/// restored scale of 1 that differs from the current scale then resets the translation to
		/// the origin.
		/// </summary>
		public void SetState(IPersistentStateDictionary nodes)
		{
			try
			{
				Translation = (Point)nodes[PanZoom2DState.TRANSLATION.ToString()];
			}
			catch { }
			try
			{
				Scale = (double)nodes[PanZoom2DState.SCALE.ToString()];
			}
			catch { }
		}
		

		#endregion
    }
}
