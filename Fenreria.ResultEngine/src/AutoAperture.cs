/*
 * Makes an elliptical aperture that follows the beam. Enabling it subscribes to the partition's
 * knife-edge 10/90 widths and centroids, and to the off-axis indicator. Each received frame then
 * resets the centre, size and rotation from those values. Rotation comes from an orientation
 * result only while the beam is reported off axis, and that subscription is added and dropped in
 * AxisChange.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
	public class AutoAperture : ManualAperture, IAutoAperture, IManualAperture, IAperture, ISupportServerChange, ILimit, IReceiveFrames
	{
		protected readonly ISupportGetInterfaceX _engine;

		private IResult _ke1090X;

		private IResult _ke1090Y;

		private IResult _centroidX;

		private IResult _centroidY;

		protected readonly string _activePartitionId;

		private ISupportServerChange _offAxisIndicator;

		private readonly AxisChangeRouter _axisRouter = new AxisChangeRouter();

		/// <summary>
		/// Registered on all four width and centroid results, but no handler is attached to it
		/// here, so their values are read in UpdateAutoAperture instead.
		/// </summary>
		private readonly ResultChangeRouter _dummyRouter = new ResultChangeRouter();

		private IResult _orientation;

		private readonly ResultChangeRouter _orientationRouter = new ResultChangeRouter();

		/// <summary>
		/// Starts on axis, so no orientation result is fetched until the indicator reports off
		/// axis.
		/// </summary>
		protected bool _onAxis = true;

		public double BeamWidthMultiplier { get; set; } = 2.0;


		public AutoAperture(ISupportGetInterfaceX engine, string partitionId)
		{
			_engine = engine;
			base.Shape = ApertureShape.Ellipse;
			// The leading dot lets the id be appended to result names. For partition "A", the X
			// width name ends in "knifeEdge1090_XM_.A".
			_activePartitionId = "." + partitionId;
			_orientationRouter.ResultChange += WhenOrientationResultChanges;
		}

		private void WhenOrientationResultChanges(double? dbl)
		{
			base.Rotation = dbl.GetValueOrDefault();
		}

		public override IPersistentStateDictionary GetState()
		{
			// Only the enabled flag is persisted; geometry is recomputed from results.
			return new PersistentStateDictionary
			{
				{
					ApertureStateNames.IsEnabled.ToString(),
					base.IsEnabled
				}
			};
		}

		public override void SetState(IPersistentStateDictionary nodes)
		{
			try
			{
				// A missing or non-bool entry is swallowed and the current state is kept.
				base.IsEnabled = (bool)nodes[ApertureStateNames.IsEnabled.ToString()];
			}
			catch
			{
			}
		}

		public override void ReceiveFrame(IFrame frame)
		{
			base.ReceiveFrame(frame);
			UpdateAutoAperture();
		}

		protected override double CoercePercentage(double value)
		{
			// Percentages pass through unclamped.
			return value;
		}

		protected override void SetEnabledState(bool enabled)
		{
			base.SetEnabledState(enabled);
			if (enabled)
			{
				// Enabling twice without a disable in between throws here.
				if (_ke1090X != null)
				{
					throw new InvalidOperationException("_ke1090X should be null if we are enabling the autoaperture");
				}
				_ke1090X = _engine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".knifeEdge1090_XM_" + _activePartitionId) as IResult;
				if (_ke1090X == null)
				{
					throw new InvalidOperationException("Engine was unable to get KE1090_X from resultEngineCLT");
				}
				_ke1090X.AddCallback(_dummyRouter);
				_ke1090Y = _engine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".knifeEdge1090_Ym_" + _activePartitionId) as IResult;
				if (_ke1090Y == null)
				{
					throw new InvalidOperationException("Engine was unable to get KE1090_Y from resultEngineCLT");
				}
				_ke1090Y.AddCallback(_dummyRouter);
				_centroidX = _engine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".centroidX" + _activePartitionId) as IResult;
				if (_centroidX == null)
				{
					throw new InvalidOperationException("Engine was unable to get CENTROID_X from resultEngineCLT");
				}
				_centroidX.AddCallback(_dummyRouter);
				_centroidY = _engine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".centroidY" + _activePartitionId) as IResult;
				if (_centroidY == null)
				{
					throw new InvalidOperationException("Engine was unable to get CENTROID_Y from resultEngineCLT");
				}
				_centroidY.AddCallback(_dummyRouter);
				_offAxisIndicator = (_engine.GetInterfaceX(ResultEngineInterfaces.AUTO_APERTURE_MANAGER.ToString()) as ISupportServerChange);
				if (_offAxisIndicator == null)
				{
					throw new InvalidOperationException("Cursor cannot find the OffAxisIndicator");
				}
				_axisRouter.AxisChange += AxisChange;
				if (!_offAxisIndicator.AddCallback(_axisRouter))
				{
					throw new InvalidOperationException("Cursor failed to register for offAxis change events");
				}
				// Pushes the indicator's current axis state through _axisRouter so _onAxis and the
				// orientation subscription are set before the first frame.
				_offAxisIndicator.EventRefresh(_axisRouter);
			}
			else if (_ke1090X != null)
			{
				// Reached only when a previous enable filled the fields; each router is
				// unregistered before its reference is cleared.
				_ke1090X.RemoveCallback(_dummyRouter);
				_ke1090X = null;
				_ke1090Y.RemoveCallback(_dummyRouter);
				_ke1090Y = null;
				_centroidX.RemoveCallback(_dummyRouter);
				_centroidX = null;
				_centroidY.RemoveCallback(_dummyRouter);
				_centroidY = null;
				_offAxisIndicator.RemoveCallback(_axisRouter);
				_offAxisIndicator = null;
				if (_orientation != null)
				{
					_orientation.RemoveCallback(_orientationRouter);
					_orientation = null;
				}
			}
			// Runs for both states; after disabling, the null results send the geometry to the
			// fallbacks below.
			UpdateAutoAperture();
		}

		protected void UpdateAutoAperture()
		{
			bool suppressedHere = false;
			// Only the call that started suppression ends it, so calls made while a caller is
			// already suppressing leave unsuppression to that caller.
			if (!_supressingEvents)
			{
				suppressedHere = true;
				SupressEvents();
			}
			double? centerX = _centroidX?.Value;
			double? centerY = _centroidY?.Value;
			if (centerX.HasValue && centerY.HasValue)
			{
				base.CenterX = centerX.Value;
				base.CenterY = centerY.Value;
			}
			else
			{
				// Without both centroids, the aperture is centred in the frame.
				base.CenterXPercent = (base.CenterYPercent = 0.5);
			}
			double? widthX = _ke1090X?.Value;
			double? widthY = _ke1090Y?.Value;
			if (widthX.HasValue && widthY.HasValue)
			{
				// For example, a 10/90 width of 12 with the default multiplier of 2 gives a width
				// of 24.
				base.Width = widthX.Value * BeamWidthMultiplier;
				base.Height = widthY.Value * BeamWidthMultiplier;
			}
			else
			{
				// Without both widths, the aperture falls back to half the frame in each
				// direction.
				base.WidthPercent = (base.HeightPercent = 0.5);
			}
			double? rotation = _orientation?.Value;
			base.Rotation = rotation.GetValueOrDefault();
			if (suppressedHere)
			{
				UnsupressEvents(true);
			}
		}

		/// <summary>
		/// Going off axis fetches the orientation result once and reuses it while it stays off
		/// axis. Going back on axis drops it, so the rotation below becomes 0.
		/// </summary>
		private void AxisChange(bool onAxis)
		{
			_onAxis = onAxis;
			if (!_onAxis)
			{
				if (_orientation != null)
				{
					return;
				}
				_orientation = (_engine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".Orientation_DoesNotForceOffAxis" + _activePartitionId) as IResult);
				if (_orientation == null)
				{
					throw new InvalidOperationException("Engine was unable to get ORIENTATION from resultEngineCLT");
				}
				_orientation.AddCallback(_orientationRouter);
			}
			else if (_orientation != null)
			{
				_orientation.RemoveCallback(_orientationRouter);
				_orientation = null;
			}
			double? rotation = _orientation?.Value;
			base.Rotation = rotation.GetValueOrDefault();
		}
	}
}
