namespace Fenreria.ResultEngine
{
    using System;
    using System.Windows;

    using Interfaces;
    using Interfaces.BeamDisplay;
    using Interfaces.DataSource;
    using Interfaces.Events;
    using Interfaces.ResultEngine;

    using EvsaLix.Configuration;
    using EvsaLix.Results;

    using Shared;
    using Shared.ResultEngine;
    using Shared.Routers.Result_Engine;

    using TreePattern.Interfaces;

    /// <summary>
    /// Represent an individual beam crosshair on the frame.
    /// </summary>
    public class Cursor : Crosshair, ICursor
    {

        #region Fields

        /// <summary>
        /// Callback collection for cursor specific things.
        /// </summary>
        protected ServerChangeCollection<ICursorChange> _cursorChangeCallbacks = 
            new ServerChangeCollection<ICursorChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.ResultsEngine\\Cursor.cs");

        /// <summary>
        /// Cursor rotation from vertical/horizontal.
        /// </summary>
        protected double _rotation;

        /// <summary>
        /// The orientation result when the beam is not exactly on axis.
        /// </summary>
        private IResult _orientation;

        /// <summary>
        /// The router object that listens to the off-axis indicator result.
        /// </summary>
        private readonly AxisChangeRouter _axisRouter = new AxisChangeRouter();

        /// <summary>
        /// the in-place callback to monitor the orientation result for offset beams.
        /// </summary>
        private ResultChangeRouter _orientationCallback = new ResultChangeRouter();

        /// <summary>
        /// in-place callback the listens for frame buffer changes.
        /// </summary>
        protected FrameBufferRouter _frameBufferRouter = new FrameBufferRouter();

        /// <summary>
        /// the off-axis indicator.
        /// </summary>
        private readonly ISupportServerChange _offAxisIndicator;

        /// <summary>
        /// the reference frame (from the frame buffer).
        /// </summary>
        private IFrame _referenceFrame;

        /// <summary>
        /// Flag to tell if all of the cursor property have changed so that it returns
        /// the cursor position changed event.
        /// </summary>
        private bool _settingBothPositionAndRotation;

        /// <summary>
        /// Flag to tell if there is a change in the cursor position or rotation.
        /// </summary>
        private bool _changeMade;

        /// <summary>
        /// cursor configuration.
        /// </summary>
        private bool _zoomToCursor = true;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Prevents a default instance of the <see cref="Cursor"/> class from being created.
        /// </summary>
        protected Cursor() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Cursor"/> class.
        /// </summary>
        /// <param name="resultEngine">
        /// Gives access to the result engine.
        /// </param>
        public Cursor(ISupportGetInterfaceX resultEngine)
            : base(resultEngine)
        {
            // The off-axis indicator is required; without it the cursor could never learn when to
            // switch between centre tracking and orientation tracking, so construction fails
            // instead of running half-wired.
            _offAxisIndicator = resultEngine.GetInterfaceX(ResultEngineInterfaces.OFF_AXIS_INDICATOR.ToString()) as ISupportServerChange;
            if (_offAxisIndicator == null)
            {
                throw new InvalidOperationException("Cursor cannot find the OffAxisIndicator");
            }

            // Registration must succeed because OnAxisChanged is only ever driven through
            // _axisRouter.
            if (!_offAxisIndicator.AddCallback(_axisRouter))
            {
                throw new InvalidOperationException("Cursor failed to register for offAxis change events");
            }

            var coreLogic = resultEngine.GetInterfaceX(ResultEngineInterfaces.DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
            if (coreLogic == null)
            {
                throw new InvalidOperationException("Cursor is unable to get the DataSourceTrunk from the ResultEngineCLT");
            }

            // The frame buffer is reached through the core logic trunk, not the result engine
            // directly, so both lookups must succeed in this order.
            var frameBuffer = coreLogic.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString()) as IFrameBuffer;
            if (frameBuffer == null)
            {
                throw new InvalidOperationException("Cursor is unable to get the FrameBuffer from the DataSourceTrunk");
            }

            if (!frameBuffer.AddCallback(_frameBufferRouter))
            {
                throw new InvalidOperationException("Cursor is unable to register with FrameBuffer change events");
            }

            // Hooked after AddCallback succeeds; until the first ReferenceAvailable event
            // _referenceFrame stays null and GetMmLineCollection(true) returns null.
            _frameBufferRouter.ReferenceAvailable += FrameBufferReferenceAvailable;

            // Setting Tracking here runs its setter, which subscribes OnAxisChanged and calls
            // EventRefresh, so the axis state is pulled in during construction rather than waiting
            // for the next indicator change.
            Tracking = CrosshairTracking.TrackOnZooming;

        }
        #endregion Constructor

