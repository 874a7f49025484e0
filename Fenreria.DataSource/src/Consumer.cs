/*
 * Receives raw frames from a provider and raises them through NewFrame, while tracking a
 * DataSourceStatus (Unavailable, Paused, Running) and notifying start/stop callbacks whenever that
 * status really changes. Setting Provider resets any previous provider whose key differs,
 * registers once for source-changing events, fetches the raw data source trunk, hooks its
 * online/format events and reads its licensing, and then leaves the status at Paused. Start, Stop
 * and the online handler share _providerLock and ask the provider to start or stop sending. Errors
 * from provider calls go to CoreErrorHandler, which ignores them while a source change is in
 * progress. Subscription-rate callbacks are stored locally and replayed onto whichever
 * ISubscriptionRate is currently set.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using EvsaLix.Application;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using DataServerEvents = Fenreria.Interfaces.DataServer.DataServerEvents;

namespace Fenreria.DataSource
{
    public class Consumer : SingletonRefObject, IConsumer, ISourceStartStop, ISupportServerChange
    {
        private IProvider _provider;
        private ISubscriptionRate _subscriptionRate;
        /// <summary>
        /// Start/stop listeners, notified by SetStatus on each status transition and by
        /// CoreErrorHandler when an error is reported.
        /// </summary>
        private readonly ServerChangeCollection<ISourceStartStopChange> _sourceStartStopImp;
        private System.Exception _exception;

        /// <summary>
        /// Subscription-rate listeners kept here so SetCallbacks can add all of them again to each
        /// new _subscriptionRate.
        /// </summary>
        private readonly ServerChangeCollection<ISubscriptionRateChange> _callbackImp;

        /// <summary>
        /// Built once per instance from a fresh GUID and the machine name, and exposed as
        /// UniqueKey.
        /// </summary>
        private readonly string _uniqueKey = $"{Guid.NewGuid()}@{Environment.MachineName}";

        private ICoreLogicTrunk _rawDataSourceTrunk;
        /// <summary>
        /// Changed only through SetStatus, so every change reaches the start/stop listeners.
        /// </summary>
        private DataSourceStatus _status = DataSourceStatus.Unavailable;

        //routes ICameraOnlineChange callbacks from _onlineRouter
        // to interested parties
        private readonly RawDataSourceRouter _onlineRouter = new RawDataSourceRouter("Consumer");
        private ICoreLogicTrunk _dsTrunk;
        /// <summary>
        /// True between the DSChanging and DSChanged events from _sscRouter; while it is set,
        /// CoreErrorHandler drops every error.
        /// </summary>
        private bool _dataSourceIsChanging;
        /// <summary>
        /// Keeps _sscRouter from being registered with the source-select-connect interface more
        /// than once across provider changes.
        /// </summary>
        private bool _addedDSChangeRouterToSSC = false;

        private DataSourceChangeRouter _sscRouter = new DataSourceChangeRouter();
        /// <summary>
        /// Serializes Start, Stop and CameraOnlineChanged so a provider start/stop call and the
        /// status update that follows it are not interleaved.
        /// </summary>
        private readonly object _providerLock = new object();

        /// <summary>
        /// The trunk is only kept here; the Provider setter later asks it for the
        /// source-select-connect interface.
        /// </summary>
        public Consumer(ICoreLogicTrunk trunk)
        {
            _dsTrunk = trunk;
            //internal callback implementation elements
            _callbackImp = new ServerChangeCollection<ISubscriptionRateChange>();
            _sourceStartStopImp = new ServerChangeCollection<ISourceStartStopChange>();
            _onlineRouter.CameraOnlineChange += CameraOnlineChanged;
            _onlineRouter.FrameFormatChange += FrameFormatChanged;
            _sscRouter.DSChanging += DataSourceChanging;
            _sscRouter.DSChanged += DataSourceChanged;
        }

        private void DataSourceChanged(object sender)
        {
            _dataSourceIsChanging = false;
        }

        private void DataSourceChanging(object sender)
        {
            _dataSourceIsChanging = true;
        }

        private void FrameFormatChanged(object sender)
        {
            //remapping the memory map for the new image size
            MemoryMap.UnmapAll();
        }

        /// <summary>
        /// Going offline records whether the consumer was Running, stops sending and becomes
        /// Unavailable; coming back online acts only from Unavailable. Example: Running, then
        /// offline sets _resumeAfterReconnect true and status Unavailable; online then calls Start,
        /// which returns to Running. Had it been Paused, reconnecting only sets Paused. Start
        /// re-enters _providerLock, which Monitor allows on the same thread.
        /// </summary>
        private void CameraOnlineChanged(object sender)
        {
            lock (_providerLock)
            {
                var rawDataSource = sender as IRawDataSource;
                if (rawDataSource == null)
                    throw new System.Exception("Object triggering a CameraOnlineChange event must be a IRawDataSource");
                _isOnline = rawDataSource.IsOnline;

                if (!_isOnline)
                {
                    _resumeAfterReconnect = _status == DataSourceStatus.Running;
                    _provider.StopSending(this);
                    SetStatus(DataSourceStatus.Unavailable);
                }
                else
                {
                    if (_status == DataSourceStatus.Unavailable)
                    {
                        if (_resumeAfterReconnect)
                            Start();
                        else
                            SetStatus(DataSourceStatus.Paused);
                    }
                }
            }
        }

        /// <summary>
        /// Setting the same status again is a no-op, so listeners hear only real transitions.
        /// </summary>
        private void SetStatus(DataSourceStatus dataSourceStatus)
        {
            if (_status == dataSourceStatus) return;
            _status = dataSourceStatus;
            _sourceStartStopImp.CallAll(cb =>
            {
                cb.SourceStatusChanged(this);
            });
        }

        private bool _resumeAfterReconnect;
        private bool _isOnline;
        private bool _isDataSourceLicensed;

        //event sent by the data source
        public event DataServerEvents._IRawFrame NewFrame;

        /// <summary>
        /// Makes up to five attempts at each remote step, sleeping 5 ms after each failure: first
        /// to read the provider's raw data source trunk, then to register _onlineRouter with it. If
        /// all five registrations fail, the last error goes to CoreErrorHandler, but the licensing
        /// check below still runs.
        /// </summary>
        private void SetRawDataSource()
        {
            if (_provider != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        _rawDataSourceTrunk = _provider.RawDataSourceTrunk;
                    }
                    catch
                    {
                        Thread.Sleep(5);
                        continue;
                    }

                    break;
                }
            }
            else
            {
                _rawDataSourceTrunk = null;
            }
            if (_rawDataSourceTrunk != null)
            {
                System.Exception error = null;
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        error = null;
                        var myDataSource =
                            (ISupportServerChange)
                            _rawDataSourceTrunk.GetInterfaceX(
                                Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
                        myDataSource.AddCallback(_onlineRouter);
                        // Reached only after the callback registration succeeded.
                        _isOnline = true;
                    }
                    catch (System.Exception ex)
                    {
                        Thread.Sleep(5);
                        error = ex;
                        continue;
                    }
                    break;
                }
                if (error != null)
                {
                    CoreErrorHandler(error);
                }
                // Licensed by default; only a licensing interface returned by the trunk can turn
                // this off, by checking the application type from APPLICATION_INFO.
                _isDataSourceLicensed = true;
                var rawDataSourceLicense = (IRawDataSourceLicense)_rawDataSourceTrunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.LICENSING.ToString());
                if (rawDataSourceLicense != null)
                {
                    _isDataSourceLicensed = rawDataSourceLicense.IsLicensed(((IApplicationInfo)
                        _rawDataSourceTrunk.GetInterfaceX(Interfaces.Applications.ApplicationInterfaces.APPLICATION_INFO.ToString())).ApplicationType);
                }
            }
        }


        /// <summary>
        /// Adds every stored callback to the current subscription rate. An exception restarts the
        /// whole pass with no delay, for up to five attempts in total (i runs 1 to 5), after which
        /// the error is dropped.
        /// </summary>
        private void SetCallbacks()
        {
            int i = 1;
            while (true)
            {
                try
                {
                    if (_subscriptionRate != null)
                    {
                        _callbackImp.CallAll(cb => _subscriptionRate?.AddCallback(cb));
                    }
                }
                catch
                {
                    if (i == 5) break;
                    i++;
                    continue;
                }
                break;
            }
        }

        public void ReceiveData(IRawFrame frame)
        {
            //a frame with no one listening is an error
            if (NewFrame == null)
            {
                throw new ENewFrameNotRegisteredException("Consumer.ReceiveData called with no NewFrame registered");
            }
            NewFrame(frame);
        }


        public IProvider Provider
        {
            get => _provider;
            // Order matters: the old provider is reset first, the new value is stored,
            // source-change events are registered, and the raw source is fetched before the status
            // is set to Paused. Passing the same UniqueKey keeps the connection without a Reset
            // but still reruns the remaining steps.
            set
            {
                //Wrap the disconnect in a try-catch so that the 
                //MissionControl application doesn't crash if the DataServer application
                //crashes on it's own.
                try
                {
                    if (_provider != null)
                    {
                        // only reset if we're changing providers
                        if (value == null || value.UniqueKey != _provider.UniqueKey)
                        {
                            Reset();
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ///Specifically eat remoting exception since we don't care if it the Dataserver crashes
                    ///here.
                    if (!(e is SocketException || e is RemotingException))
                    {
                        throw;
                    }
                }

                _provider = value;
                if (_dsTrunk != null && !_addedDSChangeRouterToSSC)
                {
                    if (_dsTrunk.GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) is ISupportServerChange ssc)
                    {
                        // Registration happens only when the trunk offers an ISupportServerChange;
                        // if that registration is refused, the setter throws and the flag stays
                        // false, so the next assignment tries again.
                        _addedDSChangeRouterToSSC = ssc.AddCallback(_sscRouter);
                        if (!_addedDSChangeRouterToSSC)
                            throw new ApplicationException("Consumer failed to register for source changing events!");
                    }
                }

                SetRawDataSource();
                // Paused is set whether or not the source came online or is licensed; Start checks
                // those conditions.
                SetStatus(DataSourceStatus.Paused);
            }
        }

        public ICoreLogicTrunk RawDataSourceTrunk => _rawDataSourceTrunk;

        public ISubscriptionRate SubscriptionRate
        {
            get => _subscriptionRate;
            set
            {
                _subscriptionRate = value;
                // Replays the stored callbacks onto the new rate; a null value is skipped inside
                // SetCallbacks.
                SetCallbacks();
            }
        }


        /// <summary>
        /// Stops if Running, goes Unavailable, disconnects, then clears the provider and trunk and
        /// unmaps shared memory. Each step that may reach the data server process is guarded, so a
        /// crashed server still lets the local cleanup finish.
        /// </summary>
        public void Reset()
        {
            if (IsReceiving)
            {
                Stop();
            }

            try
            {
                SetStatus(DataSourceStatus.Unavailable);
            }
            catch
            {
                //Intentionally empty
                //This exists only to silently absorb any exception that occurs
                //during the setstatus call that might occur if the dataserver application
                //crashes.
            }

            try
            {
                _provider?.Disconnect(this, true);
            }
            catch (System.Exception e)
            {
                ///Specifically eat remoting exception since we don't care if it the Dataserver crashes
                ///here.
                if (!(e is SocketException || e is RemotingException))
                {
                    throw;
                }
            }

            _provider = null;
            _rawDataSourceTrunk = null;
            MemoryMap.UnmapAll(); //to clear up shared memory from previous dataserver instance
        }

        //handles errors caught by provider.
        public void CoreErrorHandler(System.Exception e)
        {
            if (_dataSourceIsChanging)
                return;
            _exception = e;
            if (_exception is RemotingException || _exception is SocketException)
            {
                if (_rawDataSourceTrunk != null)
                {
                    var myDataSource =
                        _rawDataSourceTrunk.GetInterfaceX(
                        Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
                    var myFormat = myDataSource.CurrentFrameFormatName;
                }

                return;
            }

            if (_exception is DataServerUnexpectedExitException)
            {
                // Clearing _provider first makes Reset skip StopSending and Disconnect against a
                // process that has already exited.
                _provider = null;
                Reset();
            }

            SetStatus(DataSourceStatus.Unavailable);
            _sourceStartStopImp.CallAll(cb =>
            {
                cb.DataSourceExcepted(this);
            });
        }


        public bool IsReceiving => _status == DataSourceStatus.Running;

        public string UniqueKey => _uniqueKey;

        /// <summary>
        /// The license check sits outside the try, so InvalidDataSourceException reaches the
        /// caller. Any error inside, including the missing-provider one, is wrapped and passed to
        /// CoreErrorHandler instead of being thrown. Returning while offline leaves the status
        /// unchanged.
        /// </summary>
        public void Start()
        {
            if (!_isDataSourceLicensed)
                throw new InvalidDataSourceException("License is invalid for the selected Data Source");
            try
            {
                lock (_providerLock)
                {
                    if (_provider == null)
                    {
                        throw new ProviderUnavailableException("Consumer has no provider to start");
                    }
                    if (_status == DataSourceStatus.Running)
                        //the consumer was already started, just return
                        return;
                    if (!_isOnline)
                        return;
                    _provider.StartSending(this);
                    SetStatus(DataSourceStatus.Running);
                }
            }
            catch (System.Exception e)
            {
                CoreErrorHandler(new ProviderUnavailableException("Provider process no longer available", e));
            }
        }

        public void Stop()
        {
            try
            {
                lock (_providerLock)
                {
                    // Only a Running, online consumer with a provider is stopped; every other case
                    // returns without changing the status.
                    if (_status != DataSourceStatus.Running)
                        //it is already stopped 
                        return;
                    if (!_isOnline)
                        return;
                    if (_provider != null)
                    {
                        _provider.StopSending(this);
                        SetStatus(DataSourceStatus.Paused);
                    }
                }
            }
            catch (System.Exception e)
            {
                CoreErrorHandler(new ProviderUnavailableException("Provider process no longer available", e));
            }
        }

        public DataSourceStatus Status => _status;

        public System.Exception Exception => _exception;

        /// <summary>
        /// Start/stop callbacks are only stored. Any other callback is stored as a
        /// subscription-rate callback, and then all stored ones are replayed onto the current rate,
        /// so earlier callbacks are added again too.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            if (callback is ISourceStartStopChange changeCB)
                lock (_sourceStartStopImp)
                {
                    return _sourceStartStopImp.AddCallback(changeCB);
                }
            else
                lock (_callbackImp)
                {
                    if (!_callbackImp.AddCallback(callback as ISubscriptionRateChange))
                    {
                        //if we fail to add the callback here don't add it to the subscription rate                       
                        return false;
                    }
                }

            SetCallbacks();
            return true;

        }

        public bool RemoveCallback(IServerChange callback)
        {
            if (callback is ISourceStartStopChange)
                lock (_sourceStartStopImp)
                {
                    return _sourceStartStopImp.RemoveCallback(callback as ISourceStartStopChange);
                }
            else if (callback is ISubscriptionRateChange)
            {
                // Removed from the live rate as well as the local store, so a later SetCallbacks
                // does not add it back.
                _subscriptionRate?.RemoveCallback(callback);

                return _callbackImp.RemoveCallback(callback as ISubscriptionRateChange);
            }

            return false;
        }

        /// <summary>
        /// A start/stop listener is told the current status right away; a subscription-rate
        /// listener is refreshed by the current rate, if one is set.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is ISourceStartStopChange)
            {
                (callback as ISourceStartStopChange).SourceStatusChanged(this);
            }
            else if (callback is ISubscriptionRateChange)
            {
                _subscriptionRate?.EventRefresh(callback);
            }
        }
    }
}
