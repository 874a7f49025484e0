/*
 * Wraps another data source finder and narrows its results to an allowed list of names supplied by
 * ModelFilter, logging timings and findings through an optional logger. Each EnumerateDataSources
 * call queries the wrapped finder, keeps the filtered list as the last result and then notifies
 * every registered callback. The base ModelFilter returns an empty list, which turns filtering
 * off; derived classes override it to restrict the list.
 */
using System.Collections.Generic;
using EvsaLix.Diagnostics;
using System.Linq;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class FilteringDataSourceFinder : IDataSourceFinder, ISupportServerChange
    {
        private readonly IDataSourceFinder _dataSourceFinder;
        private readonly IAppLogger _logger;
        private readonly HiPerfTimer _hiPerfTimer = new HiPerfTimer();

        private readonly ServerChangeCollection<Fenreria.Interfaces.DataSource.IDataSourceFinderChange> _callbacks =
            new ServerChangeCollection<Fenreria.Interfaces.DataSource.IDataSourceFinderChange>();

        /// <summary>
        /// Stays null until the first enumeration. LastEnumeratedDataSources returns a copy of it,
        /// or an empty list before any enumeration has run.
        /// </summary>
        private IList<IDSInfo> _lastEnumeratedDataSources;

        public FilteringDataSourceFinder(IDataSourceFinder dataSourceFinder, IAppLogger logger)
        {
            _dataSourceFinder = dataSourceFinder ?? throw new System.ArgumentNullException(nameof(dataSourceFinder));
            // The logger may be null; every logging call guards it with ?. .
            _logger = logger;
        }

        public IReadOnlyList<IDSInfo> LastEnumeratedDataSources => _lastEnumeratedDataSources?.ToList() ?? new List<IDSInfo>();

        public IList<string> EnumerateComputersOnNetwork(string domain)
        {
            return _dataSourceFinder.EnumerateComputersOnNetwork(domain);
        }

        public IList<IDSInfo> EnumerateDataSources()
        {
            return EnumerateDataSources(System.Environment.MachineName);
        }

        public IList<IDSInfo> EnumerateDataSources(string computer)
        {
            _hiPerfTimer.Start();
            // With an empty filter, the wrapped finder's list is passed through unchanged.
            var isNoModelFilter = ModelFilter().IsEmpty();
            if (isNoModelFilter)
            {
                _logger?.Debug("Not filtering any devices");
            }
            else
            {
                _logger?.Debug("Filtering devices based on the allowed list " +
                               $"\"{string.Join("|", ModelFilter())}\"");
            }

            _logger?.Information("Looking for devices");
            var allDeviceEnumeratedDataSources = _dataSourceFinder.EnumerateDataSources(computer);
            _logger?.Information($"{GetType().Name}::EnumerateDataSources - Time to EnumerateDataSources {_hiPerfTimer.Lap:N3} seconds");
            // Matching compares DataSourceName with each filter entry, ignoring case. ModelFilter
            // is called again for each source, so an override should return the same entries on
            // every call. For example, the filter ["gauge"] keeps "Gauge" but not "Gauge2".
            _lastEnumeratedDataSources = isNoModelFilter ? allDeviceEnumeratedDataSources 
                : allDeviceEnumeratedDataSources.Where(ds => ModelFilter().Any(model =>
                        ds.DataSourceName.ToLower().Equals(model.ToLower()))).ToList();
            if (!_lastEnumeratedDataSources.Any())
            {
                _logger?.Information("No supported devices found");
            }
            else
            {
                foreach (var dataSource in _lastEnumeratedDataSources)
                {
                    _logger?.Information($"Found {dataSource.DisplayName(false)}");
                }
            }
            _logger?.Information($"{GetType().Name}::EnumerateDataSources - Time to build filtered list {_hiPerfTimer.Lap:N3} seconds");
            _hiPerfTimer.Stop();
            // Callbacks run after the list is stored, so they can read LastEnumeratedDataSources.
            _callbacks.CallAll(cb => cb.NotifyDataSourcesEnumerated(this));
            return _lastEnumeratedDataSources;
        }

        public virtual IList<string> ModelFilter()
        {
            return new List<string>();
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IDataSourceFinderChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IDataSourceFinderChange);
        }

        /// <summary>
        /// Sends the notification to this one callback at once, without enumerating again.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as IDataSourceFinderChange)?.NotifyDataSourcesEnumerated(this);
        }
    }
}
