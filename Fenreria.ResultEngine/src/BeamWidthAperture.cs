using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using EvsaLix.Configuration;

namespace Fenreria.ResultEngine
{
	/// <summary>
	/// This object is the singleton that exposes the data from the currently selected BeamWidthMarker n the resultEngineCLT
	/// It consists of an offAxisIndicator, width of the aperture (height in the case of square and circle),
	/// height of aperture (ignored for square and circle), centerX and centerY, and the angle of the aperture
	/// as well as whether this custom aperture is enabled and what IApertureChange callbacks are currently registered
	/// </summary>
	public class BeamWidthAperture : SingletonRefObject, IAperture, ISupportServerChange, IPersistent
	{
		/// <summary>
		/// Each result subscription has its own router, so one result can be unsubscribed without
		/// affecting the others; the routers live as long as the aperture and are reused on every
		/// enable.
		/// </summary>
		private readonly ResultChangeRouter _beamWidthXRouter = new ResultChangeRouter();
		private readonly ResultChangeRouter _beamWidthYRouter = new ResultChangeRouter();
		private readonly ResultChangeRouter _centroidXRouter = new ResultChangeRouter();
		private readonly ResultChangeRouter _centroidYRouter = new ResultChangeRouter();
		private readonly ResultChangeRouter _orientationRouter = new ResultChangeRouter();

		private IResult _beamWidthX;
		private IResult _beamWidthY;
		private IResult _centroidX;
		private IResult _centroidY;
		private IResult _orientation;
		private readonly ISupportGetInterfaceX _engine;

		private bool _isEnabled;
		private double _centerX;
		private double _centerY;
		private double _width;
		private double _height;
		private double _rotation;
		private ApertureShape _shape = ApertureShape.Circle;
		/// <summary>
		/// Held only while enabled; set to null again when the aperture is disabled.
		/// </summary>
		private ISupportServerChange _offAxisIndicator;
		private readonly ServerChangeCollection<IApertureChange> _callbacks =
			new ServerChangeCollection<IApertureChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.ResultsEngine\\BeamWidthAperture.cs");
		private readonly AxisChangeRouter _axisRouter = new AxisChangeRouter();
		private readonly IPartitionManager _partitionManager;

		public BeamWidthAperture(ISupportGetInterfaceX resultEngine)
		{
			_engine = resultEngine;
			_partitionManager =
				_engine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager;
			if (_partitionManager == null)
			{
				throw new InvalidOperationException(
					"BeamWidthAperture is unable to locate find the PartitionManager");
			}
			var prtc = new PartitionsChangeRouter();
			if (!_partitionManager.AddCallback(prtc))
			{
				throw new InvalidOperationException(
					"BeamWidthAperture is unable to register for partition change events");
			}
			// The handler is attached after AddCallback succeeds, so the EventRefresh on the next
			// line is the first call that reaches ActivePartitionChanged.
			prtc.ActivePartitionChange += ActivePartitionChanged;
			_partitionManager.EventRefresh(prtc);
		}

		private void ActivePartitionChanged(object sender)
		{
			if (!(sender is IPartitionManager))
				throw new InvalidOperationException("Expecting a IPartitionManager here");
			// A disabled aperture holds no result subscriptions, so there is nothing to move to
			// the new partition.
			if (!_isEnabled)
				return;
			//switch the aperture off and then on against the new partition
			IsEnabled = false;
			IsEnabled = true;
			// Passing true first drops any orientation subscription and sets Rotation to 0;
			// refreshing the off axis indicator then subscribes again only when the beam is off axis.
			AxisChange(true);
			_offAxisIndicator.EventRefresh(_axisRouter);
		}

		#region IAperture interface
		private readonly object _enabledLock = new object();

