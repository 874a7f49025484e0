using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// One result's row of the results window, which this commit lacks and the results window, its
    /// manager and the report (017) read: while online it follows the translated result of its
    /// partition (its value in the result's format, units and name, and the statistics the user
    /// added) as StatisticUI follows a statistic; it holds the result's display options and
    /// pass/fail limits, whether the user shows it, and the colour that its pass/fail gives each
    /// value.
    /// </summary>
    public class ResultUI : INotifyPropertyChanged, IPersistent
    {
        private readonly IResultTranslator _translator;
        /// <summary>
        /// Lets one GoOnline or GoOffline run at a time; Online is tested inside it, so a repeated
        /// call does nothing.
        /// </summary>
        private readonly SemaphoreSlim _onlineSemaphore = new SemaphoreSlim(1, 1);
        private readonly TranslatedResultChangeRouter _router = new TranslatedResultChangeRouter();
        private readonly ResultDisplayOptionsChangeRouter _displayOptionsRouter = new ResultDisplayOptionsChangeRouter();
        private readonly PassFailColorConverter _passFailColors;
        private ITranslatedResult _translatedResult;
        private double? _lastValue;
        private string _displayName;
        private string _units = string.Empty;
        private string _value = string.Empty;
        private PassFail _passed = PassFail.NOT_ENABLED;
        private bool _visible;
        private bool _enabled = true;
        private bool _online;

        public ResultUI(ResultDefinition definition, ResultGroupUI parentGroup, IResultTranslator translator, IEnumerateResultNames resultNames)
        {
            ResultName = definition.Identifier.Name;
            StatisticsSupported = definition.StatisticsSupported;
            ParentGroup = parentGroup;
            _translator = translator;
            _displayName = resultNames.GetDisplayName(ResultName);
            // Starts on the full frame; PartitionID can be changed before GoOnline.
            PartitionID = nameof(MasterFrameName.FULL_FRAME);

            var displayOptions = new ResultDisplayOptions();
            DisplayOptions = displayOptions;
            // Values with no pass/fail verdict take the font colour; the FontColorChanged handler
            // keeps the two in step.
            _passFailColors = new PassFailColorConverter(displayOptions.FontColor);
            _displayOptionsRouter.FormatChanged += sender =>
            {
                // Offline the format only stays in the options; GoOnline hands it on.
                if (_translatedResult != null) _translatedResult.Format = DisplayOptions.Format;
            };
            _displayOptionsRouter.FontColorChanged += sender =>
            {
                _passFailColors.DefaultColor = DisplayOptions.FontColor;
                OnPropertyChanged(nameof(ValueColor));
            };
            displayOptions.AddCallback(_displayOptionsRouter);

            _router.ResultChange += value =>
            {
                _lastValue = value;
                UpdateValue();
            };
            _router.FormatChange += format =>
            {
                // Writing the options raises FormatChanged, which sets the format back on the
                // translated result; if that echoes it, the options' equality check stops the
                // round trip.
                DisplayOptions.Format = format;
                UpdateValue();
            };
            _router.UnitsChange += units => Units = units;
            _router.DisplayNameChange += name => DisplayName = name;
            _router.PassedChange += passed =>
            {
                _passed = passed;
                OnPropertyChanged(nameof(ValueColor));
            };
        }

        // The columns of the results window.
        public string DisplayName
        {
            get => _displayName;
            private set => Set(ref _displayName, value);
        }

        public string Value
        {
            get => _value;
            private set => Set(ref _value, value);
        }

        public string Units
        {
            get => _units;
            private set => Set(ref _units, value);
        }

        public string Mean => StatisticValue(nameof(Mean));
        public string StdDev => StatisticValue(nameof(StdDev));
        public string Max => StatisticValue(nameof(Max));
        public string Min => StatisticValue(nameof(Min));
        public string SampleSize => StatisticValue(nameof(SampleSize));

        [Browsable(false)] public Color ValueColor => (Color)_passFailColors.Convert(_passed, null, null, null);
        [Browsable(false)] public Color MeanColor => StatisticColor(nameof(Mean));
        [Browsable(false)] public Color StdDevColor => StatisticColor(nameof(StdDev));
        [Browsable(false)] public Color MaxColor => StatisticColor(nameof(Max));
        [Browsable(false)] public Color MinColor => StatisticColor(nameof(Min));
        [Browsable(false)] public Color SampleSizeColor => StatisticColor(nameof(SampleSize));

        [Browsable(false)] public string ResultName { get; }

        [Browsable(false)] public ResultGroupUI ParentGroup { get; }

        [Browsable(false)] public bool StatisticsSupported { get; }

        [Browsable(false)] public IResultDisplayOptions DisplayOptions { get; }

        [Browsable(false)] public PassFailUI PassFailSetup { get; } = new PassFailUI();

        [Browsable(false)] public ObservableCollection<StatisticUI> Statistics { get; } = new ObservableCollection<StatisticUI>();

        /// <summary>
        /// The id of the partition whose result the row shows; statistics added later take it too.
        /// </summary>
        [Browsable(false)] public string PartitionID { get; set; }

        [Browsable(false)]
        public bool Visible
        {
            get => _visible;
            set
            {
                if (Set(ref _visible, value))
                {
                    // Only a real change is reported to the parent group.
                    ParentGroup.OnChildVisibilityChanged();
                }
            }
        }

        [Browsable(false)]
        public bool Enabled
        {
            get => _enabled;
            set => Set(ref _enabled, value);
        }

        [Browsable(false)]
        public bool Online
        {
            get => _online;
            private set => Set(ref _online, value);
        }

        /// <summary>
        /// The translator's name of the row's result in its partition, as the charts take it.
        /// </summary>
        public string getInterfaceName() => ResultTranslatorInterfaces.RESULT + "." + ResultName + "." + PartitionID;

        public async Task GoOnline()
        {
            await _onlineSemaphore.WaitAsync();
            try
            {
                if (!Online)
                {
                    // The translator calls run on a pool thread; the fields they set are read
                    // after the await.
                    await Task.Run(() =>
                    {
                        // The Displayed name, as the statistics take theirs, so that the translator
                        // counts the result as shown.
                        _translatedResult = (ITranslatedResult)_translator.GetInterfaceX(getInterfaceName() + "." + ResultNames.DISPLAYED);
                        // A null format leaves the translated result's own, which then comes back
                        // through FormatChange.
                        if (DisplayOptions.Format != null) _translatedResult.Format = DisplayOptions.Format;
                        _translatedResult.AddCallback(_router);
                        // The refresh follows AddCallback, so the router's handlers get the
                        // current units, name, format and pass/fail straight away.
                        _translatedResult.EventRefresh(_router);
                        PassFailSetup.SetTranslatedResult(_translatedResult);
                    });
                    _lastValue = _translatedResult.Value;
                    UpdateValue();
                    Online = true;
                }
            }
            finally
            {
                _onlineSemaphore.Release();
            }

            // Statistics go online after the lock is released and with the row's current
            // partition, also when the row was already online; the copy of the list keeps
            // additions and removals during the awaits from breaking the loop.
            foreach (var statistic in Statistics.ToList())
            {
                statistic.PartitionID = PartitionID;
                await statistic.GoOnline();
            }
        }

        public async Task GoOffline()
        {
            // Statistics go offline first, outside the lock, even when the row itself is already
            // offline.
            foreach (var statistic in Statistics.ToList())
            {
                await statistic.GoOffline();
            }

            await _onlineSemaphore.WaitAsync();
            try
            {
                if (!Online)
                {
                    return;
                }

                PassFailSetup.SetTranslatedResult(null);
                // The lambda takes a local copy, as the field is cleared below.
                var translatedResult = _translatedResult;
                await Task.Run(() => translatedResult.RemoveCallback(_router));
                _translatedResult = null;
                _lastValue = null;
                // An offline row shows an empty value, whereas UpdateValue shows "---" for a
                // missing value while online.
                Value = string.Empty;
                Online = false;
            }
            finally
            {
                _onlineSemaphore.Release();
            }
        }

        /// <summary>
        /// The row's statistic of that name; made (offline) when asked to and not there yet.
        /// </summary>
        public StatisticUI GetStatistic(string statisticName, bool create = false)
        {
            // A statistic made here takes the row's PartitionID and stays offline until GoOnline.
            var statistic = Statistics.FirstOrDefault(s => s.StatisticName == statisticName);
            if (statistic != null || !create)
            {
                return statistic;
            }

            statistic = new StatisticUI(_translator, ResultName, statisticName, PartitionID);
            // Statistic names double as column property names, so a change to "Mean" raises "Mean"
            // and its verdict raises "MeanColor".
            statistic.ValueChanged += value => OnPropertyChanged(statisticName);
            statistic.PassFailChanged += value => OnPropertyChanged(statisticName + "Color");
            Statistics.Add(statistic);
            ParentGroup.OnStatisticAdded(statisticName);
            return statistic;
        }

        public async Task RemoveStatistic(StatisticUI statistic)
        {
            await statistic.GoOffline();
            Statistics.Remove(statistic);
            // Raised after removal, so the column reads an empty string.
            OnPropertyChanged(statistic.StatisticName);
            ParentGroup.OnStatisticRemoved(statistic.StatisticName);
        }

        /// <summary>
        /// The names of the row's columns, tab separated, as they are copied with its values.
        /// </summary>
        public string GetClipboardHeader() =>
            string.Join("\t", new[] { DisplayName, Units }.Concat(Statistics.Select(s => s.DisplayName)));

        public string GetClipboardValues() =>
            string.Join("\t", new[] { Value, Units }.Concat(Statistics.Select(s => s.Value)));

        private string StatisticValue(string statisticName) => GetStatistic(statisticName, false)?.Value ?? string.Empty;

        private Color StatisticColor(string statisticName) =>
            (Color)_passFailColors.Convert(GetStatistic(statisticName, false)?.Passed ?? PassFail.NOT_ENABLED, null, null, null);

        private void UpdateValue()
        {
            // With no format set, "n3" applies: 1234.5678 shows as "1,234.568" in an English
            // culture.
            Value = _lastValue == null ? "---" : _lastValue.Value.ToString(DisplayOptions.Format ?? "n3");
        }

        public IPersistentStateDictionary GetState()
        {
            // Each statistic is stored under its own name; SetState reads only the keys, and no
            // state of the statistic itself is kept.
            var statistics = new PersistentStateDictionary();
            foreach (var statistic in Statistics)
            {
                statistics.Add(statistic.StatisticName, statistic.StatisticName);
            }

            return new PersistentStateDictionary
            {
                { ResultUIStateNames.VISIBLE.ToString(), _visible },
                { ResultUIStateNames.STATISTICS.ToString(), statistics },
                { ResultUIStateNames.DISPLAY_OPTIONS.ToString(), ((IPersistent)DisplayOptions).GetState() },
            };
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes.TryGetValue(ResultUIStateNames.VISIBLE.ToString(), out bool visible))
            {
                Visible = visible;
            }

            if (nodes.TryGetValue(ResultUIStateNames.DISPLAY_OPTIONS.ToString(), out IPersistentStateDictionary displayOptions))
            {
                ((IPersistent)DisplayOptions).SetState(displayOptions);
            }

            if (nodes.TryGetValue(ResultUIStateNames.STATISTICS.ToString(), out IPersistentStateDictionary statistics))
            {
                foreach (string statisticName in statistics.Keys)
                {
                    // Statistics are added offline; ones already there are kept, and none is
                    // removed for lacking a saved entry.
                    GetStatistic(statisticName, true);
                }
            }
        }

        private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
