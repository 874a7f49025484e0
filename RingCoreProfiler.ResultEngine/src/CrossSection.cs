namespace RingCoreProfiler.ResultEngine
{
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Shared;
    using Fenreria.Shared.ResultEngine;
    using RingCoreProfiler.Interfaces.ResultEngine;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Windows;

    /// <summary>
    /// Maintains the position and percentage of the cross section, knows the tracking type, and
    /// provides a line impementation of the crosssection response.
    /// </summary>
    public class CrossSection : ICrossSection
    {
        /// <summary>
        /// Intenral, private, static, immutable identifier
        /// </summary>
        private static readonly string _uniqueKey = Guid.NewGuid().ToString();

        /// <summary>
        /// Used to cache the current tracking type
        /// </summary>
        private CrossSectionTracking _tracking;

        /// <summary>
        /// Used to cache the current width, so we don't need to call on the frame, which may be disposed
        /// </summary>
        private int _currentWidth;

        /// <summary>
        /// Used to cache the current height, so we don't need to call on the frame, which may be disposed
        /// </summary>
        private int _currentHeight;

        /// <summary>
        /// The current frame, which we received from the calcualtion (or processor)
        /// </summary>
        private IFrame _currentFrame;

        /// <summary>
        /// Cached rotation
        /// </summary>
        private double _rotation;

        /// <summary>
        /// The formatting used with slanted cross sections to center the slant
        /// </summary>
        private LimitingFormat _format;

        /// <summary>
        /// The result engine which houses the partitioned processor information
        /// </summary>
        private readonly ISupportGetInterfaceX _engine;

        /// <summary>
        /// The processor name (ring or core) responsible for providing the centroid result
        /// </summary>
        private string _partitionName;

        /// <summary>
        /// The processor result processor from which we desire the centroid position
        /// </summary>
        private IResultProcessor _resultProcessor;
        
        /// <summary>
        /// Placeholder for object to keep track of what the current result processor collects for
        /// tracking
        /// </summary>
        private IResult _positionResult;
        
        /// <summary>
        /// The processor for the core calculations
        /// </summary>
        private const string CORE_PARTITION_NAME = "CorePartition";
        
        /// <summary>
        /// The result processor for the ring calculations
        /// </summary>
        private const string RING_PARTITION_NAME = "RingPartition";

        /// <summary>
        /// A list of callbacks to handle calculation changes                                            
        /// </summary>
        protected ServerChangeCollection<ICrossSectionChange> _callbacks = new ServerChangeCollection<ICrossSectionChange>();
        
        /// <summary>
        /// Cached percentage center
        /// </summary>
        protected System.Windows.Point _center = new System.Windows.Point(.5, .5);
        
        /// <summary>
        /// Used to track changes to the engine result so we can change our result processor accordingly
        /// </summary>
        private readonly ResultChangeRouter callback = new ResultChangeRouter();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CrossSection"/> class.
        /// </summary>
        /// <param name="engine">
        /// The engine which houses the result processors and the needed position track points
        /// </param>
        public CrossSection(ISupportGetInterfaceX engine)
        {
            _engine = engine;

            // The cross section always subscribes to the full-frame processor, whichever partition
            // it is tracking.
            _resultProcessor = _engine.GetInterfaceX($"{ResultEngineInterfaces.RESULT_PROCESSOR}.{"FULL_FRAME"}") as IResultProcessor ?? throw new InvalidOperationException("Crosshair/Cursor unable to find the partitioned processor");
            if (!_resultProcessor.AddCallback(this))
            {
                throw new InvalidOperationException($"CrossSection unable to register for result changes");
            }

            callback.OResultChange += OnPositionResultChange;
            // Setting Tracking subscribes to the core centroid at once; this works because the
            // default tracking value differs from Core.
            Tracking = CrossSectionTracking.CORE_CENTROID;
        }

        /// <summary>
        /// When we update the position result, we need to pass the change onto our "subscribers"
        /// </summary>
        /// <param name="sender">
        /// The System.Windows.Point object for the position result
        /// </param>
        private void OnPositionResultChange(object sender)
        {
            // Result values arrive boxed, so anything that is not a Point, such as a null, is
            // ignored.
            if (!(sender is System.Windows.Point))
            {
                return;
            }

            var value = (System.Windows.Point)sender;
            // The incoming value is in pixels; the Center setter turns it into percentages using
            // the cached frame size.
            Center = new System.Windows.Point(value.X, value.Y);
        }

        /// <summary>
        /// Gets or sets the tracking type, with setting it causing the cross section to ping.
        /// </summary>
        public CrossSectionTracking Tracking
        {
            get => _tracking;

            // When the tracking mode changes, "ping" the updates to
            // position and tracking so the cross-sections are created
            // properly.  Also, setup our callback to call the position
            // result processor when in track mode
            set
            {
                // Repeating the same mode does nothing, so no duplicate notifications go out.
                if (_tracking == value)
                {
                    return;
                }

                _tracking = value;
                // Subscribers hear about the mode change before the new position result is wired
                // up.
                _callbacks.CallAll(cb => cb.CrossSectionTrackingChanged(this));

                // Unsubscribe the position result from our callback
                if (_positionResult != null)
                {
                    // The previous result is unsubscribed so only the newly selected centroid
                    // moves the center.
                    _positionResult.RemoveCallback(callback);
                }

                _positionResult = null;

                switch (value)
                {
                    case CrossSectionTracking.RING_CENTROID:
                        _partitionName = RING_PARTITION_NAME;
                        _positionResult = _engine.GetInterfaceX($"{nameof(ResultEngineInterfaces.RESULT)}.{RingCoreResultNames.RING_CENTROID}.{_partitionName}") as IResult;
                        break;
                    case CrossSectionTracking.CORE_CENTROID:
                        _partitionName = CORE_PARTITION_NAME;
                        _positionResult = _engine.GetInterfaceX($"{nameof(ResultEngineInterfaces.RESULT)}.{RingCoreResultNames.CORE_CENTROID}.{_partitionName}") as IResult;
                        break;
                    case CrossSectionTracking.RING_FITTED_CENTER:
                        _partitionName = "FULL_FRAME";
                        _positionResult = _engine.GetInterfaceX($"{nameof(ResultEngineInterfaces.RESULT)}.{RingCoreResultNames.RING_FITTED_CENTER}.{_partitionName}") as IResult;
                        break;
                    // Other modes, such as FullFrame, track no result; the center is then pinned
                    // or left as it is.
                    default:
                        break;
                }

                // If we are tracking the position result, we need to update the 
                // center of this object, and then register as a callback.
                if (_positionResult != null)
                {
                    if (_positionResult.OValue != null)
                    {
                        // Taking the current value at once moves the center without waiting for
                        // the next result change.
                        OnPositionResultChange(_positionResult.OValue);
                    }

                    _positionResult.AddCallback(callback);
                }
            }
        }

        /// <summary>
        /// Gets or sets the rotation as Pi percentage between -(Pi/2) and +(Pi/2)
        /// </summary>
        public double Rotation
        {
            get => _rotation;

            set
            {
                if (_rotation == value)
                {
                    return;
                }

                // The angle is folded by Pi into the range -Pi/2 to +Pi/2, since a line is the
                // same under a half turn; for example 2.0 becomes 2.0 - 3.1416, about -1.14.
                // Values beyond 3Pi/2 are folded only once.
                if (value > Math.PI / 2.0)
                {
                    value = value - Math.PI;
                }
                else if (value < -Math.PI / 2.0)
                {
                    value = value + Math.PI;
                }

                _rotation = value;
                _callbacks.CallAll(cb => cb.CrossSectionPositionChanged(PercentageCenter, Rotation));
            }
        }

        /// <summary>
        /// Gets or sets the center in pixels.  Note that the cached center counts 
        /// on the location and size control updates to ping or call the 
        /// receive frame operation, so it is possible that this frame could be 
        /// outdated, even though the CenterX percentages are correct.
        /// </summary>
        public System.Windows.Point Center
        {
            get
            {
                // "Scale up" to actual pixels
                var percenters = this.PercentageCenter;
                // Before any frame has set a size the center reads as the origin.
                if (_currentWidth == 0 ||_currentHeight == 0)
                {
                    return new System.Windows.Point(0, 0);
                }

                // For example, a percentage center of (0.5, 0.25) on a 640 by 480 frame gives
                // (320, 120).
                return new System.Windows.Point((percenters.X * _currentWidth), (percenters.Y * _currentHeight));
            }

            set
            {
                // When in full frame mode, position ourself in the middle
                if (_tracking == CrossSectionTracking.DISABLED)
                {
                    // This write changes the field without notifying anyone; the percentage setter
                    // repeats the pinning and notifies when a size is known.
                    _center.X = _center.Y = .50;
                }

                // Without a cached frame size the pixel value cannot be scaled, so it is dropped.
                if (_currentHeight == 0 || _currentWidth == 0)
                {
                    return;
                }

                // Scale down by width and height
                value.X /= _currentWidth;
                value.Y /= _currentHeight;

                // Set from incoming percentages
                PercentageCenter = value;
            }
        }

        /// <summary>
        /// Gets or sets the cached center as percentages
        /// </summary>
        public System.Windows.Point PercentageCenter
        {
            get => _center;

            set
            {
                // The early exit compares the value before clamping, so an out of range value that
                // clamps to the current center still notifies.
                if (value == _center)
                {
                    return;
                }

                // When in full frame mode, position ourself in the middle
                if (_tracking == CrossSectionTracking.DISABLED)
                {
                    // In full frame mode any requested position is replaced by the middle of the
                    // frame.
                    value.X = value.Y = .50;
                }

                // Coerce
                value.X = Math.Max(value.X, 0);
                value.Y = Math.Max(value.Y, 0);
                value.X = Math.Min(value.X, 1);
                value.Y = Math.Min(value.Y, 1);
                _center = value;

                _callbacks.CallAll(cb => cb.CrossSectionPositionChanged(PercentageCenter, Rotation));
            }
        }

        /// <summary>
        /// Returns the internal key
        /// </summary>
        string IUniqueKey.UniqueKey => _uniqueKey;

        /// <summary>
        /// Our ComputingPriority is low, since this is just a convenience result engine object.
        /// </summary>
        public FrameComputingPriority ComputingPriority => FrameComputingPriority.DISPLAY;

        /// <summary>
        /// Converts the cross section line into a format we can pass to the ResultEngine.Graphics
        /// as a line to image in the partitioned or full frame result.
        /// </summary>
        /// <returns>
        /// The IScanLine containing the line information
        /// </returns>
        public IScanLine CrossSectionLine()
        {
            // No line is produced before a frame arrives or in full frame mode.
            if (_currentFrame == null || this.Tracking == CrossSectionTracking.DISABLED)
            {
                return null;
            }

            // Initialize the format as a center line crossection format
            this.InitializeFormat();
            // The format is rebuilt on every call, so it reflects the current center and rotation.
            var command = new LineCollection(_currentFrame, _format);

            // The line matching requires the frame data.
            command.Data = _currentFrame.Data;

            // Since the cross section is at an angle, the orientation should be switched
            if (this.Rotation >= System.Math.PI / 4.0 || this.Rotation <= -(System.Math.PI / 4.0))
            {
                command.Direction = Orientation.Vertical;
            }
            else
            {
                command.Direction = Orientation.Horizontal;
            }

            // "0" , it should never have more than 1 line...
            return (IScanLine)command.Lines[0];
        }

        /// <summary>
        /// Helper method to initialize the filter format used in limiting the line collection to a
        /// "slanting" line at the given rotation.
        /// </summary>
        private void InitializeFormat()
        {
            // The 1,1 size with LimitingType.Center limits the collection to one line through the
            // pixel center at the current rotation.
            _format = new LimitingFormat(1, 1, this.Center, LimitingType.Center, LimitingShape.RECTANGLE, this.Rotation);
        }

        /// <summary>
        /// This is currently used by dependent partitions, such as the ring and core partitions, to
        /// "kick" the notion of what they "should be".
        /// </summary>
        /// <param name="callback">
        /// The graphic window to add as a "callback" so it can be told to "refresh".  In this
        /// case, we currently broadcast the graphic control to all callbacks, and most callbacks
        /// will ignore it.  Currently the broadcasting is done when tracking type changes, and
        /// when the position change (center, percentage center, or angle) changes.
        /// </param>
        public void EventRefresh(IServerChange callback)
        {
            // Tracking is announced before position, matching the order used when the mode
            // changes.
            _callbacks.CallAll(cb => cb.CrossSectionTrackingChanged(this));
            _callbacks.CallAll(cb => cb.CrossSectionPositionChanged(PercentageCenter, Rotation));
        }

        /// <summary>
        /// Adds a graphic control to the list of callbacks, such that when the center or the
        /// tracking type changes, this object can inform the graphic control
        /// </summary>
        /// <param name="callback">
        /// The graphic control to add to the list of callbacks
        /// </param>
        /// <returns>
        /// True if the add was successful, false if the callback is already in the collection
        /// </returns>
        public bool AddCallback(IServerChange callback) => (callback is ICrossSectionChange cb) && _callbacks.AddCallback(cb);

        /// <summary>
        /// Removes a graphic control from the list of callbacks, such that when the center or the
        /// tracking type changes, this object can no longer inform the graphic control
        /// </summary>
        /// <param name="callback">
        /// The graphic control to remove from the list of callbacks                    
        /// </param>
        /// <returns>
        /// True if the object remove was successful, false if the callback is not in the
        /// collection
        /// </returns>
        public bool RemoveCallback(IServerChange callback) => (callback is ICrossSectionChange cb) && _callbacks.RemoveCallback(cb);

        /// <summary>
        /// Performs the receive frame / recalculate and pushes the calculations out to our
        /// subscribers.
        /// </summary>
        /// <param name="frame">
        /// The frame to calculate on
        /// </param>
        public void ReceiveData(IFrame frame, ILineCollection lines)
        {
            _currentFrame = frame;
            // Subscribers are notified only when the frame size changes, since the same
            // percentages then map to different pixels.
            if (_currentFrame.Height != _currentHeight || _currentFrame.Width != _currentWidth)
            {
                _currentHeight = _currentFrame.Height;
                _currentWidth = _currentFrame.Width;
                _callbacks.CallAll(cb => cb.CrossSectionPositionChanged(PercentageCenter, Rotation));
            }
        }

        /// <summary>
        /// Empty because we are not really creating any results.
        /// </summary>
        public void Calculate()
        {
        }
    }
}