        #region Property Callbacks

        /// <summary>
        /// Called when the beam parameters are detected to be on or off-axis.
        /// </summary>
        /// <param name="onAxis">
        /// True if the beam is on-axis.
        /// </param>
        private void OnAxisChanged(bool onAxis)
        {
            // _onAxis is stored before branching because SetPositionalResults and Calculate both
            // read it to choose their path.
            _onAxis = onAxis;
            if (_onAxis == true)
            {
                if (_orientation != null)
                {
                    // Dropping the orientation subscription on return to axis stops stale angle
                    // updates from rotating an on-axis cursor.
                    _orientation.RemoveCallback(_orientationCallback);
                    _orientation = null;
                }

                // On axis the cursor is square to the frame, so rotation is forced to zero in the
                // same notification as the centre.
                SetCursor(Center, 0.0);
            }
            else
            {
                // The result name is built from the partition, so each partition's cursor follows
                // its own orientation result.
                _orientation = _engine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".Orientation_DoesNotForceOffAxis." + _partitionName) as IResult;
                if (_orientation == null)
                {
                    throw new InvalidOperationException("Cursor is unable to get the orientation result");
                }

                // A fresh router is created each time so a callback left on a previously fetched
                // orientation result is not reused.
                _orientationCallback = new ResultChangeRouter();
                _orientation.AddCallback(_orientationCallback);
                RegisterWithProcessor();

                // A null orientation, such as before the first calculation, is treated as zero
                // rotation rather than cast and failing.
                if (_orientation.Value == null)
                {
                    SetCursor(Center, 0.0);
                }
                else
                {
                    SetCursor(Center, (double)_orientation.Value);
                }
            }

        }

