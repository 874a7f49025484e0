/*
 * Keeps three chart settings (sample size, whether sample size is enabled, and reset-on-start) and
 * passes changes and reset requests to registered IChartsMasterChange listeners. The constructor
 * takes the start/stop and source-select objects from the trunk and subscribes routers to both. A
 * report with Running status resets the charts if reset-on-start is set. When the source is
 * switched, DataSourceChanging detaches the old raw data source and DataSourceChanged attaches the
 * new one, whose frame format changes also reset the charts. GetState and SetState save and
 * restore the three settings.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using static Fenreria.Interfaces.Charts.ChartsInterfaces;
using static Fenreria.Interfaces.Charts.ChartsMasterStateNames;
using static Fenreria.Interfaces.DataSource.DataSourceInterfaces;
using static Fenreria.Interfaces.DataSourceManager.DataSourceStatus;
using static Fenreria.TreePattern.Interfaces.CoreLogicTrunkExtensions;


namespace Fenreria.Charts
{
    /// <summary>
    /// Shared chart settings; raises chart resets on source start and on frame format changes, and
    /// tells listeners of setting changes.
    /// </summary>
    public class ChartsMaster: IChartsMaster, ISupportServerChange, IPersistent
    {

        /// <summary>
        /// Listeners notified by the setters, by ResetAllCharts and by EventRefresh; CallAll runs
        /// the given lambda once for each registered listener.
        /// </summary>
        private ServerChangeCollection<IChartsMasterChange> _callbackList = new ServerChangeCollection<IChartsMasterChange>();
        private bool _enableSampleSize;
        private bool _resetChartsOnStart;
        private int _sampleSize;
        /// <summary>
        /// Starts as Paused until the first status report and is overwritten on every report; only
        /// SourceStatusChanged reads it.
        /// </summary>
        private DataSourceStatus _dsStatus = Paused;

        /// <summary>
        /// _rds and _rdsRouter are set together in DataSourceChanged and cleared together in
        /// DataSourceChanging; a null _rds means no raw data source is attached yet.
        /// </summary>
        private ISupportServerChange _rds;
        private RawDataSourceRouter _rdsRouter;

        public ChartsMaster(ICoreLogicTrunk trunk)
        {
            _enableSampleSize = true; // Sample size is enabled by default
            _resetChartsOnStart = true;
            // Defaults apply until SetState or the setters change them; setters notify only on a
            // real change.
            _sampleSize = 1000;
            
            // Checked after the defaults are set but before any trunk lookup, so a null trunk
            // fails with a clear message rather than a NullReferenceException.
            if (trunk == null)
            {
                throw new ArgumentException($"ChartsMaster was excpecting and {nameof(ICoreLogicTrunk)} and received a null");
            }

            // The as cast turns both a missing entry and an object of another type into null,
            // which the next check turns into an exception.
            ISourceStartStop sourceStartStop = trunk.GetInterfaceX(START_STOP_SOURCE.ToString()) as ISourceStartStop;

            if (sourceStartStop == null)
            {
                throw new InvalidOperationException($"{nameof(ChartsMaster)} was unable to get the SourceStartStop object from the trunk");
            }

            {
                // A false return from AddCallback is fatal, so a ChartsMaster can only be
                // constructed once it is registered for start/stop status reports.
                SourceStartStopChangeRouter callback = new SourceStartStopChangeRouter();
                if (!sourceStartStop.AddCallback(callback))
                {
                    throw new InvalidOperationException($"{nameof(ChartsMaster)} was unable to register for SourceStartStop change events");
                }

                // Subscribed after registration succeeds, so a failed registration leaves no
                // handler attached.
                callback.SourceStatusChange += SourceStatusChanged;
            }

            ISupportServerChange sourceSelectConnect = trunk.GetInterfaceX(SOURCE_SELECT_CONNECT.ToString()) as ISupportServerChange;

            if (sourceSelectConnect == null)
            {
                throw new InvalidOperationException($"{nameof(ChartsMaster)} was unable to get the SourceSelectConnect object from the trunk");
            }

            {
                // DSChanging and DSChanged are wired below to the teardown and setup handlers, so
                // a source switch detaches the old raw data source before attaching the new one.
                DataSourceChangeRouter callback = new DataSourceChangeRouter();
                if (!sourceSelectConnect.AddCallback(callback))
                {
                    throw new InvalidOperationException($"{nameof(ChartsMaster)} was unable to register for SourceSelectConnect DataSourceChange events");
                }

                callback.DSChanging += DataSourceChanging;
                callback.DSChanged += DataSourceChanged;
            }
        }

        private void SourceStatusChanged(object sender)
        {
            // The new status is read from the sender itself, so the sender must be the start/stop
            // object; anything else throws.
            ISourceStartStop sourceStartStop = sender as ISourceStartStop;
            if (sourceStartStop == null)
            {
                throw new InvalidOperationException($"ChartsManager was expecting and {nameof(ISourceStartStop)} here");
            }
            _dsStatus = sourceStartStop.Status;

            // Resets happen only on the transition report with RUNNING status, and only when
            // reset-on-start is enabled.
            if (_dsStatus == Running && _resetChartsOnStart)
            {
                ResetAllCharts();
            }
        }

        private void DataSourceChanging(object sender)
        {
            // On the first switch no raw data source has been attached yet, so there is nothing to
            // detach.
            if(_rds == null)
            {
                return;
            }

            // The old source's router is removed before the new source is connected, so frames
            // from the old source stop resetting charts.
            _rds.RemoveCallbackSafe(_rdsRouter);
            _rdsRouter = null;
            _rds = null;
        }
        private void DataSourceChanged(object sender)
        {
            ISourceSelectConnect sourceSelectConnect = sender as ISourceSelectConnect;
            if (sourceSelectConnect == null)
            {
                throw new ArgumentException($"Expecting an {nameof(ISourceSelectConnect)} here");
            }

            // The raw data source is looked up through the newly selected source's own trunk, not
            // through the trunk passed to the constructor.
            ISupportInterfaceX rdsTrunk = sourceSelectConnect.RawDataSourceTrunk;

            if (rdsTrunk == null)
            {
                throw new InvalidOperationException($"{nameof(ChartsMaster)} was unable to get the RawDataSourceTrunk from the SourceSelectConnect");
            }

            _rds = rdsTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as ISupportServerChange;

            if (_rds == null)
            {
                throw new InvalidOperationException($"{nameof(ChartsMaster)} was unable to get the RawDataSource from the RawDataSourceTrunk");
            }

            // A new router is made for each attached source, so handlers from an earlier source
            // are not carried over.
            _rdsRouter = new RawDataSourceRouter(nameof(ChartsMaster));

            if (!_rds.AddCallback(_rdsRouter))
            {
                throw new InvalidOperationException($"{nameof(ChartsMaster)} was unable to register for RawDataSource change events");
            }

            // The handler is attached before EventRefresh so the refresh's immediate notifications
            // reach it.
            _rdsRouter.FrameFormatChange += RDSFrameFormatChanged;

            _rds.EventRefresh(_rdsRouter);
   
        }

        /// <summary>
        /// Frame format changes reset the charts whether or not reset-on-start is set.
        /// </summary>
        private void RDSFrameFormatChanged(object sender)
        {
            ResetAllCharts();
        }

        /// <summary>
        /// Public, so a reset can also be requested directly; each listener gets ResetFired.
        /// </summary>
        public void ResetAllCharts()
        {
            _callbackList.CallAll((cb) => { cb.ResetFired(); });
        }
        
        public bool ResetChartsOnStart
        {
            get
            {
                return _resetChartsOnStart;
            }
            set
            {
                // Assigning the current value returns early, so no notification is sent; e.g.
                // setting true when it is already true does nothing.
                if(_resetChartsOnStart == value)
                {
                    return;
                }
                _resetChartsOnStart = value;
                _callbackList.CallAll((cb) => { cb.ResetOnStartChanged(_resetChartsOnStart); });
            }
        }

        public int SampleSize
        {
            get
            {
                return _sampleSize;
            }
            set
            {
                if(_sampleSize == value)
                {
                    return;
                }
                // Values below 1 are stored as 1, e.g. 0 or -5 become 1. The equality check runs
                // before clamping, so setting 0 twice still notifies both times.
                _sampleSize = Math.Max(value, 1);
                // Listeners get the stored, clamped value rather than the assigned one, e.g.
                // assigning -5 sends 1.
                _callbackList.CallAll((cb) => { cb.SampleSizeChanged(_sampleSize); });
            }
        }

        public bool EnableSampleSize
        {
            get
            {
                return _enableSampleSize;
            }
            set
            {
                if(_enableSampleSize == value)
                {
                    return;
                }
                _enableSampleSize = value;
                _callbackList.CallAll((cb) => { cb.EnableSampleSizeChanged(_enableSampleSize); });
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            // A callback of another type is passed on as null.
            return _callbackList.AddCallback(callback as IChartsMasterChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            // As in AddCallback, a callback of another type is passed to the collection as null.
            return _callbackList.RemoveCallback(callback as IChartsMasterChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Callbacks of another type are ignored without an error.
            IChartsMasterChange cb = callback as IChartsMasterChange;
            if (cb == null)
            {
                return;
            }
            // Pushes all three current settings so a new listener starts in sync.
            cb.EnableSampleSizeChanged(_enableSampleSize);
            cb.ResetOnStartChanged(_resetChartsOnStart);
            cb.SampleSizeChanged(_sampleSize);
        }

        /// <summary>
        /// Each setting restores on its own; a missing key or wrong type keeps the current value.
        /// Applying through the setters notifies listeners.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            // The settings are applied in a fixed order (enable flag, reset-on-start, sample
            // size), each through its setter, so restoring three changed values sends three
            // separate notifications.
            if (nodes.ContainsKey(ENABLE_SAMPLE_SIZE.ToString()))
            {
                try
                {
                    // The stored object is unboxed, so a value of any other type throws
                    // InvalidCastException, which the empty catch swallows.
                    EnableSampleSize = (bool)nodes[ENABLE_SAMPLE_SIZE.ToString()];
                }
                catch
                {
                }
            }
            if (nodes.ContainsKey(RESET_CHARTS_ON_START.ToString()))
            {
                try
                {
                    ResetChartsOnStart = (bool)nodes[RESET_CHARTS_ON_START.ToString()];
                }
                catch
                {
                }
            }
            if (nodes.ContainsKey(SAMPLE_SIZE.ToString()))
            {
                try
                {
                    // An unboxing cast needs an exact int: a saved value boxed as a long, e.g.
                    // 500L, throws here, so the current sample size is kept.
                    SampleSize = (int)nodes[SAMPLE_SIZE.ToString()];
                }
                catch
                {
                }
            }
        }

        public IPersistentStateDictionary GetState()
        {
            // All three keys are always written, using the same names SetState reads, so a saved
            // state restores every setting.
            var nodes = new PersistentStateDictionary();
            nodes[ENABLE_SAMPLE_SIZE.ToString()] = _enableSampleSize;

            nodes[RESET_CHARTS_ON_START.ToString()] = _resetChartsOnStart;

            nodes[SAMPLE_SIZE.ToString()] = _sampleSize;

            return nodes;
        }
    }
}
