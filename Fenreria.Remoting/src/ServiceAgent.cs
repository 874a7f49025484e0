/*
 * Hands out remote data server objects, either by reusing a process already registered for the
 * same data source or by launching a new one and tracking it in a DataServerProcessCollection. A
 * request flows from GetDataServer or RequestDataServer through FindMatchingDataServer, which may
 * reuse, reject or drop an existing entry, and then on to the launcher when nothing is reused.
 * Lifetime notifiers are attached to the tracked handler only after the data server has been
 * chosen. Disposing the agent disposes every tracked process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
    public class ServiceAgent : IServiceAgent, IServiceAgent2, IDisposable
    {
        private readonly DataServerLauncher _dataServerLauncher;
        private readonly DataServerProcessCollection _dataServers;
        private readonly IConsoleLogger _logger;

        public ServiceAgent(IChannelBuilder channelBuilder, IConsoleLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException("logger");
            _dataServers = new DataServerProcessCollection(logger);
            _dataServerLauncher = new DataServerLauncher(channelBuilder, logger);
        }

        public void Dispose()
        {
            _dataServers.Dispose();
        }

        /// <summary>
        /// The version argument must split on '_' into exactly two parts: "abc_2.1" gives prefix
        /// "abc" and Version 2.1, while "abc" or "a_b_1.0" returns null. Version.Parse throws when
        /// the second part is not a version. An empty or null dsInfoString turns the call into an
        /// enumeration request.
        /// </summary>
        object IServiceAgent.GetDataServer(string dsInfoString, string version)
        {
            string[] nameAndVersion = version.Split('_');
            if (nameAndVersion.Length != 2)
            {
                return null;
            }
            string appPrefix = nameAndVersion[0];
            Version appVersion = Version.Parse(nameAndVersion[1]);
            if (!String.IsNullOrEmpty(dsInfoString))
            {
                return RequestDataServer(DataServerRequest.CreateForDataSource(dsInfoString, appPrefix, appVersion));
            }
            else
            {
                return RequestDataServer(DataServerRequest.CreateForEnumeration(appPrefix, appVersion));
            }
        }

        /// <summary>
        /// The dictionary is keyed by DsInfo, so ToDictionary throws ArgumentException if two
        /// active instances share the same DsInfo. Enumerating instances never appear here because
        /// ActiveDataServers filters out an empty DsInfo.
        /// </summary>
        Dictionary<string, DataServerStruct> IServiceAgent.GetDataServers
        {
            get
            {
                return ActiveDataServers
                    .ToDictionary(instance => instance.Request.DsInfo,
                        instance => new DataServerStruct
                        {
                            Dataserver = instance.DataServer,
                            ProcessID = instance.ProcessId,
                            Version = instance.Request.AppVersion.ToString()
                        });
            }
        }

        public object RequestDataServer(DataServerRequest request)
        {
		    return RequestDataServer(request, null);
	    }

	    /// <summary>
	    /// Unless the request demands its own process, an existing match is tried first. A
	    /// DataServerMismatchException from that lookup propagates to the caller and no new process
	    /// is launched.
	    /// </summary>
	    public object RequestDataServer(DataServerRequest request, IDataServerLifetimeNotifier lifetimeNotifier)
	    {
		    _logger.Information(string.IsNullOrEmpty(request.DsInfo)
			    ? string.Format("Requesting enumerating data server for {0} {1}", request.AppPrefix,
				    request.AppVersion)
			    : string.Format("Requesting camera ({0}) data server for {1} {2}", request.DsInfo, request.AppPrefix,
				    request.AppVersion));

		    if (!request.RequiresOwnDataServer)
		    {
			    var existingDataServer = FindMatchingDataServer(request, lifetimeNotifier);
			    if (existingDataServer != null)
				    return existingDataServer;
		    }

		    // The process is registered before the notifier lookup below, because FindByProcessId
		    // searches only the collection.
		    var process = _dataServerLauncher.LaunchDataServer(request);
		    _dataServers.AddProcess(process);

		    if (null != lifetimeNotifier)
		    {
			    // If no handler with this process id is found, the notifier is silently not
			    // attached.
			    var handler = _dataServers.FindByProcessId(process.Instance.ProcessId);
			    handler?.AddLifetimeNotifier(lifetimeNotifier);
		    }

		    return process.Instance.DataServer;
	    }

        /// <summary>
        /// Reading this property also prunes terminated processes, because GetAllInstances removes
        /// dead entries while filtering.
        /// </summary>
        public IReadOnlyList<DataServerInstance> ActiveDataServers
        {
            get
            {
                Predicate<DataServerProcessHandler> filter =
                    p => !string.IsNullOrEmpty(p.Instance.Request.DsInfo);
                return _dataServers.GetAllInstances(filter);
            }
        }

		/// <summary>
		/// Returns null when there is no entry for the DsInfo or when its process has died, and the
		/// caller then launches a new one. FindByDataServer picks the entry with the lowest
		/// AppVersion.
		/// </summary>
		private object FindMatchingDataServer(DataServerRequest request, IDataServerLifetimeNotifier lifetimeNotifier)
	    {
		    var processAndInstance = _dataServers.FindByDataServer(request.DsInfo);
		    if (null != processAndInstance)
		    {
			    int processId = processAndInstance.Instance.ProcessId;

			    Process process = null;
			    try
			    {
				    // GetProcessById throws ArgumentException when no process has that id. Any
				    // other exception is logged as well, and in both cases process stays null.
				    process = Process.GetProcessById(processId);
			    }
			    catch (ArgumentException)
			    {
				    _logger.Warning(string.Format("The data server process for {0} is no longer running.", processAndInstance));
			    }
			    catch (Exception ex)
			    {
				    _logger.Warning(string.Format("The data server process for {0} is not available: {1}.", processAndInstance, ex));
			    }

			    // CleanupStaleProcesses sweeps the whole collection, not just this entry, and
			    // falling through to return null makes RequestDataServer start a fresh process.
			    if (null == process || process.HasExited)
			    {
				    _logger.Debug(string.Format("Removing old data server entry for {0}", processAndInstance));
				    _dataServers.CleanupStaleProcesses();
			    }
			    else
			    {
					// incoming data enumerators usually provide version = 0.0.0.0.  This will allow any officeNNx application
					// to access them.  This will solve the cases where officeNNxEE is connected to the incoming enumerator, and a
					// subsequent request comes in for officeNNx DataServer access.
					if (!request.DsInfo.Contains("enumerator"))
				    {
					    // A non-enumerator source is shared only on an exact prefix and version
					    // match. For example, with abc 2.1 running, a request for abc 2.2 throws.
					    // The message uses the registry product name, or falls back to the prefix.
					    if (processAndInstance.Request.AppVersion != request.AppVersion ||
						    processAndInstance.Request.AppPrefix != request.AppPrefix)
					    {
						    var productName = ConsoleRegistryHelper.TryFindProductName(processAndInstance.Request.AppPrefix) ??
										      processAndInstance.Request.AppPrefix;
						    var currentVersion = processAndInstance.Request.AppVersion;
						    throw new DataServerMismatchException(productName, currentVersion,
							    $"The application {productName} (v{currentVersion}) is currently using the data source.");
					    }
				    }

				    // set the notifier as late as possible to ensure it gets delivered
				    if (null != lifetimeNotifier)
				    {
					    var handler = _dataServers.FindByProcessId(processAndInstance.Instance.ProcessId);
					    handler?.AddLifetimeNotifier(lifetimeNotifier);
				    }

				    return processAndInstance.Instance.DataServer;
			    }
		    }

		    return null;
	    }
    }
}
