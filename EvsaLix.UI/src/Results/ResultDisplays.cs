using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EvsaLix.Configuration;
using EvsaLix.Results;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Docking;
using EvsaLix.UI.ValueDisplay;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// The results as the displays reach them: a listener of a result's value in the user's units; a displayed one is
    /// among the results that the program shows.
    /// </summary>
    public interface IResultDisplayProvider
    {
        IValueListener GetTranslatedListener(ResultValueIdentifier identifier, bool displayed);
    }

    /// <summary>
    /// What a result's row shows beside its value.
    /// </summary>
    public sealed class ResultDisplayInfo
    {
        public ResultDisplayInfo(string name, string displayName, string description)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public string Description { get; }
    }

    /// <summary>
    /// What a group of results shows above its rows.
    /// </summary>
    public sealed class ResultGroupDisplayInfo
    {
        public ResultGroupDisplayInfo(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; }

        public string DisplayName { get; }
    }

    /// <summary>
    /// One result's row: shown or hidden, its value kept by its listener while the row is enabled.
    /// </summary>
    public interface IResultDisplay
    {
        ResultValueIdentifier Identifier { get; }

        bool IsVisible { get; set; }

        bool IsEnabled { get; }

        void Enable();

        void Disable();
    }

    public class ResultDisplay : ViewModelBase, IResultDisplay
    {
        private bool _isVisible;
        private bool _isEnabled;
        private string _formattedValue = string.Empty;
        private string _units = string.Empty;
        private IValueListener _listener;

        public ResultDisplay(ResultDisplayInfo info, ResultValueIdentifier identifier)
        {
            Info = info ?? throw new ArgumentNullException(nameof(info));
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        }

        public ResultDisplayInfo Info { get; }

        public ResultValueIdentifier Identifier { get; }

        public int SortOrder { get; set; }

        public bool IsVisible
        {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => UpdateProperty(ref _isEnabled, value);
        }

        public string FormattedValue
        {
            get => _formattedValue;
            private set => UpdateProperty(ref _formattedValue, value);
        }

        public string Units
        {
            get => _units;
            private set => UpdateProperty(ref _units, value);
        }

        /// <summary>
        /// The listener whose value the row shows from now on; it listens while the row is enabled.
        /// </summary>
        public void SetValueListener(IValueListener listener)
        {
            if (_listener != null)
            {
                _listener.Changed -= OnListenerChanged;
                _listener.Dispose();
            }

            _listener = listener;
            if (listener == null)
            {
                return;
            }

            listener.Changed += OnListenerChanged;
            if (IsEnabled)
            {
                listener.Enable();
            }
        }

        public void Enable()
        {
            IsEnabled = true;
            _listener?.Enable();
        }

        public void Disable()
        {
            IsEnabled = false;
            _listener?.Disable();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SetValueListener(null);
            }

            base.Dispose(disposing);
        }

        private void OnListenerChanged(object sender, EventArgs e)
        {
            FormattedValue = _listener?.GetFormattedValue() ?? string.Empty;
            Units = _listener?.Units ?? string.Empty;
        }
    }

    public class ResultGroup : ViewModelBase
    {
        public ResultGroup(ResultGroupDisplayInfo info)
        {
            Info = info ?? throw new ArgumentNullException(nameof(info));
        }

        public ResultGroupDisplayInfo Info { get; }

        public int GroupSortOrder { get; set; }

        public ObservableCollection<IResultDisplay> Results { get; } = new ObservableCollection<IResultDisplay>();

        public void AddResults(IEnumerable<IResultDisplay> results)
        {
            foreach (var result in results)
            {
                Results.Add(result);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var result in Results.OfType<IDisposable>())
                {
                    result.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The groups of result rows of a results view. Which rows the user shows is kept in the program's settings; a row
    /// that he has not chosen shows if the derived view enables it by default.
    /// </summary>
    public abstract class ResultDisplayCollection : ViewModelBase, IVisibleAware
    {
        private readonly IPersisterSelector _persisterSelector;
        private double _resultNameColumnWidth;
        private bool _isVisible;

        protected ResultDisplayCollection(IPersisterSelector persisterSelector)
        {
            _persisterSelector = persisterSelector ?? throw new ArgumentNullException(nameof(persisterSelector));
        }

        public ObservableCollection<ResultGroup> Groups { get; } = new ObservableCollection<ResultGroup>();

        public double ResultNameColumnWidth
        {
            get => _resultNameColumnWidth;
            set => UpdateProperty(ref _resultNameColumnWidth, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        protected void AddGroups(IEnumerable<ResultGroup> groups)
        {
            var settings = _persisterSelector.AppSettings;
            foreach (var group in groups.OrderBy(g => g.GroupSortOrder))
            {
                foreach (var result in group.Results)
                {
                    var path = SettingPath.Create("Results", result.Identifier.ToString());
                    result.IsVisible = settings.TryGetValue(path, nameof(IResultDisplay.IsVisible), out bool visible)
                        ? visible
                        : result.IsVisible && IsResultEnabledByDefault(result);
                    AddDisposable(settings.Subscribe(path, nameof(IResultDisplay.IsVisible), () => result.IsVisible, v => result.IsVisible = v, false));
                }

                Groups.Add(group);
                AddDisposable(group);
            }
        }

        /// <summary>
        /// Whether a row that the user has not chosen to show or hide is shown.
        /// </summary>
        protected virtual bool IsResultEnabledByDefault(IResultDisplay resultDisplay) => false;
    }
}
