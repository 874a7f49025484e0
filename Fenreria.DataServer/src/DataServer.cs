/*
 * Finds data-source plug-in assemblies beside the running assembly, loads an enumerator from each,
 * merges their lists and tells registered callbacks when the combined list changes. It also hands
 * out one provider for all consumers: the first RequestProvider builds it through ProviderFactory
 * and later requests connect to that same object. Enumerators are cached in _enumerators by
 * lower-case file name, so later enumerations skip loading them again. Dispose releases the cached
 * core-logic trunks and either shuts the provider down or sets the shutdown event. Enumeration
 * logs go to one lazily built logger, while every provider request builds a logger in a folder
 * named after its data source.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataServer;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;

namespace Fenreria.DataServer
{
    /// <summary>
    /// DataServer is the main class of a Data Server.
    /// </summary>
    public sealed class DataServer : SingletonRefObject, ILoadDataServer, IDataServer, IRawDataSourceEnumerator, IDisposable, ISupportServerChange
    {
        private readonly IChannelBuilder _channelBuilder;
        private readonly IConsoleChannel _consoleChannel;
        /// <summary>
        /// Built on first use, so no enumeration log folder or logger is created until enumeration
        /// or enumerator loading needs one.
        /// </summary>
        private readonly Lazy<LoggerConfig> _enumeratingLogConfig;
        /// <summary>
        /// Replaced at the start of each EnumerateDataSources and filled from parallel threads by
        /// EnumerateSourceAssembly, which is why it is a concurrent bag; it is null until the first
        /// full enumeration.
        /// </summary>
        private ConcurrentBag<EnumerationTiming> _enumerationTimings;
        private readonly string _portName;
        /// <summary>
        /// The single provider shared by all consumers; it stays set until Dispose.
        /// </summary>
        private IProvider _provider;
        private IProviderFactory _providerFactory;
        private ManualResetEventSlim _shutDownNotification;
        /// <summary>
        /// The sorted list from the last enumeration, or null before the first one; the next result
        /// is compared with it to decide whether callbacks fire.
        /// </summary>
        private List<IDSInfo> _enumerationList;
        private readonly ServerChangeCollection <IDataSourceFinderChange> _dataSourceFinderCallbacks = new ServerChangeCollection<IDataSourceFinderChange>();
        /// <summary>
        /// Keyed by lower-case file name; an entry is added only when an enumerator was found, so
        /// assemblies without one are loaded again on every enumeration.
        /// </summary>
        private readonly ConcurrentDictionary<string, DataServer.DataSource> _enumerators = new ConcurrentDictionary<string, DataServer.DataSource>();

        public DataServer(ManualResetEventSlim shutDownNotification, IConsoleChannel consoleChannel, IChannelBuilder channelBuilder, string portName = null)
        {
            _channelBuilder = channelBuilder ?? throw new ArgumentNullException(nameof(channelBuilder));
            // Port name is used only in log messages, so a missing one becomes an empty string.
            _portName = portName ?? string.Empty;
            _consoleChannel = consoleChannel ?? throw new ArgumentNullException(nameof(consoleChannel));
            CommonConstructor(shutDownNotification);

            _enumeratingLogConfig = new Lazy<LoggerConfig>(() =>
            {

                // All enumeration logs share the Logs/Enumeration folder under the common
                // application data folder.
                var logDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Fenreria",
                    "DataServer",
                    "Logs",
                    "Enumeration",
                    "{LogName}-Log.txt"
                );
                var factory = SerilogFactory.BuildLogger("DataServer", logDir);
                var enumerationLogger = factory.CreateLogger(GetType());
                return new LoggerConfig(factory, enumerationLogger);
            });
        }

        private void LogEnumerationDebug(string message, params object[] parameters)
        {
            // Each helper forces the lazy logger to be built; the null-conditional skips the entry
            // when the factory gives no default logger.
            _enumeratingLogConfig.Value.DefaultLogger?.Debug(message, parameters);
        }
        private void LogEnumerationInformation(string message, params object[] parameters)
        {
            _enumeratingLogConfig.Value.DefaultLogger?.Information(message, parameters);
        }
        private void LogEnumerationError(Exception error, string message, params object[] parameters)
        {
            _enumeratingLogConfig.Value.DefaultLogger?.Error(error, message, parameters);
        }


        /// <summary>
        /// Set from outside; ShutDown uses it through null-conditional calls, so it may stay unset.
        /// </summary>
        internal IAppLogger ProgramLogger { get; set; }

        private LoggerConfig GetLoggerConfig(IDSInfo dsInfo)
        {
            // Name and serial number are joined by a dash and outer dashes trimmed, so name
            // "Scope" with an empty serial gives "Scope" rather than "Scope-".
            var logName = (dsInfo.DataSourceName + "-" + dsInfo.SerialNumber).Trim('-');

            var logDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Fenreria",
                "DataServer",
                "Logs",
                logName,
                "{LogName}-Log.txt"
            );
            // A new factory and logger are built on every call, one per provider request.
            var factory = SerilogFactory.BuildLogger("DataServer", logDir);
            var dsLogger = factory.CreateLogger(GetType());
            return new LoggerConfig(factory, dsLogger);
        }

        /// <summary>
        /// Common constructor activities, used by all constructors.
        /// </summary>
        private void CommonConstructor(ManualResetEventSlim shutDownNotification)
        {
            // With custom errors off, .NET Remoting sends full exception details to remote callers
            // instead of a generic error.
            if (RemotingConfiguration.CustomErrorsMode != CustomErrorsModes.Off)
            {
                RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;
            }

            _shutDownNotification = shutDownNotification;
        }

        /// <summary>
        /// Returns true when the consumer was connected. With an existing provider it connects and
        /// returns true without further checks. On the first request it creates the factory and
        /// provider with this data source's loggers and gives the provider this server. It returns
        /// false if the consumer got no raw data source trunk. NotSupportedException is logged and
        /// rethrown, while any other exception is logged and turned into false.
        /// </summary>
        public bool RequestProvider(IConsumer consumer, IDSInfo info)
        {
            var key = consumer.UniqueKey;
            var loggerConfig = GetLoggerConfig(info);
            loggerConfig.DefaultLogger.Information($"Requesting provider on data server running on port " + _portName);

            try
            {
                loggerConfig.DefaultLogger?.Information("Requesting provider for consumer with id {ConsumerId} for {DataSource}", key, info);
                if (_provider != null)
                {
                    loggerConfig.DefaultLogger?.Debug("Connecting existing provider to consumer with id {ConsumerId} for {DataSource}", key, info);
                    _provider.Connect(consumer, info);
                }
                else
                {
                    loggerConfig.DefaultLogger?.Debug("Creating a new provider");
                    _providerFactory = new ProviderFactory(_shutDownNotification, _consoleChannel, _channelBuilder)
                    {
                        Logger = loggerConfig.DefaultLogger,
                        LoggerFactory = loggerConfig.Factory
                    };


                    // The provider is stored before the checks below, so even when this call
                    // returns false the next request takes the existing-provider branch.
                    _provider = _providerFactory.GetProviderInterface(info);
                    _provider.DataServer = this;
                    _provider.Connect(consumer, info);
                    if (consumer.RawDataSourceTrunk == null)
                    {
                        return false;
                    }

                    if (consumer.Provider == null)
                    {
                        throw new ProviderUnavailableException($"Unable to connect to: {info}");
                    }
                }

                return true;
            }

            catch (NotSupportedException ex)
            {
                loggerConfig.DefaultLogger?.Error(ex, "Failed to connect provider to consumer with id {ConsumerId} for {DataSource}", key, info);
                throw;
            }
            catch (Exception ex)
            {
                loggerConfig.DefaultLogger?.Error(ex, "Failed to connect provider to consumer with id {ConsumerId} for {DataSource}", key, info);
                return false;
            }
        }

        /// <summary>
        /// The string argument is ignored; it reports the one shared provider whatever data source
        /// is named.
        /// </summary>
        public bool ProviderExists(string dsInfoString, out IProvider provider)
        {
            provider = _provider;
            return _provider != null;
        }

        /// <summary>
        /// Enumerates one assembly by full path through the same cache as a full enumeration; its
        /// timing joins the bag of the last full enumeration, or is dropped if none has run.
        /// </summary>
        public IList<IDSInfo> EnumerateParentDll(FileInfo fi)
        {
            return EnumerateSourceAssembly(fi.FullName);
        }

        /// <summary>
        /// Pairs a logger factory with its default logger so the provider factory receives both.
        /// </summary>
        class LoggerConfig
        {
            public LoggerConfig(IAppLoggerFactory factory, IAppLogger defaultLogger)
            {
                Factory = factory;
                DefaultLogger = defaultLogger;
            }

            public IAppLoggerFactory Factory { get; }
            public IAppLogger DefaultLogger { get; }
        }

        // One-way as IDataServer declares it: under Mono the client's proxy has this class's type and
        // calls this method, so the attribute must stand here too, or the caller waits for the
        // answer of a server that has ended.
        [System.Runtime.Remoting.Messaging.OneWay]
        public void ShutDown()
        {
            ProgramLogger?.Information("Shutting down data server on port " + _portName);
            // If Dispose throws, the shutdown event is still set so the host can stop waiting; a
            // failure to set it is only logged.
            try
            {
                Dispose();
            }
            catch
            {
                try
                {
                    _shutDownNotification.Set();
                }
                catch (Exception ex)
                {
                    ProgramLogger?.Error(ex, "Failed to signal shutdown");
                }
            }
        }

        /// <summary>
        /// Enumerates every candidate assembly in parallel, flattens the per-file lists, drops
        /// nulls and duplicates by the items' own equality, and sorts by file name, data source
        /// name and serial number. The stored list is always replaced and returned, but callbacks
        /// are notified only when its contents changed.
        /// </summary>
        public IList<IDSInfo> EnumerateDataSources()
        {
            LogEnumerationInformation($"Performing enumeration on data server running on port " + _portName);
            var dataSourcesByEnumerator = new ConcurrentDictionary<string, IList<IDSInfo>>();
            _enumerationTimings = new ConcurrentBag<EnumerationTiming>();
            var stopwatch = new HiPerfTimer();
            stopwatch.Start();
            var sourceAssemblies = GetSourceAssemblies();
            
            Parallel.ForEach(sourceAssemblies, sourceAssembly =>
            {
                // Same lower-case file-name key as the enumerator cache, so results and cache
                // entries line up per assembly.
                var key = Path.GetFileName(sourceAssembly)?.ToLowerInvariant();
                if (key == null)
                {
                    return;
                }

                try
                {
                    dataSourcesByEnumerator.TryAdd(key, EnumerateSourceAssembly(sourceAssembly));
                }
                catch (Exception ex)
                {
                    LogEnumerationError(ex, "Failed to enumerate datasources from {DataSourceAssembly}.", key);
                }
            });
            var enumeratorTime = stopwatch.Lap;
            stopwatch.Stop();
            var toSend = dataSourcesByEnumerator.SelectMany(ds => ds.Value).Where(ds => ds != null).Distinct()
                .OrderBy(ds=>ds.FileName)
                .ThenBy(ds => ds.DataSourceName).ThenBy(ds => ds.SerialNumber).ToList();
            
            foreach (var timing in _enumerationTimings)
            {
                LogEnumerationDebug("Time to get source enumerator in {DataSourceAssembly}: {Time} seconds", timing.Source, timing.TimeToGetEnumerator.ToString("N3"));
                LogEnumerationDebug("Time to enumerate sources in {DataSourceAssembly}: {Time} seconds", timing.Source, timing.TimeToEnumerate.ToString("N3"));
            }

            LogEnumerationDebug($"Time to enumerate All sources seconds {enumeratorTime:N3} seconds");

            // On the first run the old count is null, so the comparison is true and callbacks
            // always fire once.
            var changesMade = toSend.Count != _enumerationList?.Count;
            if (!changesMade)
            {
                // Both lists are free of duplicates, so with equal counts a difference exists
                // exactly when some old item is missing from the new list; for example old [A, B]
                // and new [A, C] have equal counts, but B is missing, so callbacks fire.
                foreach (var ds in _enumerationList)
                {
                    changesMade |= !toSend.Contains(ds);
                }
            }

            _enumerationList = toSend;
            if (changesMade)
            {
                LogEnumerationInformation($"Enumeration found {_enumerationList.Count} total compatible devices");
                _enumerationList.ForEach(d => LogEnumerationInformation($"Found " + d?.DisplayName(false)));
                _dataSourceFinderCallbacks.CallAll(cb => { cb.NotifyDataSourcesEnumerated(this); });
            }

            return _enumerationList;
        }

        /// <summary>
        /// Per-assembly times, in seconds as the log text states, read back after the parallel loop
        /// for debug logging.
        /// </summary>
        private struct EnumerationTiming
        {
            public EnumerationTiming(string source, double timeToGetEnumerator, double timeToEnumerate)
            {
                TimeToGetEnumerator = timeToGetEnumerator;
                Source = source;
                TimeToEnumerate = timeToEnumerate;
            }

            public double TimeToGetEnumerator { get; }
            public string Source { get; }
            public double TimeToEnumerate { get; }
        }

        /// <summary>
        /// Returns an empty list instead of throwing: every failure is logged and gives no sources.
        /// On a cache miss it loads and times the enumerator and caches it only if one was found.
        /// If another thread cached the same key first, this call disposes its own trunk and
        /// contributes nothing for that assembly this time.
        /// </summary>
        private IList<IDSInfo> EnumerateSourceAssembly(string sourceAssembly)
        {
            var files = new List<IDSInfo>();
            try
            {
                var stopwatch = new HiPerfTimer();
                // Stays 0 when the enumerator comes from the cache, so later runs log 0.000
                // seconds for getting it.
                var getEnumTime = 0d;
                var key = Path.GetFileName(sourceAssembly)?.ToLowerInvariant();
                if (key == null)
                {
                    return new List<IDSInfo>();
                }

                if (!_enumerators.TryGetValue(key, out var dataSource))
                {
                    stopwatch.Start();
                    GetSourceEnumerator(sourceAssembly, out var rdsEnumerator, out var coreLogic);
                    getEnumTime = stopwatch.Lap;
                    stopwatch.Stop();
                    if (rdsEnumerator == null)
                    {
                        return new List<IDSInfo>();
                    }

                    dataSource = new DataSource(sourceAssembly, rdsEnumerator, coreLogic);
                    if (!_enumerators.TryAdd(key, dataSource))
                    {
                        coreLogic?.TryDispose();
                        return new List<IDSInfo>();
                    }
                }

                stopwatch.Start();
                var sources = dataSource.Enumerator?.EnumerateDataSources();
                var enumTime = stopwatch.Lap;
                stopwatch.Stop();

                // The null-conditional covers calls made before any full enumeration has created
                // the bag, such as through EnumerateParentDll.
                _enumerationTimings?.Add(new EnumerationTiming(key, getEnumTime, enumTime));


                if (sources != null && sources.Count > 0)
                {
                    files.AddRange(sources);
                }
            }
            catch (Exception ex)
            {
                LogEnumerationError(ex, "Failed to enumerate data sources from {DataSourceAssembly}.", sourceAssembly);
            }

            return files;
        }

        /// <summary>
        /// Returns top-level files named Fenreria.Source.*.dll in the running directory, leaving
        /// out any whose full path contains ".API.", ".UI." or ".Tests."; for example
        /// Fenreria.Source.Scope.API.dll is left out and Fenreria.Source.Scope.dll kept. The result
        /// is a lazy query, so it is evaluated by the parallel loop that consumes it.
        /// </summary>
        private IEnumerable<string> GetSourceAssemblies()
        {
            string runningDirectory;
            try
            {
                runningDirectory = Assembly.GetExecutingAssembly().GetRunningDirectory();
            }
            catch
            {
                // Falls back to the relative current directory if the running directory cannot be
                // found.
                runningDirectory = "./";
            }

            if (Directory.Exists(runningDirectory))
            {
                return Directory.GetFiles(runningDirectory, "Fenreria.Source.*.dll", SearchOption.TopDirectoryOnly).Where(p =>
                {
                    // The check is on the full path, so a folder name containing one of these
                    // parts excludes every file in it.
                    var containsubStrings = p.Contains(".API.") || p.Contains(".UI.") || p.Contains(".Tests.");
                    return !containsubStrings;
                });
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Both outputs start as null and stay null on any failure. The assembly must carry
        /// NamedObjectAttribute naming a type to create as ICoreLogicTrunk. The enumeration logger
        /// factory is handed to that trunk before asking it for the enumerator. With parent true
        /// and no enumerator found, the trunk may give another assembly path, which is searched
        /// once more with parent false, so the redirect goes only one level deep.
        /// </summary>
        private void GetSourceEnumerator(string dsAssemblyFile, out IRawDataSourceEnumerator rawDataSourceEnumerator, out ICoreLogicTrunk coreLogicTrunk, bool parent = false)
        {
            rawDataSourceEnumerator = null;
            coreLogicTrunk = null;

            Assembly enumeratorAssembly;
            try
            {
                enumeratorAssembly = Assembly.LoadFrom(dsAssemblyFile);
            }
            catch (Exception ex)
            {
                LogEnumerationError(ex, "Failed to load assembly {DataSourceAssembly} for enumeration", dsAssemblyFile);
                return;
            }

            try
            {
                if (enumeratorAssembly.GetCustomAttribute<NamedObjectAttribute>() is { } attr)
                {
                    coreLogicTrunk = enumeratorAssembly.CreateInstance(attr.ObjectName) as ICoreLogicTrunk;
                    // Added before the enumerator is requested, so an enumerator created by the
                    // trunk can log to the enumeration logs.
                    coreLogicTrunk?.AddInterfaceX(nameof(IAppLoggerFactory), _enumeratingLogConfig.Value.Factory);
                    rawDataSourceEnumerator = coreLogicTrunk?.GetInterfaceX(RawDataSourceInterfaces.ENUMERATOR.ToString()) as IRawDataSourceEnumerator;
                    if (rawDataSourceEnumerator != null || parent == false)
                    {
                        return;
                    }

                    var path = coreLogicTrunk?.GetInterfaceX(RawDataSourceInterfaces.ENUMERATOR_ASSEMBLY.ToString()) as string;
                    if (path != null)
                    {
                        // This call overwrites both outputs with the result from the redirected
                        // assembly.
                        GetSourceEnumerator(path, out rawDataSourceEnumerator, out coreLogicTrunk, parent: false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogEnumerationError(ex, "Failed to load enumerator from assembly {DataSourceAssembly}.", dsAssemblyFile);
            }

        }

        /// <summary>
        /// Cache entry that keeps the trunk alongside its enumerator so Dispose can release it
        /// later.
        /// </summary>
        class DataSource
        {
            public DataSource(string path, IRawDataSourceEnumerator enumerator, ICoreLogicTrunk coreLogicTrunk)
            {
                Path = path;
                Enumerator = enumerator;
                CoreLogicTrunk = coreLogicTrunk;
            }

            public string Path { get; }
            public IRawDataSourceEnumerator Enumerator { get; }
            public ICoreLogicTrunk CoreLogicTrunk { get; }

        }
        /// <summary>
        /// Add a Callback to this object
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool AddCallback(IServerChange callback)
        {
            // Only IDataSourceFinderChange callbacks are notified after enumerations; the cast
            // gives null for any other kind.
            return _dataSourceFinderCallbacks.AddCallback(callback as IDataSourceFinderChange);
        }

        /// <summary>
        /// Remove a Callback from this object
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public bool RemoveCallback(IServerChange callback)
        {
            return _dataSourceFinderCallbacks.RemoveCallback(callback as IDataSourceFinderChange);
        }

        /// <summary>
        /// Notifies just this callback at once with the current state, whether or not the list
        /// changed; callbacks of other kinds are ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IDataSourceFinderChange cb)
            {
                cb.NotifyDataSourcesEnumerated(this);
            }
        }

        /// <summary>
        /// Releases every cached trunk and clears the cache, so a later enumeration loads
        /// assemblies again. Without a provider it sets the shutdown event directly. With one, it
        /// does not set the event itself; it shuts the provider down and clears it.
        /// </summary>
        public void Dispose()
        {
            foreach (var source in _enumerators.Values)
            {
                if (source.CoreLogicTrunk is not { } ctrunk)
                {
                    continue;
                }

                ctrunk.TryDispose();
            }
            _enumerators.Clear();
            if (_provider is null)
            {
                _shutDownNotification.Set();
                return;
            }

            _provider?.ShutDown(); _provider = null;
        }
    }
}
