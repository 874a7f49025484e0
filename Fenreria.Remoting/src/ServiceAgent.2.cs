using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
    /// <summary>
    ///     This class provides access to data sources and data servers for client applications.
    /// </summary>
    public class ServiceAgent : IServiceAgent, IServiceAgent2, IDisposable
    {
        readonly DataServerLauncher _dataServerLauncher;
        readonly DataServerProcessCollection _dataServers;
        readonly IConsoleLogger _logger;

        public ServiceAgent(IChannelBuilder channelBuilder, IConsoleLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _dataServers = new DataServerProcessCollection(logger);
            _dataServerLauncher = new DataServerLauncher(channelBuilder, logger);
        }

        public void Dispose()
        {
            _dataServers.Dispose();
        }

        object IServiceAgent.GetDataServer(string dsInfoString, string version)
        {
            // The version string must be "<prefix>_<version>"; anything without exactly one
            // underscore yields null rather than an error, while an unparsable version part throws
            // from Version.Parse.
            var parts = version.Split('_');
            if (parts.Length != 2) return null;

            var appPrefix = parts[0];
            var appVersion = Version.Parse(parts[1]);

            // A null or empty data source string means the caller wants a data server that
            // enumerates sources instead of one bound to a camera.
            if (!string.IsNullOrEmpty(dsInfoString))
            {
                var request = DataServerRequest.CreateForDataSource(dsInfoString, appPrefix, appVersion);
                return RequestDataServer(request);
            }
            else
            {
                var request = DataServerRequest.CreateForEnumeration(appPrefix, appVersion);
                return RequestDataServer(request);
            }
        }

        /// <summary>
        /// Keyed by data source string, so two active instances with the same DsInfo would make
        /// ToDictionary throw.
        /// </summary>
        Dictionary<string, DataServerStruct> IServiceAgent.GetDataServers =>
            ActiveDataServers.ToDictionary(instance => instance.Request.DsInfo, instance => new DataServerStruct
            {
                Dataserver = instance.DataServer,
                ProcessID = instance.ProcessId,
                Version = instance.Request.AppVersion.ToString()
            });

        public object RequestDataServer(DataServerRequest request)
        {
            return RequestDataServer(request, null);
        }

        public object RequestDataServer(DataServerRequest request,
            IDataServerLifetimeNotifier lifetimeNotifier)
        {
            _logger.Information(string.IsNullOrEmpty(request.DsInfo)
                ? $"Requesting enumerating data server for {request.AppPrefix} {request.AppVersion}"
                : $"Requesting camera ({request.DsInfo}) data server for {request.AppPrefix} {request.AppVersion}");

            // Requests that need their own data server skip reuse and always launch a new process.
            if (!request.RequiresOwnDataServer)
            {
                var existing = FindMatchingDataServer(request, lifetimeNotifier);
                if (existing != null) return existing;
            }

            var process = _dataServerLauncher.LaunchDataServer(request);
            _dataServers.AddProcess(process);
            if (lifetimeNotifier != null)
                // In some cases the notifier is already registered as a side effect of adding
                // the process to the collection, so we only need to search and register here
                // if the collection didn't already register it. In particular, if this process
                // was the last one in the collection and we started a clean-up the notifier won't
                // be registered. 
                _dataServers.FindByProcessId(process.Instance.ProcessId)?.AddLifetimeNotifier(lifetimeNotifier);
            return process.Instance.DataServer;
        }

        /// <summary>
        /// Only instances bound to a data source count as active; enumerating servers with empty
        /// DsInfo are left out.
        /// </summary>
        public IReadOnlyList<DataServerInstance> ActiveDataServers =>
            _dataServers.GetAllInstances(p => !string.IsNullOrEmpty(p.Instance.Request.DsInfo));

        object FindMatchingDataServer(DataServerRequest request,
            IDataServerLifetimeNotifier lifetimeNotifier)
        {
            var existing = _dataServers.FindByDataServer(request.DsInfo);
            if (existing != null)
            {
                var pid = existing.Instance.ProcessId;
                Process datasourceProcess = null;
                try
                {
                    datasourceProcess = Process.GetProcessById(pid);
                }
                catch (ArgumentException)
                {
                    _logger.Warning($"The data server process for {existing} is no longer running.");
                }
                catch (Exception x)
                {
                    _logger.Warning($"The data server process for {existing} is not available: {x}.");
                }

                // A process that cannot be opened or has exited is treated as stale; clean-up runs
                // and null is returned so the caller launches a new server.
                if (datasourceProcess == null || datasourceProcess.HasExited)
                {
                    _logger.Debug($"Removing old data server entry for {existing}");
                    _dataServers.CleanupStaleProcesses();
                }
                else
                {
                    // Enumerator servers may be shared across application versions, so the prefix
                    // and version check applies only to camera data sources.
                    if (request.DsInfo.Contains("enumerator") == false)
                    {
                        // A live server held by a different application prefix or version is never
                        // reused; the caller gets DataServerMismatchException naming the holder.
                        if (existing.Request.AppVersion != request.AppVersion ||
                            existing.Request.AppPrefix != request.AppPrefix)
                        {
                            // fail with version error
                            var productName = ConsoleRegistryHelper.TryFindProductName(existing.Request.AppPrefix) ?? existing.Request.AppPrefix;
                            var version = existing.Request.AppVersion;
                            throw new DataServerMismatchException(productName, version,
                                $"The application {productName} (v{version}) is currently using the data source.");
                        }
                    }

                    if (lifetimeNotifier != null)
                        // In some cases the notifier is already registered as a side effect of initial
                        // lookup, so we only need to search and register here if that side effect didn't
                        // occur. In particular, the registration occurs during FindByDataServer, but
                        // there's a failure to register if the client application's process had been
                        // terminated and all the data server processes are stale. In that case a clean-up
                        // occurred on the thread helping this process, and our FindByProcessId will be
                        // looking at a new, empty collection, so it won't find the instance.  
                        _dataServers.FindByProcessId(existing.Instance.ProcessId)?.AddLifetimeNotifier(lifetimeNotifier);
                    return existing.Instance.DataServer;
                }
            }

            return null;
        }
    }
}