		/// <summary>
		/// Whether or not the Aperture is currently enabled.  If not
		/// then created on a least as needed basis but released when not enabled
		/// </summary>
		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				// Comparing before taking the lock skips repeated sets without notifying anyone.
				// The check is repeated under the lock, so two threads that both get past this one
				// do not both run the work.
				if (_isEnabled == value) { return; }
				lock (_enabledLock)
				{
					if (_isEnabled == value) { return; }
					_isEnabled = value;
					if (!_isEnabled)
					{
						// destroy all interface points
						if (_beamWidthX != null) { _beamWidthX.RemoveCallback(_beamWidthXRouter); }
						_beamWidthX = null;
						if (_beamWidthY != null) { _beamWidthY.RemoveCallback(_beamWidthYRouter); }
						_beamWidthY = null;
						if (_centroidX != null) { _centroidX.RemoveCallback(_centroidXRouter); }
						_centroidX = null;
						if (_centroidY != null) { _centroidY.RemoveCallback(_centroidYRouter); }
						_centroidY = null;
						if (_offAxisIndicator != null) { _offAxisIndicator.RemoveCallback(_axisRouter); }
						_offAxisIndicator = null;
						if (_orientation != null)
						{
							_orientation.RemoveCallback(_orientationRouter);
							_orientation = null;
						}
					}
					else  // create the interface points;  make sure there aren't more than one
					try
					{
						// The null check on _beamWidthX keeps a second enable from registering the
						// routers twice.
						if (_beamWidthX == null)
						{
							string partID = GetPartitionIdInterfaceName();
							_beamWidthX =
								_engine.GetInterfaceX(
									ResultEngineInterfaces.RESULT + ".BeamWidthX" + partID) as IResult;
							if (_beamWidthX == null)
							{
								throw new InvalidOperationException(
									"Engine was unable to get BEAM_WIDTH_X from resultEngineCLT");
							}
							_beamWidthX.AddCallback(_beamWidthXRouter);
							// Each enable adds another handler to the reused router, and disabling
							// never removes it, so every enable/disable cycle adds one more call
							// per result change.
							_beamWidthXRouter.ResultChange += _beamWidthXRouter_ResultChange;
							// EventRefresh pushes the current value straight away, so Width is set
							// before this enable returns.
							_beamWidthX.EventRefresh(_beamWidthXRouter);
							_beamWidthY =
								_engine.GetInterfaceX(
									ResultEngineInterfaces.RESULT + ".BeamWidthY" + partID) as IResult;
							if (_beamWidthY == null)
							{
								throw new InvalidOperationException(
									"Engine was unable to get BEAM_WIDTH_Y from resultEngineCLT");
							}
							_beamWidthY.AddCallback(_beamWidthYRouter);
							_beamWidthYRouter.ResultChange += _beamWidthYRouter_ResultChange;
							_beamWidthY.EventRefresh(_beamWidthYRouter);

							_centroidX =
								_engine.GetInterfaceX(
									ResultEngineInterfaces.RESULT + ".centroidX" + partID) as IResult;
							if (_centroidX == null)
							{
								throw new InvalidOperationException(
									"Engine was unable to get CENTROID_X from resultEngineCLT");
							}
							_centroidX.AddCallback(_centroidXRouter);
							_centroidXRouter.ResultChange += _centroidXRouter_ResultChange;
							_centroidX.EventRefresh(_centroidXRouter);

							_centroidY =
								_engine.GetInterfaceX(
									ResultEngineInterfaces.RESULT + ".centroidY" + partID) as IResult;
							if (_centroidY == null)
							{
								throw new InvalidOperationException(
									"Engine was unable to get CENTROID_Y from resultEngineCLT");
							}
							_centroidY.AddCallback(_centroidYRouter);
							_centroidYRouter.ResultChange += _centroidYRouter_ResultChange;
							_centroidY.EventRefresh(_centroidYRouter);
							//now add the OffAxisIndicator fields
							_offAxisIndicator = _engine.GetInterfaceX(ResultEngineInterfaces.OFF_AXIS_INDICATOR.ToString()) as ISupportServerChange;
							if (_offAxisIndicator == null)
							{
								throw new InvalidOperationException("Cursor cannot find the OffAxisIndicator");
							}
							// Like the result routers, this handler is added again on every
							// enable.
							_axisRouter.AxisChange += AxisChange;
							if (!_offAxisIndicator.AddCallback(_axisRouter))
							{
								throw new InvalidOperationException("Cursor failed to register for offAxis change events");
							}
							// The refresh calls AxisChange with the current off axis state, and
							// that call is what subscribes or drops orientation.
							_offAxisIndicator.EventRefresh(_axisRouter);
						}


					}
					catch
					{
						IsEnabled = false;
						throw;
					}
					// Subscribers are notified inside the lock, and only when the enabled state
					// actually changed.
					_callbacks.CallAll(cb => cb.IsEnabledChanged(this));
				}//lock _enabledLock
			}
		}

		private string GetPartitionIdInterfaceName()
		{
			const string dot = ".";
			// With no active partition the master frame name is used, giving a suffix such as
			// ".Master".
			string partID = _partitionManager.ActiveID ?? MasterFrameName.FULL_FRAME.ToString();
			return dot + partID;
		}

		private void _beamWidthXRouter_ResultChange(double? dbl)
		{
			// A null result means no value is available, and the last known dimension is kept.
			if (dbl == null)
				return;
			Width = (double)dbl;
		}

		private void _beamWidthYRouter_ResultChange(double? dbl)
		{
			if (dbl == null)
				return;
			Height = (double)dbl;
		}

		private void _centroidXRouter_ResultChange(double? dbl)
		{
			if (dbl == null)
				return;
			CenterX = (double)dbl;
		}

		private void _centroidYRouter_ResultChange(double? dbl)
		{
			if (dbl == null)
				return;
			CenterY = (double)dbl;
		}

		private void _orientationRouter_ResultChange(double? dbl)
		{
			if (dbl == null)
				return;
			Rotation = (double)dbl;
		}

		/// <summary>
		/// The shape of the aperture (valid options defined by Aperture shape)
		/// </summary>
		public ApertureShape Shape
		{
			get { return _shape; }
			set
			{
				if (_shape == value) { return; }
				_shape = value;
				// Shape change is reported separately from dimension changes, because Height
				// depends on the shape.
				_callbacks.CallAll(cb => cb.ShapeChanged(this));
			}
		}

		/// <summary>
		/// The Horizontal ccoordinate for the center of the aperture
		/// </summary>
		public double CenterX
		{
			get { return _centerX; }
			set
			{
				// Exact equality on doubles, so any tiny change notifies subscribers.
				if (_centerX == value) { return; }
				_centerX = value;
				_callbacks.CallAll(cb => cb.DimensionsChanged(this));
			}
		}

		/// <summary>
		/// the Vertical coordinate for the center of the aperture
		/// </summary>
		public double CenterY
		{
			get { return _centerY; }
			set
			{
				if (_centerY == value) { return; }
				_centerY = value;
				_callbacks.CallAll(cb => cb.DimensionsChanged(this));
			}
		}

		/// <summary>
		/// Width of the Aperture.  The horizontal dimension
		/// </summary>
		public double Width
		{
			get { return _width; }
			set
			{
				if (_width == value) { return; }
				_width = value;
				_callbacks.CallAll(cb => cb.DimensionsChanged(this));
			}
		}

		/// <summary>
		/// Height of the Aperture.  the Vertical dimension
		/// </summary>
		/// <remarks>The Interface states that this value is to be ignored for circle apertures.
		/// BeamWidth has a BeamWidthX and a BeamWidthY value but for circle or square apertures
		/// these two values must be the same and thefore are assumed to be represented by the Width value only</remarks>
		public double Height
		{
			get
			{
				// For Circle and Square, Height returns Width, and the stored _height is ignored.
				// _height keeps the latest BeamWidthY value, so switching to another shape shows
				// it again.
				if (_shape == ApertureShape.Circle || _shape == ApertureShape.Square)
					return _width;
				return _height;
			}
			set
			{
				// This compares the stored _height, not the shape-adjusted value the getter
				// returns.
				if (_height == value) { return; }
				_height = value;
				_callbacks.CallAll(cb => cb.DimensionsChanged(this));
			}
		}

		/// <summary>
		/// The rotational positon of the aperture
		/// </summary>
		public double Rotation
		{
			get { return _rotation; }
			set
			{
				if (_rotation == value) { return; }
				_rotation = value;
				_callbacks.CallAll(cb => cb.DimensionsChanged(this));
			}
		}

		/// <summary>
		/// onAxis is true when the beam is on axis. In that case orientation is not followed and
		/// Rotation is held at 0.
		/// </summary>
		private void AxisChange(bool onAxis)
		{
            switch (onAxis)
            {
                case false:
                    //make sure current server is available
                    if (_orientation != null) { return; }
                    _orientation =
                        _engine.GetInterfaceX(ResultEngineInterfaces.RESULT +
                                              ".Orientation_DoesNotForceOffAxis") as IResult;
                    if (_orientation == null)
                    {
                        throw new InvalidOperationException(
                            "Engine was unable to get ORIENTATION from resultEngineCLT");
                    }
                    _orientation.AddCallback(_orientationRouter);
                    // Not removed when orientation is dropped, so every resubscribe adds one more
                    // handler call.
                    _orientationRouter.ResultChange += _orientationRouter_ResultChange;
                    _orientation.EventRefresh(_orientationRouter);
                    break;
                case true:
                    if (_orientation != null)
                    {
                        _orientation.RemoveCallback(_orientationRouter);
                        _orientation = null;
                        Rotation = 0;
                    }
                    break;
            }
		}

		/// <summary>
		/// Add a subscriber IApertureChange callback to be notified of changes to the aperture
		/// </summary>
		/// <param name="callback">The subscribing object</param>
		/// <returns>true if the supplied object implements the IApertureChange interface</returns>
		public bool AddCallback(IServerChange callback)
		{
			// A callback that is not an IApertureChange is passed on as null, and the collection
			// decides the result.
			return _callbacks.AddCallback(callback as IApertureChange);
		}

		/// <summary>
		/// Remove a IApertureChange subscriber
		/// </summary>
		/// <param name="callback">The subscribing object</param>
		/// <returns>true if the supplied object implements the IApertureChange interface</returns>
		public bool RemoveCallback(IServerChange callback)
		{
			return _callbacks.RemoveCallback(callback as IApertureChange);
		}

		/// <summary>
		/// See AreInterfaces.doc for general usage description
		/// </summary>
		/// <param name="callback">The subscribing object</param>
		public void EventRefresh(IServerChange callback)
		{
			// A direct cast throws InvalidCastException for other IServerChange types, so the null
			// check only catches a null argument.
			var cback = (IApertureChange)callback;
			if (cback == null) return;
			cback.DimensionsChanged(this);
			cback.ShapeChanged(this);
			cback.IsEnabledChanged(this);
		}
		#endregion

		#region IPersistent interface
		public void SetState(IPersistentStateDictionary nodes)
		{
			//IsEnabled
			if (nodes.ContainsKey(ApertureStateNames.IsEnabled.ToString()))
			{
				try
				{
					IsEnabled = (bool)nodes[ApertureStateNames.IsEnabled.ToString()];
				}
				catch { ; }
			}
			// If Enabled is present but Shape is missing, the shape stays as it is.
			if (!nodes.ContainsKey(ApertureStateNames.Shape.ToString())) { return; }
			try
			{
				Shape = (ApertureShape)nodes[ApertureStateNames.Shape.ToString()];
			}
			catch { ; }
		}

		public IPersistentStateDictionary GetState()
		{
			var retVal = new PersistentStateDictionary();
			// Only the enabled flag and the shape are saved. The dimensions always come from live
			// results.
			retVal[ApertureStateNames.IsEnabled.ToString()] = _isEnabled;
			retVal[ApertureStateNames.Shape.ToString()] = _shape;
			return retVal;
		}
		#endregion IPersistent interface

	}
}
