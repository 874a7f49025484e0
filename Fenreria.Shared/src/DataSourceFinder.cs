/*
 * Lists computers through an LDAP search and lists data sources through a console service agent.
 * EnumerateDataSources serialises callers on a lock. It runs the remote query inside a Polly
 * policy: up to two retries on InvalidDataSourceException, RemotingException or SocketException,
 * with all attempts inside one two-minute pessimistic timeout. Timeouts and channel failures are
 * rethrown as ConsoleServiceUnavailableException. The remote query starts a data server for
 * enumeration and takes its sources. It adds descriptors of running servers not already present,
 * then shuts that server down. DataSourceFinderProxy binds a channel and application info to these
 * statics, caches each result and notifies its callbacks.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting;
using EvsaLix.Application;
using Polly;
using Polly.Timeout;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Shared
{
    public static class DataSourceFinder
    {
        /// <summary>
        /// Held for the whole search, so only one enumeration runs at a time across the process.
        /// </summary>
        static readonly object FindLock = new object();

        static readonly Policy TimeoutPolicy = Policy.Timeout(_ => TimeSpan.FromMinutes(2), TimeoutStrategy.Pessimistic);

        static readonly Policy RetryPolicy = Policy.Handle<InvalidDataSourceException>()
                                                                 .Or<RemotingException>()
                                                                 .Or<SocketException>()
                                                                 .Retry(2);

        static readonly ServerChangeCollection<IDataSourceFinderChange> DataSourceFinderCallbacks =
            new ServerChangeCollection<IDataSourceFinderChange>();

        /// <summary>
        /// Timeout is the outer policy, so the two minutes cover all retry attempts together rather
        /// than each one.
        /// </summary>
        static readonly Policy SearchPolicy = Policy.Wrap(TimeoutPolicy, RetryPolicy);

        /// <summary>
        /// Binds the LDAP root for the domain, finds all computer objects, and keeps the part after
        /// '=' in each entry's name, e.g. "CN=HOST1" gives "HOST1". Any failure in the forest
        /// lookup or search falls back to adding the local machine name, after any names already
        /// collected.
        /// </summary>
        public static IList<string> EnumerateComputersOnNetwork(string domain)
        {
            var snNames = new List<string>();

            var ldapPath = "LDAP://" + domain;

            using (var rootEntry = new DirectoryEntry(ldapPath))
            {
                var machineSearcher = new DirectorySearcher(rootEntry)
                {
                    SizeLimit = int.MaxValue,
                    PageSize = int.MaxValue,
                    Filter = "(objectClass=computer)"
                };

                try
                {
                    var forest = Forest.GetCurrentForest();
                    var domains = forest.Domains;

                    using (var compnames = machineSearcher.FindAll())
                    {
                        foreach (SearchResult snName in compnames)
                        {
                            var buf = snName.GetDirectoryEntry().Name.Split('=');
                            snNames.Add(buf[1]);
                        }
                    }
                }
                catch
                {
                    snNames.Add(Environment.MachineName);
                }
            }

            // Sorted with the default string comparer before returning.
            snNames.Sort();

            return snNames;
        }

        /// <summary>
        /// Clears the static callback collection, swallowing any exception so disposal never
        /// throws.
        /// </summary>
        public static void Dispose()
        {
            try
            {
                DataSourceFinderCallbacks.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// An InvalidDataSourceException that is still failing after the retries propagates
        /// unchanged; the three catches below only translate timeout and channel errors.
        /// </summary>
        public static IList<IDSInfo> EnumerateDataSources(string computer, IServiceAgent2 serviceAgent, IApplicationInfo applicationInfo)
        {
            lock (FindLock)
            {
                try
                {
                    return SearchPolicy.Execute(() =>
                    {
                        return EnumerateRemoteDataSources(serviceAgent, applicationInfo);
                    });
                }
                catch (TimeoutRejectedException)
                {
                    throw new ConsoleServiceUnavailableException("The console service request timed out.");
                }
                catch (SocketException ex)
                {
                    throw new ConsoleServiceUnavailableException("Communication with the console service channel failed.", ex);
                }
                catch (RemotingException ex)
                {
                    throw new ConsoleServiceUnavailableException("Communication with the console service channel failed.", ex);
                }
            }
        }

        static IList<IDSInfo> EnumerateRemoteDataSources(IServiceAgent2 serviceAgent, IApplicationInfo applicationInfo)
        {
            IDataServer dataServerRef = null;

            try
            {
                var dataServerNotifier = new PGRDataServerLifetimeNotifier(serviceAgent);

                // Version.Parse throws if the application's data server version string is
                // malformed; the result is cast with as, so an unexpected type becomes null and is
                // rejected next as InvalidDataSourceException, which the retry policy retries.
                dataServerRef = serviceAgent.RequestDataServer(
                    DataServerRequest.CreateForEnumeration(applicationInfo.Prefix, Version.Parse(applicationInfo.GetDataServerVersion())),
                    dataServerNotifier) as IDataServer;

                if (dataServerRef == null)
                    throw new InvalidDataSourceException("The data server was not of the expected type.");

                var enumerator = dataServerRef as IRawDataSourceEnumerator;
                // A server that does not implement IRawDataSourceEnumerator contributes no sources
                // of its own, but running servers are still added below.
                var sources = enumerator == null ?
                                                 new List<IDSInfo>()
                                                 : enumerator.EnumerateDataSources();

                // Now add any remote data sources that are running
                var dsInfos = serviceAgent.ActiveDataServers;

                foreach (var serverInfo in dsInfos.Select(ds => ds.Request.DsInfo).Where(s => !string.IsNullOrEmpty(s)))
                {
                    if (serverInfo.CaseInsensitiveContains(KnownDataSources.BeamMaker.DataSourceName)) // Don't add information about BeamMaker instances.
                        continue;
                    if (serverInfo.CaseInsensitiveContains(KnownDataSources.FileConsole.DataSourceName)) // Don't add information about FileConsole instances.
                        continue;

                    // Expects the four-field form machine~name~serial~file that
                    // DataSourceInfo.ToString writes when no ActiveOnNetwork option is set; other
                    // shapes are skipped.
                    var parms = serverInfo.Split('~');

                    if (parms.Length != 4)
                        continue;

                    var present = false;
                    // A running server counts as already listed when any source's string form
                    // contains its name~serial pair.
                    var inserted = parms[1] + "~" + parms[2];

                    foreach (var dataSource in sources)
                    {
                        if (dataSource.ToString().Contains(inserted))
                        {
                            present = true;
                        }
                    }

                    if (present == false)
                        sources.Insert(0, new DataSourceInfo(parms[0], parms[1], parms[2], parms[3], parms[1]));
                }

                return sources;
            }
            catch (Exception e) when (e is RemotingException || e is SocketException)
            {
                // Rethrows channel failures so the retry policy can see them.
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the server requested for this enumeration is
                // always shut down once it was obtained.
                if (dataServerRef != null)
                    dataServerRef.ShutDown();
            }

            return new List<IDSInfo>();
        }
    }

    /// <summary>
    /// Adapts the static finder to IDataSourceFinder for one console channel and application. Each
    /// enumeration is cached in LastEnumeratedDataSources before this instance's callbacks are told
    /// about it.
    /// </summary>
    public class DataSourceFinderProxy : IDataSourceFinder, Fenreria.TreePattern.Interfaces.ISupportServerChange
    {
        readonly IApplicationInfo _applicationInfo;
        readonly IConsoleChannel _consoleChannel;
        readonly ServerChangeCollection<IDataSourceFinderChange> _callbacks =
            new ServerChangeCollection<IDataSourceFinderChange>();

        public DataSourceFinderProxy(IConsoleChannel consoleChannel, IApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo ?? throw new ArgumentNullException("applicationInfo");
            _consoleChannel = consoleChannel ?? throw new ArgumentNullException("consoleChannel");
        }

        public IList<string> EnumerateComputersOnNetwork(string domain)
        {
            return DataSourceFinder.EnumerateComputersOnNetwork(domain);
        }

        public IList<IDSInfo> EnumerateDataSources()
        {
            return EnumerateDataSources(Environment.MachineName);
        }

        public IList<IDSInfo> EnumerateDataSources(string computer)
        {
            // Fetches the service agent from the channel on each call rather than holding one.
            var result = DataSourceFinder.EnumerateDataSources(computer, _consoleChannel.GetServiceAgent(), _applicationInfo);

            {
                // ToList copies the result, so the cached list does not change if the caller edits
                // the returned list; a null result is cached as an empty list.
                var localResult = result?.ToList();

                LastEnumeratedDataSources = localResult ?? new List<IDSInfo>();
            }

            // Runs after the cache is updated, so callbacks reading LastEnumeratedDataSources see
            // the new list.
            _callbacks.CallAll(cb => cb.NotifyDataSourcesEnumerated(this));

            return result;
        }

        public bool AddCallback(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IDataSourceFinderChange);
        }

        public bool RemoveCallback(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IDataSourceFinderChange);
        }

        /// <summary>
        /// Notifies only the given callback, and does nothing if it is not an
        /// IDataSourceFinderChange.
        /// </summary>
        public void EventRefresh(Fenreria.TreePattern.Interfaces.IServerChange callback)
        {
            var cb = callback as IDataSourceFinderChange;

            cb?.NotifyDataSourcesEnumerated(this);
        }

        /// <summary>
        /// Returns an empty list, so no model filter is supplied.
        /// </summary>
        IList<string> IDataSourceFinder.ModelFilter()
        {
            return new List<string>();
        }

        public IReadOnlyList<IDSInfo> LastEnumeratedDataSources { get; private set; }
    }
}
