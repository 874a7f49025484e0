/*
 * ContinuousEnumeratingDataServer wraps a DataServer and passes provider lookup, provider
 * requests, shutdown and disposal on to it, while caching the data source list. When no timer tick
 * is pending, EnumerateDataSources enumerates at once and schedules a one-shot tick three seconds
 * later. Each tick re-enumerates and schedules the next one, so later calls return the cached
 * list. During each enumeration a temporary handler on the forwarding router records whether it
 * reported an enumeration. Only then are the registered finder callbacks notified, with this
 * wrapper as sender.
 */
namespace Fenreria.DataServer
{
    #region using Directives

    using Fenreria.Interfaces.ConsoleService;
    using Fenreria.Interfaces.DataServer;
    using Fenreria.Interfaces.RawDataSource;
    using Fenreria.Shared;
    using Fenreria.Shared.Routers;
    using Fenreria.TreePattern;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    using IDataSourceFinderChange = Fenreria.Interfaces.DataSource.IDataSourceFinderChange;
    using IDSInfo = Fenreria.Interfaces.DataSource.IDSInfo;

    #endregion using Directives

    /// <summary>
    /// Wrapper class for the data server, to provide continuous enumeration.
    /// </summary>
    public sealed class ContinuousEnumeratingDataServer : SingletonRefObject, ILoadDataServer, IDataServer, IRawDataSourceEnumerator, IDisposable, ISupportServerChange
    {
        #region Constants

        /// <summary>
        /// Delay between the end of one enumeration and the next tick, so the real period is three
        /// seconds plus enumeration time.
        /// </summary>
        private static readonly TimeSpan EnumerationInterval = TimeSpan.FromSeconds(3);

        #endregion

        #region Fields

        private readonly DataServer _dataServer;

        /// <summary>
        /// External callbacks; AddCallback and RemoveCallback pass them through an as-cast to
        /// IDataSourceFinderChange.
        /// </summary>
        private readonly Shared.ServerChangeCollection<IDataSourceFinderChange> _dataSourceFinderCallbacks = new Shared.ServerChangeCollection<IDataSourceFinderChange>();

        /// <summary>
        /// Registered with the inner server in the constructor and removed in Dispose; it only
        /// matters while UpdateDataSourceList has a handler attached.
        /// </summary>
        private readonly DataSourceFinderChangeRouter _forwardingCallback;

        /// <summary>
        /// Null until the first enumeration; a failed enumeration keeps the previous list.
        /// </summary>
        private IList<IDSInfo> _dataSources;

        /// <summary>
        /// Set to null in Dispose, which tells the tick handler to stop rescheduling.
        /// </summary>
        private ITimer _timer;

        #endregion

        #region Constructors

        public ContinuousEnumeratingDataServer(DataServer dataServer, ITimerFactory timerFactory)
        {
            _dataServer = dataServer;
            _forwardingCallback = new DataSourceFinderChangeRouter();
            dataServer.AddCallback(_forwardingCallback);
            _timer = timerFactory.CreateTimer();
            _timer.Tick += WhenEnumerationTimerTicks;
        }

        #endregion

        #region ILoadDataServer Members

        public IList<IDSInfo> EnumerateParentDll(FileInfo fi)
        {
            return _dataServer.EnumerateParentDll(fi);
        }

        public bool ProviderExists(string dsInfoString, out IProvider provider)
        {
            return _dataServer.ProviderExists(dsInfoString, out provider);
        }

        public bool RequestProvider(IConsumer consumer, IDSInfo info)
        {
            return _dataServer.RequestProvider(consumer, info);
        }

        #endregion ILoadDataServer Members

        #region IDataServer Members

        void IDataServer.ShutDown()
        {
            _dataServer.ShutDown();
        }

        #endregion IDataServer Members

        #region IDisposable Members

        public void Dispose()
        {
            // The field is cleared before the timer is disposed, so a tick running at the same
            // time reads null and does not reschedule.
            var timer = _timer;
            _timer = null;
            timer?.Dispose();
            _dataServer.RemoveCallback(_forwardingCallback);
            _dataServer.Dispose();
        }

        #endregion IDisposable Members

        #region IDataSourceEnumerator Members

        void ILoadDataServer.ShutDown()
        {
            _dataServer.ShutDown();
        }

        /// <summary>
        /// Returns the most recently enumerated data sources. When no periodic enumeration is pending,
        /// the data sources are enumerated first and periodic re-enumeration is scheduled.
        /// </summary>
        /// <returns>
        /// The result of the most recent enumeration.
        /// </returns>
        public IList<IDSInfo> EnumerateDataSources()
        {
            // Only the first call, or a call made when no tick is pending, enumerates
            // synchronously; otherwise the cached result is returned immediately.
            if (!_timer.IsEnabled)
            {
                UpdateDataSourceList();
                _timer.TickOnceAfter(EnumerationInterval);
            }

            return _dataSources;
        }

        public bool AddCallback(IServerChange callback)
        {
            return _dataSourceFinderCallbacks.AddCallback(callback as IDataSourceFinderChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _dataSourceFinderCallbacks.RemoveCallback(callback as IDataSourceFinderChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Notifies only this callback, at once, whether or not the list has changed.
            IDataSourceFinderChange cback = callback as IDataSourceFinderChange;
            cback?.NotifyDataSourcesEnumerated(this);
        }

        #endregion

        #region Methods

        private void UpdateDataSourceList()
        {
            var dataSourcesChanged = false;
            try
            {
                // The handler is attached only for this call, so only router events raised during
                // this enumeration set the flag. Exceptions from the inner server are swallowed
                // and the old list is kept.
                _forwardingCallback.DataSourcesEnumerated += WhenDataSourcesEnumerated;
                _dataSources = _dataServer.EnumerateDataSources();
            }
            catch
            {
            }
            finally
            {
                // Detached in finally so a failed enumeration does not leave the handler attached.
                _forwardingCallback.DataSourcesEnumerated -= WhenDataSourcesEnumerated;

                // For example, if the router raised DataSourcesEnumerated during the call, every
                // registered callback receives NotifyDataSourcesEnumerated with this wrapper;
                // otherwise none are called.
                if (dataSourcesChanged)
                {
                    _dataSourceFinderCallbacks.CallAll(cb => cb.NotifyDataSourcesEnumerated(this));
                }
            }

            void WhenDataSourcesEnumerated(object sender)
            {
                dataSourcesChanged = true;
            }
        }

        private void WhenEnumerationTimerTicks(object sender, TimerEventArgs e)
        {
            UpdateDataSourceList();
            try
            {
                // The field is copied to a local so a Dispose that nulls it mid-tick cannot cause
                // a null call.
                var t = _timer;
                if (t == null)
                    return;
                // A new one-shot tick after each update keeps the refresh going; any timer
                // exception, such as one from an already disposed timer, is swallowed.
                t.TickOnceAfter(EnumerationInterval);
            }
            catch
            {
            }
        }

        #endregion
    }
}
