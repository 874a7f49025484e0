namespace Fenreria.ResultEngine
{
     using System.Linq;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.BeamDisplay;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Shared;
	using Fenreria.Shared.ResultEngine;
    using Fenreria.Shared.Routers.Result_Engine;
    using Fenreria.TreePattern.Interfaces;
    using EvsaLix.Configuration;
    using EvsaLix.Results;
    using System;
    using System.Windows;
    
    /// <summary>
    /// Keeps one crosshair position in partition-relative fractions (0 to 1) and exposes it in
    /// frame pixels and frame fractions. When tracking is not CenterStationary it registers with
    /// the partition's result processor and follows centroid or peak results.
    /// </summary>
    public class Crosshair : ICrosshair, ICalculate, IUniqueKey, IDisposable, IPersistent
    {
        #region Fields

        /// <summary>
        /// Our source for the result engine
        /// </summary>
        protected ISupportGetInterfaceX _engine;

        /// <summary>
        /// Our current center, in roi coordinates. This will ALWAYS be 0 to 1
        /// </summary>
        protected Point _center = new Point(0.5, 0.5);

        /// <summary>
        /// We need to know what partition manager is morphing us
        /// </summary>
        private IPartitionManager _partitionManager;

        /// <summary>
        /// Current width of our frames
        /// </summary>
        protected int _currentWidth;

        /// <summary>
        /// Current height of our frames
        /// </summary>
        protected int _currentHeight;

        /// <summary>
        /// What kind of tracking are we doing?
        /// </summary>
        protected CrosshairTracking _tracking;

        /// <summary>
        /// Are we on-axis?
        /// </summary>
        protected bool _onAxis = true;

        /// <summary>
        /// Our list of change callbacks
        /// </summary>
        protected ServerChangeCollection<ICrosshairChange> _changeCallbacks = new ServerChangeCollection<ICrosshairChange>();

        /// <summary>
        /// Our result processor
        /// </summary>
        protected ISupportServerChange _resultProcessor;

        /// <summary>
        /// Who are we tracking?
        /// </summary>
        protected IResult _slavedToX;

        /// <summary>
        /// Who are we tracking?
        /// </summary>
        protected IResult _slavedToY;


        /// <summary>
        /// Our initial partition
        /// </summary>
        protected string _partitionName = "Full Frame";

        /// <summary>
        /// Partition router
        /// </summary>
        private PartitionsChangeRouter _partitionRouter;

        /// <summary>
        /// Reference to the current frame
        /// </summary>
        protected IFrame _currentFrame;

        /// <summary>
        /// Known limit, may not be official partition
        /// </summary>
        protected ILimitingFormat _format;

        /// <summary>
        /// Lines from the beam detect routine, just in case
        /// </summary>
        protected ILineCollection _lines;



        /// <summary>
        /// A dummy callback so we can add callbacks to tracking results
        /// </summary>
        readonly IServerChange _dummyCallback = new ResultChangeRouter();

        /// <summary>
        /// Limiting partition for area 
        /// </summary>
        protected IPartition _limitingPartition;
        #endregion

        #region Construction/Initialization

        /// <summary>
        /// Use this method to allow for scenarios where new teams want to
        /// have their own particular crosshair class, but still have the 
        /// feature set.
        /// </summary>
        protected Crosshair()
        {
            
        }

        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="resultEngine"></param>
        public Crosshair(ISupportGetInterfaceX resultEngine)
        {
            if (resultEngine == null) throw new ArgumentNullException("resultEngine");
            _engine = resultEngine;
            // Construction fails fast if the partition manager is missing or refuses the callback,
            // so a constructed crosshair always has a partition router attached.
            _partitionManager = _engine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager;
            if (_partitionManager == null)
                throw new InvalidOperationException("Crosshair/Cursor is unable to locate find the IPartitionManager");
            _partitionRouter = new PartitionsChangeRouter();
            if (!_partitionManager.AddCallback(_partitionRouter))
            {
                throw new InvalidOperationException("Crosshair/Cursor is unable to register for partition change events");
            }
            _partitionRouter.ActivePartitionChange += ActivePartitionChanged;
            // EventRefresh runs ActivePartitionChanged once right away, so _partitionName matches
            // the manager's active partition before the constructor returns.
            _partitionManager.EventRefresh(_partitionRouter);
            _limitingPartition = _partitionManager.GetPartition("FULL_FRAME");
        }
        #endregion

        #region IManageCrosshairs Members

        /// <summary>
        /// Called when we detect a new active partition
        /// </summary>
        /// <param name="sender"></param>
        private void ActivePartitionChanged(object sender)
        {
            var partitionManager = sender as IPartitionManager;
            if (partitionManager == null)
                throw new InvalidOperationException("Expecting a IPartitionManager here");

            // The processor and the tracking results are keyed by partition name, so the name must
            // be updated before re-registering or re-resolving results.
            _partitionName = partitionManager.ActiveID;
            if (_resultProcessor != null)
            {
                // must happen first
                UnregisterWithProcessor();

                // then re-register since process for this partition
                // might already be running
                RegisterWithProcessor();
            }
            // Peak and centroid result names include the partition name, so tracking results must
            // be looked up again for the new partition.
            if (_tracking == CrosshairTracking.CENTROID ||
                _tracking == CrosshairTracking.PEAK ||
                 !_onAxis)
            {
                SetPositionalResults();
            }
        }

        public Point Center
        {
            get
            {
                var pc = PercentageCenter;
                // Before any frame has arrived the size is zero, and the fractional position is
                // returned as it is.
                if (_currentWidth == 0 || _currentHeight == 0) return new Point(pc.X , pc.Y);
                var pt = new Point(pc.X * _currentWidth, pc.Y * _currentHeight);
                // Our center is always in frame coordinates, and they're zero based
                if (pt.X >= _currentWidth) pt.X = _currentWidth - 1;
                if (pt.Y >= _currentHeight) pt.Y = _currentHeight - 1;
                
                return pt;
            }
            set
            {
                // This compares pixel input against the stored fractional center, so it only
                // short-circuits when the two happen to be numerically equal.
                if (value == _center) return;
                // first adjust our point to be in the limiting partitions positions
                value.X = value.X/(_limitingPartition.Width * _currentWidth) -
                          _limitingPartition.OffsetX/_limitingPartition.Width;
                value.Y = value.Y / (_limitingPartition.Height * _currentHeight) -
                          _limitingPartition.OffsetY / _limitingPartition.Height;
                PercentageCenter = value;
            }
        }

        /// <summary>
        /// The current percentage center
        /// </summary>
        public virtual Point PercentageCenter
        {
            get 
            {
                // Maps partition fractions to frame fractions. With width 0.5 and offset 0.25, a
                // center of 0.5 gives 0.5.
                return new Point(_center.X * _limitingPartition.Width + _limitingPartition.OffsetX,
                                 _center.Y * _limitingPartition.Height + _limitingPartition.OffsetY);
            }
            set
            {
                // Listeners are notified only when the stored value changes.
                if (value == _center) return;
                // we don't allow users to go beyond our values as a percentage
                if (_tracking == CrosshairTracking.CenterStationary)
                    value.X = value.Y = 0.5;
                else
                {
                    // Clamping keeps the stored center in [0,1]. For example, (-0.2, 1.3) becomes
                    // (0, 1).
                    value.X = Math.Max(value.X, 0);
                    value.Y = Math.Max(value.Y, 0);
                    value.X = Math.Min(value.X, 1);
                    value.Y = Math.Min(value.Y, 1);
                }
                _center = value;
                _changeCallbacks.CallAll(cb => cb.CrosshairPositionChanged(_center));
            }
        }

        /// <summary>
        /// What type of tracking are we to do?
        /// </summary>
        public virtual CrosshairTracking Tracking
        {
            get { return _tracking; }
            set
            {
                if (value == _tracking) return;
                _tracking = value;
                // Detach from the old tracking results before new ones may be resolved, so the
                // shared dummy callback is not left on stale results.
                if (_slavedToX != null)
                {
                    _slavedToX.RemoveCallback(_dummyCallback);
                    _slavedToY.RemoveCallback(_dummyCallback);
                }
                // A stationary crosshair needs no frames, so it drops the processor.
                // RegisterWithProcessor does nothing if the crosshair is already registered.
                if (_tracking == CrosshairTracking.CenterStationary)
                    UnregisterWithProcessor();
                else RegisterWithProcessor();
                if (_tracking == CrosshairTracking.CENTROID ||
                    _tracking == CrosshairTracking.PEAK ||
                     !_onAxis)
                {
                    SetPositionalResults();
                }
                // Listeners are told about a tracking change even when the position does not move.
                _changeCallbacks.CallAll(cb => cb.CrosshairTrackingChanged(this));
            }
        }
        public virtual bool AddCallback(IServerChange callback)
        {
            // Callbacks that are not ICrosshairChange are passed on as null, and the collection
            // decides the result.
            return _changeCallbacks.AddCallback(callback as ICrosshairChange);
        }

        public virtual bool RemoveCallback(IServerChange callback)
        {
            return _changeCallbacks.RemoveCallback(callback as ICrosshairChange);
        }


        /// <summary>
        /// Brings a new listener up to date by replaying the current position and tracking.
        /// </summary>
        public virtual void EventRefresh(IServerChange callback)
        {
            var cb = callback as ICrosshairChange;
            if (cb == null) return;
            cb.CrosshairPositionChanged(_center);
            cb.CrosshairTrackingChanged(this);
        }
        public virtual void SetState(IPersistentStateDictionary nodes)
        {
#pragma warning disable 612,618
            // The older format keeps tracking and center under CROSSHAIR_CENTER, with the center
            // stored as a Size. Any other dictionary is read with the CrosshairStateNames keys.
            if (nodes.ContainsKey("CROSSHAIR_CENTER"))
            {

                var d = nodes["CROSSHAIR_CENTER"] as IPersistentStateDictionary;
                if (d == null) return;
                if (d.ContainsKey("TRACKING_MODE"))
                {
                    try
                    {
                        // Tracking is restored before the position, so a stationary mode can
                        // override the restored center.
                        Tracking = BeamDisplayDeprecated.ECenterTrackingToCrosshairTracking((ECenterTracking)d["TRACKING_MODE"]);
                    }
                    catch { } // not a fatal error
                }
                if (!d.ContainsKey("RELATIVE_CENTER")) return;
                try
                {
                    var c = (Size) d["RELATIVE_CENTER"];
                    PercentageCenter= new Point(c.Width,c.Height);
                }
                catch { } // not a fatal error
            }
#pragma warning restore 612,618
            else
            {
                if (nodes.ContainsKey(CrosshairStateNames.TRACKING.ToString()))
                {
                    try
                    {
                        // A bad or mistyped stored value is ignored, and the current setting is
                        // kept.
                        Tracking = (CrosshairTracking) nodes[CrosshairStateNames.TRACKING.ToString()];
                    }
                    catch { } // not a fatal error
                }
                if (nodes.ContainsKey(CrosshairStateNames.LOCATION.ToString()))
                {
                    try
                    {
                        PercentageCenter = (Point) nodes[CrosshairStateNames.LOCATION.ToString()];
                    }
                    catch { } // not a fatal error
                }
            }
        }

        public virtual IPersistentStateDictionary GetState()
        {
            var d = new PersistentStateDictionary();
            d[CrosshairStateNames.TRACKING.ToString()] = _tracking;
            // The position is saved only for UserSelected, because tracked and stationary
            // positions are recomputed.
            if (_tracking == CrosshairTracking.MANUAL)
                d[CrosshairStateNames.LOCATION.ToString()] = _center;
            return d;
        }

        #endregion
        
        #region Private Methods

        protected virtual void SetPositionalResults()
        {
            var resultX = ResultEngineInterfaces.RESULT.ToString() + ".peakLocX";
            var resultY = ResultEngineInterfaces.RESULT.ToString() + ".peakLocY";
            // Peak location is the default. BeamCenter switches to the centroid results.
            if (_tracking == CrosshairTracking.CENTROID)
            {
                resultX = ResultEngineInterfaces.RESULT + ".centroidX";
                resultY = ResultEngineInterfaces.RESULT + ".centroidY";
            }
            // Result ids have the form "<PeakResults>.<measure>.<partition>". If either result is
            // missing an exception is thrown, and the old results are already overwritten.
            _slavedToX = _engine.GetInterfaceX(resultX + "." + _partitionName) as IResult;
            _slavedToY = _engine.GetInterfaceX(resultY + "." + _partitionName) as IResult;
            if ((_slavedToX == null) || (_slavedToY == null))
                throw new InvalidOperationException("Cursor/Crosshair is unable to get results for tracking");
            // The dummy callback is registered on each result, presumably so the results keep
            // being produced.
            _slavedToX.AddCallback(_dummyCallback);
            _slavedToY.AddCallback(_dummyCallback);
            // Without a frame the size is unknown, so the position is applied on the next
            // Calculate.
            if (_currentFrame != null)
                Calculate();
        }
        

        /// <summary>
        /// Make sure we register with the processor for tracking
        /// </summary>
        protected virtual void RegisterWithProcessor()
        {
            if (_resultProcessor != null) return;
            _resultProcessor = _engine.GetInterfaceX(ResultEngineInterfaces.RESULT_PROCESSOR.ToString()
                                                     + "." + _partitionName) as IResultProcessor;
            if (_resultProcessor == null)
                throw new InvalidOperationException("Crosshair/Cursor unable to find the partitioned processor");
            // The processor will push frames to this crosshair through ReceiveData.
            _resultProcessor.AddCallback(this);
        }

        /// <summary>
        /// Make sure we unregister with the processor
        /// </summary>
        protected void UnregisterWithProcessor()
        {
            if (_resultProcessor == null) return;
            _resultProcessor.RemoveCallback(this);
            // The tracking results belong to the old partition's processor, so they are cleared
            // too. SetPositionalResults resolves them again.
            _resultProcessor = null;
            _slavedToX = null;
            _slavedToY = null;
        }
        #endregion

        #region Protected Methods

        private readonly object _calculateLock = new object();
        /// <summary>
        /// This is the method used to calculated our crosshair position. By default, the
        /// crosshair calculates itself based upon results' on X and Y, but more complex
        /// calculations are allowed. 
        /// </summary>
        public virtual void Calculate()
        {
            // Serializes position updates from the result callbacks.
            lock (_calculateLock)
            {
                if (_tracking == CrosshairTracking.MANUAL) return;
                // may be in the middle of changing trackers
                if (_slavedToX == null || _slavedToY == null) return;
                if (!_slavedToX.Value.HasValue || !_slavedToY.Value.HasValue) return;
                // Results are in frame pixels, and the Center setter converts them to partition
                // fractions.
                Center = new Point(_slavedToX.Value.Value, _slavedToY.Value.Value);
            }
        }
        #endregion 

        #region IResultProcessor Members

        /// <summary>
        /// Receive the frame
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="lines"></param>
        public void ReceiveData(IFrame frame, ILineCollection lines)
        {
            _lines = lines;
            _currentFrame = frame;
            // A change in frame size clears the cached format.
            if (_currentHeight != frame.Height || _currentWidth != frame.Width)
            {
                _format = null;
                _currentHeight = frame.Height;
                _currentWidth = frame.Width;
            }
        }
        #endregion

        /// <summary>
        /// Part of decoupling the user application from IDisposable. Release any resources that
        /// might be left.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Errors on detach are swallowed so Dispose never throws.
                _partitionManager?.RemoveCallback(_partitionRouter);
                UnregisterWithProcessor();
            }
            catch
            {
            }
        }

        #region ICrosshair Members


        /// <summary>
        /// Since we can doing things in terms of partitions, how is it enabled
        /// </summary>
        public IPartition Partition
        {
            get { return _limitingPartition; }
            set
            {
                // Changing the partition leaves _center alone, so the same fractions now map to a
                // different frame area.
                _limitingPartition = value;
            }
        }
        #endregion

        #region IUniqueKey Members

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #endregion
    }
}
