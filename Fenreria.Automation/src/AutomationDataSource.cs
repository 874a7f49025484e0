/*
 * Gives automation clients control over the data source: listing sources, selecting one by display
 * name with a licensing check, starting and stopping it, and reporting its status and online
 * state. Core interfaces are fetched by name from the data source trunk on first use and cached; a
 * missing one throws AutomationCoreCorruptionException. The constructor registers a
 * DataSourceChangeRouter whose DSOnOffLine event is forwarded as OnOfflineChange. DataSourceList
 * fills the _dsInfos cache that the DataSource setter then searches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{
    public class AutomationDataSource : SingletonRefObject, IADataSource
    {
        private static readonly TimeSpan DataServerExitTimeout = TimeSpan.FromSeconds(5);
        private ICoreLogicTrunk _coreTrunk;
        private ICoreLogicTrunk _coreDSTrunk;
        private IDataSourceFinder _dsFinder;
        private ISourceStartStop _sss;
        private ISourceSelectConnect _ssc;
        /// <summary>
        /// Holds the result of the latest enumeration; the DataSource setter reads DataSourceList
        /// first so that this list is refreshed before it is searched.
        /// </summary>
        private IList<IDSInfo> _dsInfos;
        private DataSourceChangeRouter _dsChangeRouter;

        public event EventHandler<OnOfflineEventArgs> OnOfflineChange;

        /// <summary>
        /// Construction already requires DATA_SOURCE_TRUNK and SOURCE_SELECT_CONNECT. A failed
        /// registration throws, and the online handler is attached only after registration
        /// succeeds.
        /// </summary>
        public AutomationDataSource(ICoreLogicTrunk trunk)
        {
            _coreTrunk = trunk;
            _dsChangeRouter = new DataSourceChangeRouter();
            if (!CoreSourceSelectConnect.AddCallback(_dsChangeRouter))
                throw new InvalidOperationException("AutomationDataSource failed to register for data source change events");
            _dsChangeRouter.DSOnOffLine += CameraOnOfflineChanged;
            
        }

        /// <summary>
        /// Reads Online at the moment of the event, so the arguments carry the current state and
        /// nothing taken from the sender.
        /// </summary>
        private void CameraOnOfflineChanged(object sender)
        {
            OnOfflineChange?.Invoke(this, new OnOfflineEventArgs(Online));
        }

        public string[] DataSourceList
        {
            get
            {
                // Enumeration can launch extra DataServer processes; the loop waits until their
                // count is no longer above the starting count before returning, or at most
                // DataServerExitTimeout, as a server or another process so named may run on.
                // Example: 1 before and 2 during means it waits until it drops back to 1.
                int preNumServers = NumDataServers;
                _dsInfos = CoreDSFinder.EnumerateDataSources();
                var rtn = new string[_dsInfos.Count];
                int count = 0;
                foreach (IDSInfo info in _dsInfos)
                {
                    // Names are kept in enumeration order, so index i of the result matches entry
                    // i of _dsInfos.
                    rtn[count++] = info.DisplayName(false);
                }

                var waited = Stopwatch.StartNew();
                while (NumDataServers > preNumServers && waited.Elapsed < DataServerExitTimeout)
                {
                    Thread.Sleep(1);
                }

                return rtn;
            }
        }

        /// <summary>
        /// Counts running processes whose name contains "DataServer" as a case-sensitive substring,
        /// so any process with that text in its name is counted.
        /// </summary>
        private int NumDataServers
        {
            get
            {
                int count = 0;
                var processList = Process.GetProcesses();
                foreach (var process in processList)
                {
                    // Mono reads a process's name when it is asked for, not with the list as Windows
                    // does: a process that has ended since the list was taken has none.
                    string name;
                    try { name = process.ProcessName; }
                    catch (InvalidOperationException) { continue; }
                    if (name.Contains("DataServer"))
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public string DataSource
        {
            get
            {
                return CoreSourceSelectConnect.DataSourceInfo?.DisplayName(false);
            }
            // Only the first source whose display name equals value is selected. With no match
            // nothing is selected, and the license check below still runs.
            set
            {
                var temp = DataSourceList;
                foreach (IDSInfo info in _dsInfos)
                {
                    if (info.DisplayName(false) != value) continue;
                    CoreSourceSelectConnect.SelectDataSource(info);
                    break;
                }

                //  Check data source licensing
                var consumer = (IConsumer)CoreDSTrunk.GetInterfaceX("CONSUMER");
                if (consumer == null) return;
                var rawDsTrunk = consumer.RawDataSourceTrunk;
                if (rawDsTrunk == null) return;
                var license = (IRawDataSourceLicense)rawDsTrunk.GetInterfaceX("LICENSING");
                if (license == null) return;
                if (!license.IsLicensed(_coreTrunk.GetInterface<EvsaLix.Application.IApplicationInfo>("APPLICATION_INFO").ApplicationType))
                    throw new Interfaces.ConsoleService.InvalidDataSourceException("License is invalid for the selected Data Source");
            }
        }

        /// <summary>
        /// Maps the three known core statuses one to one; any other value throws
        /// InvalidOperationException naming it.
        /// </summary>
        public ADataSourceStatus Status
        {
            get
            {
                switch (CoreSourceStartStop.Status)
                {
                    case DataSourceStatus.Paused:
					{
					return ADataSourceStatus.PAUSED;
					}
                    case DataSourceStatus.Running:
					{
					return ADataSourceStatus.RUNNING;
					}
                    case DataSourceStatus.Unavailable:
					{
					return ADataSourceStatus.UNAVAILABLE;
					}
                    default:
                    {
						throw new InvalidOperationException(string.Format("Unknown status: {0}", CoreSourceStartStop.Status));
					}
                }
            }
        }

        public void Start()
        {
            CoreSourceStartStop.Start();
        }

        public void Stop()
        {
            CoreSourceStartStop.Stop();
        }

        /// <summary>
        /// The lazy getters below share one pattern: the first successful lookup is cached and
        /// reused, while a failed lookup throws and is tried again on the next access.
        /// </summary>
        private ICoreLogicTrunk CoreDSTrunk
        {
            get
            {
                if (_coreDSTrunk == null)
                {
                    _coreDSTrunk = (ICoreLogicTrunk)_coreTrunk.GetInterfaceX("DATA_SOURCE_TRUNK");
                    if (_coreDSTrunk == null)
                    {
                        throw new AutomationCoreCorruptionException("DATA_SOURCE_TRUNK");
                    }
                }
                return _coreDSTrunk;
            }
        }

        private IDataSourceFinder CoreDSFinder
        {
            get
            {
                if (_dsFinder == null)
                {
                    _dsFinder = (IDataSourceFinder)CoreDSTrunk.GetInterfaceX("DATA_SOURCE_FINDER");
                    if (_dsFinder == null)
                    {
                        throw new AutomationCoreCorruptionException("DATA_SOURCE_FINDER");
                    }
                }
                return _dsFinder;
            }
        }

        private ISourceStartStop CoreSourceStartStop
        {
            get
            {
                if (_sss == null)
                {
                    _sss = (ISourceStartStop)CoreDSTrunk.GetInterfaceX("START_STOP_SOURCE");
                    if (_sss == null)
                    {
                        throw new AutomationCoreCorruptionException("START_STOP_SOURCE");
                    }
                }
                return _sss;
            }
        }

        private ISourceSelectConnect CoreSourceSelectConnect
        {
            get
            {
                if (_ssc == null)
                {
                    _ssc = (ISourceSelectConnect)CoreDSTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT");
                    if (_ssc == null)
                    {
                        throw new AutomationCoreCorruptionException("SOURCE_SELECT_CONNECT");
                    }
                }
                return _ssc;
            }
        }
        /// <summary>
        /// Reads straight through to the select/connect interface on each access, with nothing
        /// cached here.
        /// </summary>
        public bool Online => CoreSourceSelectConnect.Online;
    }
}
