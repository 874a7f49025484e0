using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    [PersistentStateKey("ResultsFiltering")]
    public sealed class FilteredResultsListing : DisposableBase, IFilteredResultsListing, IResultValuesHandler, IPersistent
    {
        /// <summary>
        /// The three node names are shared by GetState and SetState, so saved and restored state
        /// use the same keys; renaming one means SetState no longer finds that node in previously
        /// saved state.
        /// </summary>
        private const string APERTURES_NODE_NAME = "Apertures";
        private const string RESULTS_NODE_NAME = "Results";
        private const string STATISTICS_NODE_NAME = "Statistics";
        /// <summary>
        /// Each subject is created in the constructor and exposed only through its IObservable
        /// property, so code outside this class can subscribe but cannot push values.
        /// </summary>
        private readonly Subject<ApertureName> _apertureAdded;
        private readonly Subject<ApertureName> _apertureDisabled;
        private readonly Subject<ApertureName> _apertureEnabled;
        private readonly Subject<ApertureName> _apertureRemoved;
        /// <summary>
        /// Keyed by aperture name; each entry holds that aperture's enabled and available flags.
        /// </summary>
        private readonly Dictionary<ApertureName, ApertureEntry> _apertures;
        private readonly Subject<ResultIdentifier> _resultAdded;
        private readonly Subject<ResultIdentifier> _resultDisabled;
        private readonly Subject<ResultIdentifier> _resultEnabled;
        private readonly Subject<ResultIdentifier> _resultRemoved;
        private readonly Dictionary<ResultIdentifier, ResultEntry> _results;
        private readonly Subject<StatisticIdentifier> _statisticAdded;
        private readonly Subject<StatisticIdentifier> _statisticDisabled;
        private readonly Subject<StatisticIdentifier> _statisticEnabled;
        private readonly Subject<StatisticIdentifier> _statisticRemoved;
        private readonly Dictionary<StatisticIdentifier, StatisticEntry> _statistics;

        /// <summary>
        /// Each subject is registered with DisposeWith(this), so its lifetime is bound to this
        /// listing rather than left to subscribers.
        /// </summary>
        public FilteredResultsListing()
        {
            _apertures = new Dictionary<ApertureName, ApertureEntry>();
            ApertureAdded = _apertureAdded = new Subject<ApertureName>().DisposeWith(this);
            ApertureRemoved = _apertureRemoved = new Subject<ApertureName>().DisposeWith(this);
            ApertureEnabled = _apertureEnabled = new Subject<ApertureName>().DisposeWith(this);
            ApertureDisabled = _apertureDisabled = new Subject<ApertureName>().DisposeWith(this);

            _results = new Dictionary<ResultIdentifier, ResultEntry>();
            ResultAdded = _resultAdded = new Subject<ResultIdentifier>().DisposeWith(this);
            ResultRemoved = _resultRemoved = new Subject<ResultIdentifier>().DisposeWith(this);
            ResultEnabled = _resultEnabled = new Subject<ResultIdentifier>().DisposeWith(this);
            ResultDisabled = _resultDisabled = new Subject<ResultIdentifier>().DisposeWith(this);

            _statistics = new Dictionary<StatisticIdentifier, StatisticEntry>();
            StatisticAdded = _statisticAdded = new Subject<StatisticIdentifier>().DisposeWith(this);
            StatisticRemoved = _statisticRemoved = new Subject<StatisticIdentifier>().DisposeWith(this);
            StatisticEnabled = _statisticEnabled = new Subject<StatisticIdentifier>().DisposeWith(this);
            StatisticDisabled = _statisticDisabled = new Subject<StatisticIdentifier>().DisposeWith(this);
        }

        /// <summary>
        /// Builds a new list snapshot on every read; it includes enabled and disabled items, but
        /// only those present in the latest HandleValues call.
        /// </summary>
        public IReadOnlyList<ApertureName> AvailableApertures =>
            _apertures
                .Where(a => a.Value.IsAvailable)
                .Select(a => a.Key)
                .ToList()
            ;

        /// <summary>
        /// Fires when an aperture turns available, not when its entry is first created (for example
        /// by EnableAperture or SetState).
        /// </summary>
        public IObservable<ApertureName> ApertureAdded { get; }

        public IObservable<ApertureName> ApertureRemoved { get; }

        /// <summary>
        /// Requires both flags: an aperture the user enabled is left out while the latest values do
        /// not contain it.
        /// </summary>
        public IReadOnlyList<ApertureName> EnabledApertures =>
            _apertures
                .Where(a => a.Value.IsAvailable && a.Value.IsEnabled)
                .Select(a => a.Key)
                .ToList()
            ;

        public IObservable<ApertureName> ApertureEnabled { get; }

        public IObservable<ApertureName> ApertureDisabled { get; }

        /// <summary>
        /// Same filtering as AvailableApertures, applied to the statistics dictionary.
        /// </summary>
        public IReadOnlyList<StatisticIdentifier> AvailableStatistics =>
            _statistics
                .Where(a => a.Value.IsAvailable)
                .Select(a => a.Key)
                .ToList()
            ;

        public IObservable<StatisticIdentifier> StatisticAdded { get; }

        public IObservable<StatisticIdentifier> StatisticRemoved { get; }

        /// <summary>
        /// Same rule as EnabledApertures: a statistic must be available and enabled to appear.
        /// </summary>
        public IReadOnlyList<StatisticIdentifier> EnabledStatistics =>
            _statistics
                .Where(a => a.Value.IsAvailable && a.Value.IsEnabled)
                .Select(a => a.Key)
                .ToList()
            ;

        public IObservable<StatisticIdentifier> StatisticEnabled { get; }

        public IObservable<StatisticIdentifier> StatisticDisabled { get; }

        /// <summary>
        /// Same filtering as AvailableApertures, applied to the results dictionary.
        /// </summary>
        public IReadOnlyList<ResultIdentifier> AvailableResults =>
            _results
                .Where(a => a.Value.IsAvailable)
                .Select(a => a.Key)
                .ToList()
            ;

        public IObservable<ResultIdentifier> ResultAdded { get; }

        public IObservable<ResultIdentifier> ResultRemoved { get; }

        /// <summary>
        /// Same rule as EnabledApertures: a result must be available and enabled to appear.
        /// </summary>
        public IReadOnlyList<ResultIdentifier> EnabledResults =>
            _results
                .Where(a => a.Value.IsAvailable && a.Value.IsEnabled)
                .Select(a => a.Key)
                .ToList()
            ;

        public IObservable<ResultIdentifier> ResultEnabled { get; }

        public IObservable<ResultIdentifier> ResultDisabled { get; }

        /// <summary>
        /// Saves only each entry's IsEnabled flag, including entries that are currently
        /// unavailable, so a choice about an absent item is kept. Availability is not saved because
        /// the next HandleValues call recomputes it. For example, a disabled aperture "X" is
        /// written as Apertures → X → IsEnabled = false.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();

            var apertures = new PersistentStateDictionary();
            foreach (var aperture in _apertures.Values)
            {
                // Apertures are keyed by ApertureName.Value, while results and statistics use
                // their identifier's Name; SetState rebuilds each identifier from that same
                // string.
                apertures.Add(aperture.ApertureName.Value, new PersistentStateDictionary
                {
                    { "IsEnabled", aperture.IsEnabled },
                });
            }

            var results = new PersistentStateDictionary();
            foreach (var result in _results.Values)
            {
                results.Add(result.ResultIdentifier.Name, new PersistentStateDictionary
                {
                    { "IsEnabled", result.IsEnabled },
                });
            }

            var statistics = new PersistentStateDictionary();
            foreach (var statistic in _statistics.Values)
            {
                statistics.Add(statistic.StatisticIdentifier.Name, new PersistentStateDictionary
                {
                    { "IsEnabled", statistic.IsEnabled },
                });
            }

            state.Add(APERTURES_NODE_NAME, apertures);
            state.Add(RESULTS_NODE_NAME, results);
            state.Add(STATISTICS_NODE_NAME, statistics);
            return state;
        }

        /// <summary>
        /// Applies saved enabled flags on top of the current dictionaries without clearing them, so
        /// entries absent from the state keep their flags. Keys the dictionaries do not yet hold
        /// get a new entry from the Create* factory, which starts unavailable. Because of that, the
        /// Enabled/Disabled events raised by the Mark* methods only reach subscribers for entries
        /// that are already available.
        /// </summary>
        public void SetState(IPersistentStateDictionary state)
        {
            state.TryApplyValue<IPersistentStateDictionary>(APERTURES_NODE_NAME, apertures =>
            {
                foreach (var key in apertures.Keys)
                {
                    apertures.TryApplyValue<IPersistentStateDictionary>(key, aperture =>
                    {
                        // A node without a readable boolean IsEnabled counts as enabled, which
                        // matches the default used by CreateApertureEntry.
                        if (!aperture.TryGetValue<bool>("IsEnabled", out var isEnabled))
                        {
                            isEnabled = true;
                        }

                        // For example, a saved node with IsEnabled = false for key "A" takes the
                        // MarkApertureDisabled branch, which has the same effect as calling
                        // DisableAperture("A").
                        if (isEnabled)
                        {
                            _apertures.AddOrUpdate(
                                new(key),
                                CreateApertureEntry,
                                MarkApertureEnabled
                                );
                        }
                        else
                        {
                            _apertures.AddOrUpdate(
                                new(key),
                                CreateApertureEntry,
                                MarkApertureDisabled
                                );
                        }
                    });
                }
            });
            // Results are restored with the same rules as apertures: a missing flag means enabled,
            // and the key string becomes the identifier.
            state.TryApplyValue<IPersistentStateDictionary>(RESULTS_NODE_NAME, results =>
            {
                foreach (var key in results.Keys)
                {
                    results.TryApplyValue<IPersistentStateDictionary>(key, result =>
                    {
                        if (!result.TryGetValue<bool>("IsEnabled", out var isEnabled))
                        {
                            isEnabled = true;
                        }

                        if (isEnabled)
                        {
                            _results.AddOrUpdate(
                                new(key),
                                CreateResultEntry,
                                MarkResultEnabled
                                );
                        }
                        else
                        {
                            _results.AddOrUpdate(
                                new(key),
                                CreateResultEntry,
                                MarkResultDisabled
                                );
                        }
                    });
                }
            });
            // Statistics are restored with the same rules as apertures and results.
            state.TryApplyValue<IPersistentStateDictionary>(STATISTICS_NODE_NAME, statistics =>
            {
                foreach (var key in statistics.Keys)
                {
                    statistics.TryApplyValue<IPersistentStateDictionary>(key, statistic =>
                    {
                        if (!statistic.TryGetValue<bool>("IsEnabled", out var isEnabled))
                        {
                            isEnabled = true;
                        }

                        if (isEnabled)
                        {
                            _statistics.AddOrUpdate(
                                new(key),
                                CreateStatisticEntry,
                                MarkStatisticEnabled
                                );
                        }
                        else
                        {
                            _statistics.AddOrUpdate(
                                new(key),
                                CreateStatisticEntry,
                                MarkStatisticDisabled
                                );
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Handles each kind in two passes: items in the incoming collection are marked available,
        /// then every known key not in that collection is marked unavailable. Apertures are
        /// processed first, then results, then statistics, so their events come out in that order.
        /// For example, with apertures {A, B} known and {B, C} incoming, B raises nothing, C is
        /// looked up or created, and A raises Removed if it was available.
        /// </summary>
        public ValueTask HandleValues(IResultValueCollection resultValues)
        {
            foreach (var aperture in resultValues.Apertures)
            {
                _apertures.AddOrUpdate(
                    aperture,
                    CreateApertureEntry,
                    MarkApertureAvailable
                    );
            }

            // Except compares the full dictionary key set with the incoming one, so items that
            // drop out of a later collection are detected even though nothing reports their
            // removal.
            foreach (var apertureName in _apertures.Keys.Except(resultValues.Apertures))
            {
                _apertures.AddOrUpdate(
                    apertureName,
                    CreateApertureEntry,
                    MarkApertureUnavailable
                    );
            }

            foreach (var result in resultValues.Results)
            {
                _results.AddOrUpdate(
                    result,
                    CreateResultEntry,
                    MarkResultAvailable
                    );
            }

            foreach (var result in _results.Keys.Except(resultValues.Results))
            {
                _results.AddOrUpdate(
                    result,
                    CreateResultEntry,
                    MarkResultUnavailable
                    );
            }

            foreach (var statistic in resultValues.Statistics)
            {
                _statistics.AddOrUpdate(
                    statistic,
                    CreateStatisticEntry,
                    MarkStatisticAvailable
                    );
            }

            foreach (var statistic in _statistics.Keys.Except(resultValues.Statistics))
            {
                _statistics.AddOrUpdate(
                    statistic,
                    CreateStatisticEntry,
                    MarkStatisticUnavailable
                    );
            }

            // Returns an already-completed ValueTask; all of the work, including event delivery,
            // happens synchronously before return.
            return default;
        }

        /// <summary>
        /// New entries start enabled, so items are shown by default, and unavailable, so their
        /// first appearance in HandleValues is a real transition.
        /// </summary>
        private static ApertureEntry CreateApertureEntry(ApertureName apertureName) => new(apertureName)
        {
            IsEnabled = true,
            IsAvailable = false,
        };

        /// <summary>
        /// Does nothing if the entry is already available, so repeated HandleValues calls raise no
        /// duplicate events. On a transition it raises Added, then either Enabled or Disabled, so
        /// subscribers learn the item's current choice right after it appears.
        /// </summary>
        private void MarkApertureAvailable(ApertureEntry entry)
        {
            if (entry.IsAvailable)
            {
                return;
            }

            entry.IsAvailable = true;
            _apertureAdded.OnNext(entry.ApertureName);

            if (entry.IsEnabled)
            {
                _apertureEnabled.OnNext(entry.ApertureName);
            }
            else
            {
                _apertureDisabled.OnNext(entry.ApertureName);
            }
        }

        /// <summary>
        /// Raises only Removed and leaves IsEnabled unchanged, so the user's choice is still in
        /// effect if the aperture returns.
        /// </summary>
        private void MarkApertureUnavailable(ApertureEntry entry)
        {
            if (!entry.IsAvailable)
            {
                return;
            }

            entry.IsAvailable = false;
            _apertureRemoved.OnNext(entry.ApertureName);
        }

        /// <summary>
        /// Works for names not seen yet: the entry is created ahead of time, so the choice applies
        /// once the aperture appears.
        /// </summary>
        public void EnableAperture(ApertureName apertureName)
        {
            _apertures.AddOrUpdate(
                apertureName,
                CreateApertureEntry,
                MarkApertureEnabled
                );
        }

        public void DisableAperture(ApertureName apertureName)
        {
            _apertures.AddOrUpdate(
                apertureName,
                CreateApertureEntry,
                MarkApertureDisabled
                );
        }

        /// <summary>
        /// Returns early if already disabled, so no event repeats. Subscribers hear about the
        /// change only while the item is available, which matches EnabledApertures listing
        /// available items only.
        /// </summary>
        private void MarkApertureDisabled(ApertureEntry entry)
        {
            if (!entry.IsEnabled)
            {
                return;
            }

            entry.IsEnabled = false;
            if (entry.IsAvailable)
            {
                _apertureDisabled.OnNext(entry.ApertureName);
            }
        }

        /// <summary>
        /// Mirrors MarkApertureDisabled: the flag changes even when the aperture is unavailable,
        /// but the event is raised only for an available one.
        /// </summary>
        private void MarkApertureEnabled(ApertureEntry entry)
        {
            if (entry.IsEnabled)
            {
                return;
            }

            entry.IsEnabled = true;
            if (entry.IsAvailable)
            {
                _apertureEnabled.OnNext(entry.ApertureName);
            }
        }

        /// <summary>
        /// Same defaults as CreateApertureEntry: enabled, and not yet available.
        /// </summary>
        private static ResultEntry CreateResultEntry(ResultIdentifier resultIdentifier) => new(resultIdentifier)
        {
            IsEnabled = true,
            IsAvailable = false,
        };

        /// <summary>
        /// Same transition rules as MarkApertureAvailable, applied to results: Added, then Enabled
        /// or Disabled.
        /// </summary>
        private void MarkResultAvailable(ResultEntry entry)
        {
            if (entry.IsAvailable)
            {
                return;
            }

            entry.IsAvailable = true;
            _resultAdded.OnNext(entry.ResultIdentifier);

            if (entry.IsEnabled)
            {
                _resultEnabled.OnNext(entry.ResultIdentifier);
            }
            else
            {
                _resultDisabled.OnNext(entry.ResultIdentifier);
            }
        }

        /// <summary>
        /// Raises Removed only on a real change from available to unavailable; the enabled choice
        /// is kept.
        /// </summary>
        private void MarkResultUnavailable(ResultEntry entry)
        {
            if (!entry.IsAvailable)
            {
                return;
            }

            entry.IsAvailable = false;
            _resultRemoved.OnNext(entry.ResultIdentifier);
        }

        /// <summary>
        /// Like EnableAperture, this may create the entry before the result is ever reported.
        /// </summary>
        public void EnableResult(ResultIdentifier resultIdentifier)
        {
            _results.AddOrUpdate(
                resultIdentifier,
                CreateResultEntry,
                MarkResultEnabled
                );
        }

        /// <summary>
        /// Like DisableAperture, this works for a result that has not been reported yet, and the
        /// choice is kept.
        /// </summary>
        public void DisableResult(ResultIdentifier resultIdentifier)
        {
            _results.AddOrUpdate(
                resultIdentifier,
                CreateResultEntry,
                MarkResultDisabled
                );
        }

        /// <summary>
        /// The flag is cleared at once, but the Disabled event is raised only while the result is
        /// available.
        /// </summary>
        private void MarkResultDisabled(ResultEntry entry)
        {
            if (!entry.IsEnabled)
            {
                return;
            }

            entry.IsEnabled = false;
            if (entry.IsAvailable)
            {
                _resultDisabled.OnNext(entry.ResultIdentifier);
            }
        }

        /// <summary>
        /// The flag is set at once, but the Enabled event is raised only while the result is
        /// available.
        /// </summary>
        private void MarkResultEnabled(ResultEntry entry)
        {
            if (entry.IsEnabled)
            {
                return;
            }

            entry.IsEnabled = true;
            if (entry.IsAvailable)
            {
                _resultEnabled.OnNext(entry.ResultIdentifier);
            }
        }

        /// <summary>
        /// Same defaults as the other factories: enabled, and not yet available.
        /// </summary>
        private static StatisticEntry CreateStatisticEntry(StatisticIdentifier resultIdentifier) => new(resultIdentifier)
        {
            IsEnabled = true,
            IsAvailable = false,
        };

        /// <summary>
        /// Same transition rules as MarkApertureAvailable, applied to statistics: Added, then
        /// Enabled or Disabled.
        /// </summary>
        private void MarkStatisticAvailable(StatisticEntry entry)
        {
            if (entry.IsAvailable)
            {
                return;
            }

            entry.IsAvailable = true;
            _statisticAdded.OnNext(entry.StatisticIdentifier);

            if (entry.IsEnabled)
            {
                _statisticEnabled.OnNext(entry.StatisticIdentifier);
            }
            else
            {
                _statisticDisabled.OnNext(entry.StatisticIdentifier);
            }
        }

        /// <summary>
        /// Raises Removed only on a real change from available to unavailable; IsEnabled is not
        /// touched.
        /// </summary>
        private void MarkStatisticUnavailable(StatisticEntry entry)
        {
            if (!entry.IsAvailable)
            {
                return;
            }

            entry.IsAvailable = false;
            _statisticRemoved.OnNext(entry.StatisticIdentifier);
        }

        /// <summary>
        /// May create the statistic's entry in advance, so the choice is in place when it appears.
        /// </summary>
        public void EnableStatistic(StatisticIdentifier resultIdentifier)
        {
            _statistics.AddOrUpdate(
                resultIdentifier,
                CreateStatisticEntry,
                MarkStatisticEnabled
                );
        }

        /// <summary>
        /// May create the statistic's entry in advance, in the disabled state.
        /// </summary>
        public void DisableStatistic(StatisticIdentifier resultIdentifier)
        {
            _statistics.AddOrUpdate(
                resultIdentifier,
                CreateStatisticEntry,
                MarkStatisticDisabled
                );
        }

        /// <summary>
        /// Returns early if already disabled; otherwise the event is raised only for an available
        /// statistic.
        /// </summary>
        private void MarkStatisticDisabled(StatisticEntry entry)
        {
            if (!entry.IsEnabled)
            {
                return;
            }

            entry.IsEnabled = false;
            if (entry.IsAvailable)
            {
                _statisticDisabled.OnNext(entry.StatisticIdentifier);
            }
        }

        /// <summary>
        /// Returns early if already enabled; otherwise the event is raised only for an available
        /// statistic.
        /// </summary>
        private void MarkStatisticEnabled(StatisticEntry entry)
        {
            if (entry.IsEnabled)
            {
                return;
            }

            entry.IsEnabled = true;
            if (entry.IsAvailable)
            {
                _statisticEnabled.OnNext(entry.StatisticIdentifier);
            }
        }

        /// <summary>
        /// A mutable holder for one aperture's state. The two flags vary independently, and the
        /// Mark* methods change them in place while the entry stays in the dictionary.
        /// </summary>
        private sealed class ApertureEntry
        {
            public ApertureEntry(ApertureName apertureName)
            {
                ApertureName = apertureName;
            }

            public ApertureName ApertureName { get; }

            public bool IsEnabled { get; set; }

            public bool IsAvailable { get; set; }
        }

        /// <summary>
        /// The result counterpart of ApertureEntry, with the same two independent flags.
        /// </summary>
        private sealed class ResultEntry
        {
            public ResultEntry(ResultIdentifier resultIdentifier)
            {
                ResultIdentifier = resultIdentifier;
            }

            public ResultIdentifier ResultIdentifier { get; }

            public bool IsEnabled { get; set; }

            public bool IsAvailable { get; set; }
        }

        /// <summary>
        /// The statistic counterpart of ApertureEntry, with the same two independent flags.
        /// </summary>
        private sealed class StatisticEntry
        {
            public StatisticEntry(StatisticIdentifier statisticIdentifier)
            {
                StatisticIdentifier = statisticIdentifier;
            }

            public StatisticIdentifier StatisticIdentifier { get; }

            public bool IsEnabled { get; set; }

            public bool IsAvailable { get; set; }
        }
    }
}
