using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using EvsaLix.Configuration;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.UI
{
    /// <summary>
    /// One group of the results window (a row whose child rows are its results), as the
    /// translator's result list groups them; its hidden results are left out. It shows its name in
    /// the results' name column and keeps whether the user expanded it.
    /// </summary>
    public class ResultGroupUI : INotifyPropertyChanged, IPersistent
    {
        private enum ResultGroupUIStateNames
        {
            EXPANDED
        }

        private bool _expanded;
        private bool _isEnabled = true;

        public ResultGroupUI(string groupName, ISupportGetInterfaceX resultEngine, IResultTranslator translator, IEnumerateResultNames resultNames)
        {
            GroupName = groupName;
            Results = new ObservableCollection<ResultUI>(resultNames.EnumerateResultsInGroup(groupName)
                .Where(definition => !definition.IsHidden)
                .Select(definition => new ResultUI(definition, this, translator, resultNames)));
        }

        // The columns that the results' rows fill; a group's row shows its name alone.
        public string DisplayName => GroupName;
        public string Value => string.Empty;
        public string Units => string.Empty;
        public string Mean => string.Empty;
        public string StdDev => string.Empty;
        public string Max => string.Empty;
        public string Min => string.Empty;
        public string SampleSize => string.Empty;

        public ObservableCollection<ResultUI> Results { get; }

        [Browsable(false)]
        public string GroupName { get; }

        [Browsable(false)]
        public bool Expanded
        {
            get => _expanded;
            set
            {
                _expanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Expanded)));
            }
        }

        [Browsable(false)]
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }

        /// <summary>
        /// Raised with the group when one of its results is shown or hidden.
        /// </summary>
        public event EventHandler ChildVisibilityChanged;

        /// <summary>
        /// Raised with a statistic's name when one of the group's results adds or removes it.
        /// </summary>
        public event Action<string> statisticAdded;

        public event Action<string> statisticRemoved;

        public event PropertyChangedEventHandler PropertyChanged;

        internal void OnChildVisibilityChanged() => ChildVisibilityChanged?.Invoke(this, EventArgs.Empty);

        internal void OnStatisticAdded(string statisticName) => statisticAdded?.Invoke(statisticName);

        internal void OnStatisticRemoved(string statisticName) => statisticRemoved?.Invoke(statisticName);

        public IPersistentStateDictionary GetState() => new PersistentStateDictionary
        {
            { ResultGroupUIStateNames.EXPANDED.ToString(), _expanded }
        };

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes.TryGetValue(ResultGroupUIStateNames.EXPANDED.ToString(), out bool expanded))
            {
                Expanded = expanded;
            }
        }
    }
}