        /// <summary>
        /// calls the base class version to calculate the cursor position and rotation related results.
        /// </summary>
        protected override void SetPositionalResults()
        {
            if (_onAxis)
            {
                base.SetPositionalResults();
            }
            else
            {
                // The old subscription is removed before re-fetching so the same router is never
                // registered on two orientation results.
                if (_orientation != null)
                {
                    _orientation.RemoveCallback(_orientationCallback);
                }

                _orientation =
                    _engine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".Orientation_DoesNotForceOffAxis." + _partitionName) as IResult;
                _orientation.AddCallback(_orientationCallback);

                base.SetPositionalResults();
            }
        }

        #endregion Property Callbacks

        #region Properties

        /// <summary>
        /// Gets the limiting format for this cursor.
        /// </summary>
        public ILimitingFormat LimitingFormat
        {
            get
            {
                if (_format == null)
                {
                    InitializeFormat();
                }
                return _format;
            }
        }

        #endregion Properties

        #region Methods

        #region State Management


        /// <summary>
        /// This set accessor should only be called from the GUI and it likes to be called multiple times.
        /// </summary>
        public override Point PercentageCenter
        {
            set
            {
                // Returning early on an unchanged value matters because the GUI sets this
                // repeatedly; without it each set would rebuild the format and notify listeners.
                if (value == _center)
                {
                    return;
                }

                base.PercentageCenter = value;
                // Clearing _format makes LimitingFormat and GetMmLineCollection rebuild it around
                // the new centre on next use.
                _format = null;

                // Inside SetCursor the event is deferred so position and rotation go out together
                // in one notification.
                if (_settingBothPositionAndRotation == false)
                {
                    _cursorChangeCallbacks.CallAll(cb => cb.CursorPositionChanged(_center, _rotation));
                }
                else
                {
                    _changeMade = true;
                }

            }
        }

        /// <summary>
        /// Gets or sets the rotation of the cursor.
        /// </summary>
        public double Rotation
        {
            get
            {
                return _rotation;
            }
            set
            {
                // Rotation is folded into [0, π/2): a crosshair looks the same after a quarter
                // turn. For example 2.0 rad becomes about 0.429 rad, and -0.5 becomes about 1.071.
                while (value >= Math.PI / 2)
                {
                    value -= Math.PI / 2;
                }

                while (value < 0)
                {
                    value += Math.PI / 2;
                }

                const double QUARTER_PI = Math.PI / 4;
                // The comparison is made after folding, so angles differing by whole quarter turns
                // count as no change.
                if (value == _rotation)
                {
                    return;
                }

                _format = null;
                // Exactly π/4 is nudged by 1e-16 so the stored angle never equals the diagonal.
                // The earlier equality check compares with the nudged value, so setting π/4 again
                // still stores and notifies.
                _rotation = value == QUARTER_PI ? value + 1e-16 : value;

                if (_settingBothPositionAndRotation == false)
                {
                    _cursorChangeCallbacks.CallAll(cb => cb.CursorPositionChanged(_center, _rotation));
                }
                else
                {
                    _changeMade = true;
                }

            }
        }

        /// <summary>
        /// sets both the cursor position and rotation with one event notification.
        /// </summary>
        /// <param name="center">
        /// The new position.
        /// </param>
        /// <param name="rotation">
        /// The new rotation.
        /// </param>
        private void SetCursor(Point center, double rotation)
        {
            // The flag makes both setters record _changeMade instead of raising, so listeners get
            // one consolidated event.
            _settingBothPositionAndRotation = true;
            Center = center;
            Rotation = rotation;
            _settingBothPositionAndRotation = false;

            if (_changeMade)
            {
                _cursorChangeCallbacks.CallAll(cb => cb.CursorPositionChanged(_center, _rotation));
            }

            // Reset even when nothing changed so the next SetCursor starts clean.
            _changeMade = false;
        }

        /// <summary>
        /// Tracking state of crosshair.
        /// </summary>
        public override CrosshairTracking Tracking
        {
            set
            {
                if (value == _tracking)
                {
                    return;
                }
                _tracking = value;

                // Off unregisters from the processor; every other mode registers, including
                // CrosshairLocked.
                if (_tracking == CrosshairTracking.DISABLED)
                {
                    UnregisterWithProcessor();
                }
                else
                {
                    RegisterWithProcessor();
                }

                // Removed first so the handler is never attached twice, which would run
                // OnAxisChanged twice per change.
                _axisRouter.AxisChange -= OnAxisChanged;
                if (_tracking == CrosshairTracking.Track || _tracking == CrosshairTracking.TrackOnZooming)
                {
                    _axisRouter.AxisChange += OnAxisChanged;
                    // EventRefresh pushes the current axis state straight away, so _onAxis and the
                    // orientation subscription are correct before SetPositionalResults reads them.
                    _offAxisIndicator.EventRefresh(_axisRouter);
                    SetPositionalResults();
                }

                _cursorChangeCallbacks.CallAll(cb => cb.CursorTrackingChanged(this));
            }
        }

        /// <summary>
        /// Normally this is handled by the result engine, but this is called for synchronous tracking.
        /// </summary>
        public override void Calculate()
        {
            if (_onAxis)
            {
                base.Calculate();
            }
            else
            {
                // Off axis the angle comes from the orientation result, with null taken as zero.
                // _orientation is assumed set, which OnAxisChanged ensures on the off-axis path.
                var r = _orientation.Value ?? 0.0;

                // Locked keeps the current centre and only follows the tilt.
                if (_tracking == CrosshairTracking.CrosshairLocked)
                {
                    SetCursor(Center, r);
                }
                else if (_slavedToX != null && _slavedToY != null && _slavedToX.Value != null && _slavedToY.Value != null)
                {
                    SetCursor(new Point(_slavedToX.Value.Value, _slavedToY.Value.Value), r);
                }
            }
        }

        #endregion State Management

        #region ICrosshair

        /// <summary>
        /// Adds server change callbacks.
        /// </summary>
        /// <param name="callback">
        /// The callback to add.
        /// </param>
        /// <returns>
        /// true if the callback was added.
        /// </returns>
        public override bool AddCallback(IServerChange callback)
        {
            return _cursorChangeCallbacks.AddCallback(callback as ICursorChange);
        }

        /// <summary>
        /// Removes server change callbacks.
        /// </summary>
        /// <param name="callback">
        /// The callback to remove.
        /// </param>
        /// <returns>
        /// True if the callback was removed.
        /// </returns>
        public override bool RemoveCallback(IServerChange callback)
        {
            return _cursorChangeCallbacks.RemoveCallback(callback as ICursorChange);
        }

        /// <summary>
        /// Refreshes the callback.
        /// </summary>
        /// <param name="callback">
        /// The callback that needs events raised to it.
        /// </param>
        public override void EventRefresh(IServerChange callback)
        {
            var cbc = callback as ICursorChange;
            // ReSharper disable PossibleNullReferenceException
            if (cbc == null)
            // ReSharper restore PossibleNullReferenceException
            {

                return;
            }

            // Replays the full current state so a newly added listener matches the cursor without
            // waiting for real changes.
            cbc.CursorPositionChanged(Center, _rotation);
            cbc.CursorTrackingChanged(this);
            cbc.ZoomToCursorChanged(this);
            cbc.ShowProfilesChanged(this);
            cbc.ShowRefProfilesChanged(this);
        }

        #endregion ICrosshair

        #region ICursor

        /// <summary>
        /// Gets a value that tells if the beam is on-axis or off.
        /// </summary>
        public bool OnAxis { get { return _onAxis; } }

        /// <summary>
        /// Gets or sets a value that zooms to the crosshair center.
        /// </summary>
        public bool ZoomToCursor
        {
            get
            {
                return _zoomToCursor;
            }

            set
            {
                if (_zoomToCursor != value)
                {
                    _zoomToCursor = value;
                    _cursorChangeCallbacks.CallAll(cb => cb.ZoomToCursorChanged(this));
                }
            }
        }

        /// <summary>
        /// cursor configuration.
        /// </summary>
        private bool _showProfiles = true;

        /// <summary>
        /// Gets or sets a value that determines if the profiles should be shown.
        /// </summary>
        public bool ShowProfiles
        {
            get
            {
                return _showProfiles;
            }
            set
            {
                if (_showProfiles != value)
                {
                    _showProfiles = value;
                    _cursorChangeCallbacks.CallAll(cb => cb.ShowProfilesChanged(this));
                }
            }
        }

        /// <summary>
        /// configuration.
        /// </summary>
        private bool _showRefProfiles;
        /// <summary>
        /// Gets or sets a value that determines if the profiles should be shown.
        /// </summary>
        public bool ShowReferenceProfiles
        {
            get
            {
                return _showRefProfiles;
            }
            set
            {
                if (_showRefProfiles != value)
                {
                    _showRefProfiles = value;
                    _cursorChangeCallbacks.CallAll(cb => cb.ShowRefProfilesChanged(this));
                }
            }
        }
        /// <summary>
        /// Gets a line collection for the cursor with the appropriate angle and making real-world numbers valid if calibrated.
        /// </summary>
        /// <param name="isReferenceFrame">
        /// Tells if we need to use the reference frame.
        /// </param>
        /// <returns>
        /// Null if not calibrated.
        /// </returns>
        public ILineCollection GetMmLineCollection(bool isReferenceFrame = false)
        {

            // No lines are given while tracking is off, or when the requested frame has not
            // arrived yet.
            if (_tracking == CrosshairTracking.DISABLED) { return null; }
            IFrame f = isReferenceFrame ? _referenceFrame : _currentFrame;
            if (f == null) { return null; }

            if (_format == null)
            {
                InitializeFormat();
            }

            // The format-based line set is combined with the crosshair's own lines, then given the
            // chosen frame's data, so reference profiles use reference pixels.
            var l = new LineCollection(f, _format);
            var c = l + (LineCollection)_lines;
            c.Data = f.Data;
            return c;
        }

        /// <summary>
        /// Initializes the format variable.
        /// </summary>
        protected virtual void InitializeFormat()
        {
            // The cursor's shape at the current centre and rotation, whose lines are the crosshair's
            // two arms through it; rebuilt whenever the centre or rotation clears _format.
            _format = new LimitingFormat(1.0, 1.0, Center, LimitingType.Width, LimitingShape.CURSOR, Rotation);
        }
        #endregion ICursor

        #region IPersistent

        /// <summary>
        /// Sets the state from a previously gotten block nodes value.
        /// </summary>
        /// <param name="nodes">
        /// where the node information is read from.
        /// </param>
        public override void SetState(IPersistentStateDictionary nodes)
        {
            // A CURSOR_CENTER entry marks the older layout, which keeps tracking and relative
            // centre in a nested dictionary. Only zoom is also read from the top level in that
            // case.
            if (nodes.ContainsKey("CURSOR_CENTER"))
            {
                var oldNodes = nodes["CURSOR_CENTER"] as IPersistentStateDictionary; 
                // this is a node (dictionary)
                if(oldNodes != null)
                {
                    // this is the old style
                    if (oldNodes.ContainsKey("TRACKING_MODE"))
                    {
                        // Each entry is read on its own and type failures are swallowed, so one
                        // bad value does not stop the rest from loading.
                        try
                        {
                            Tracking =
                                BeamDisplayDeprecated.ECenterTrackingToCrosshairTracking(
                                    (ECenterTracking)oldNodes["TRACKING_MODE"]);
                        }
                        catch
                        {
                        }
                    }

                    if (oldNodes.ContainsKey("RELATIVE_CENTER"))
                    {
                        try
                        {
                            // The older layout stored the relative centre as a Size, so Width and
                            // Height are mapped to X and Y.
                            var size = (Size) oldNodes["RELATIVE_CENTER"];
                            PercentageCenter = new Point(size.Width, size.Height);
                        }
                        catch
                        {
                        }
                    }
                }

                if (nodes.ContainsKey(CrosshairStateNames.ZOOM_TO_CURSOR.ToString()))
                {
                    try
                    {
                        ZoomToCursor = (bool)nodes[CrosshairStateNames.ZOOM_TO_CURSOR.ToString()];
                    }
                    catch { }
                }
            }
            else
            {
                if (nodes.ContainsKey(CrosshairStateNames.TRACKING.ToString()))
                {
                    try
                    {
                        // Tracking is restored before the centre so that any registration and axis
                        // refresh it triggers happens first, and the saved centre is applied last.
                        Tracking = (CrosshairTracking)nodes[CrosshairStateNames.TRACKING.ToString()];
                    }
                    catch { }
                }
                if (nodes.ContainsKey(CrosshairStateNames.LOCATION.ToString()))
                {
                    try
                    {
                        PercentageCenter = (Point)nodes[CrosshairStateNames.LOCATION.ToString()];
                    }
                    catch { }
                }
                if (nodes.ContainsKey(CrosshairStateNames.ZOOM_TO_CURSOR.ToString()))
                {
                    try
                    {
                        ZoomToCursor = (bool)nodes[CrosshairStateNames.ZOOM_TO_CURSOR.ToString()];
                    }
                    catch { }
                }
                if (nodes.ContainsKey(CrosshairStateNames.SHOW_PROFILES.ToString()))
                {
                    try
                    {
                        ShowProfiles = (bool)nodes[CrosshairStateNames.SHOW_PROFILES.ToString()];
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Gets the persistent state.
        /// </summary>
        /// <returns>
        /// where the node information is returned.
        /// </returns>
        public override IPersistentStateDictionary GetState()
        {
            var newNodes = new PersistentStateDictionary
                {
                    {
                        CrosshairStateNames.TRACKING.ToString(), _tracking
                    }
                };
            // The centre is only saved when locked, since in tracking modes it is recomputed from
            // the beam.
            if (_tracking == CrosshairTracking.CrosshairLocked)
            {
                newNodes[CrosshairStateNames.LOCATION.ToString()] = _center;
            }
            newNodes.Add(CrosshairStateNames.ZOOM_TO_CURSOR.ToString(), _zoomToCursor);
            newNodes.Add(CrosshairStateNames.SHOW_PROFILES.ToString(), _showProfiles);

            return newNodes;
        }

        #endregion IPersistent

        #endregion Methods

        #region Callbacks

        private void FrameBufferReferenceAvailable(object sender)
        {
            // ReSharper disable once CanBeReplacedWithTryCastAndCheckForNull
            if (!(sender is IFrameBuffer))
            {
                throw new ArgumentException("Expecting an IFrameBuffer here");
            }
            // ReSharper restore CanBeReplacedWithTryCastAndCheckForNull

            var fb = (IFrameBuffer)sender;
            
            _referenceFrame = fb.GetSpecialFrame(SpecialFrame.Reference.ToString());

        }


        #endregion Callbacks
    }
}
