using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Capture.UI;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamGage.UI
{
    /// <summary>Whether the main window waits for the start to finish or takes the user's input.</summary>
    public enum ShellState
    {
        Loading,
        Ready
    }

    /// <summary>
    /// The main window: a ribbon with the source's tab and the tabs of the core's managers, a dock
    /// site that holds the start page and the managers' windows, the quick access buttons and a
    /// status bar (the core's status text and progress, the frame selection, the beam display's
    /// locations and the capture's status items). Disabled until the start has finished.
    /// </summary>
    public partial class Main : Window, IStatusBar
    {
        private readonly BeamGage _beamGage;
        private readonly DataSourceChangeRouter _sourceChange = new DataSourceChangeRouter();
        private bool _automated;
        private ShellState _state;

        public Main(BeamGage beamGage, bool safeMode)
        {
            _beamGage = beamGage;
            InitializeComponent();
            Title = beamGage.ApplicationInfo.DisplayName + (safeMode ? " (safe mode)" : string.Empty);
        }

        /// <summary>Set while a data file given on the command line is the program's data.</summary>
        public bool IsDataFile { get; set; }

        /// <summary>Set while the user chooses among like data sources after a setup failed to load its own.</summary>
        public bool SetupLoadErrored { get; set; }

        public ShellState State
        {
            get => _state;
            set
            {
                _state = value;
                IsEnabled = value == ShellState.Ready;
            }
        }

        /// <summary>While another program drives this one (its id in the title), the user can't close the window.</summary>
        public void IsAutomated(bool automated, string appId)
        {
            _automated = automated;
            Title = _beamGage.ApplicationInfo.DisplayName + (automated ? " [" + appId + "]" : string.Empty);
        }

        /// <summary>Places the screens that the core's managers created.</summary>
        public void IntitializeUI()
        {
            _beamGage.AddInterfaceX(UIInterfaces.STATUS_BAR.ToString(), this);
            // The ribbon and its tabs by name, which the reports tab (017) realizes for the report's setup page.
            var tabs = new Dictionary<string, RibbonTab> { [_beamGage.SourceRibbonDockUI.RibbonTabName] = _sourceTab };
            _beamGage.AddInterfaceX("APP_RIBBON_BAR", _ribbon);
            _beamGage.AddInterfaceX("APP_RIBBON_TABS", tabs);
            _beamGage.AddPrimaryDockSite(_dockSite);
            _documents.Items.Add(new BGStartPage(_beamGage.ApplicationInfo));

            foreach (var ui in _beamGage.RibbonDockUIs.Where(ui => ui != null))
            {
                var bars = new StackPanel { Orientation = Orientation.Horizontal };
                (ui.RibbonBars ?? new List<UIElement>()).ForEach(bar => bars.Children.Add(bar));
                var tab = new RibbonTab { Header = ui.RibbonTabName, Content = bars, Visibility = ui.Visibility };
                _ribbon.Items.Add(tab);
                tabs[ui.RibbonTabName] = tab;
                var group = ui.ToString().Contains(nameof(RibbonTabState.BeamDisplay)) ? _documents : _tools;
                (ui.DockWindows ?? new List<UIElement>()).ForEach(window => group.Items.Add(window));
            }

            var dataSourceTrunk = (ICoreLogicTrunk)_beamGage.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString());
            var statusItems = _beamGage.FrameSelectionControls.Concat(_beamGage.BeamDisplayElements).Concat(new UIElement[]
            {
                new CaptureRateStatus(dataSourceTrunk), new CompressionAxisStatus(dataSourceTrunk), new ReferenceStatus(dataSourceTrunk),
                new UltracalStatus(dataSourceTrunk), new BloomingCorrectionStatus(dataSourceTrunk)
            });
            foreach (var item in statusItems)
            {
                _statusBar.Items.Add(new StatusBarItem { Content = item });
            }

            ShowSource();
            _sourceChange.DSChanged += sender => Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(ShowSource));
            ((ISupportServerChange)_beamGage.SourceSelectConnect).AddCallback(_sourceChange);
            _ribbon.SelectedIndex = 0;
        }

        /// <summary>The source's tab and quick access buttons, as the data source manager has them for the source connected.</summary>
        private void ShowSource()
        {
            _sourceBars.Children.Clear();
            _quickAccess.Children.Clear();
            var source = _beamGage.SourceRibbonDockUI;
            _sourceTab.Header = source.RibbonTabName;
            foreach (var bar in source.RibbonBars.Concat(_beamGage.SourceControls))
            {
                _sourceBars.Children.Add(bar);
            }

            _beamGage.QatButtons.ForEach(button => _quickAccess.Children.Add(button));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = _automated;
            base.OnClosing(e);
        }

        public void UpdateStatus(string statusText) => _statusText.Text = statusText;

        public void UpdateStatus(double percentComplete) => _progress.Value = percentComplete;

        public void UpdateStatus(string statusText, double percentComplete)
        {
            UpdateStatus(statusText);
            UpdateStatus(percentComplete);
        }
    }
}
