using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using EvsaLix.Application;
using Fenreria.Capture.UI;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Exporting;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using Microsoft.Win32;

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
    /// locations and the capture's status items), and a menu of the setup and data files, the export
    /// and the options. Disabled until the start has finished.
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
            _beamGage.SourceSelectConnect.AddCallback(_sourceChange);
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
            e.Cancel = _automated || !AskToSaveSetup();
            base.OnClosing(e);
        }

        /// <summary>
        /// Where the setup manager holds the program's state different from its setup's, asks whether to save
        /// it: to that setup (Yes) or under a name that the user gives (No); Cancel keeps the window open. With
        /// no setup, asks whether to save one. A file dialog that the user cancels saves nothing.
        /// </summary>
        private bool AskToSaveSetup()
        {
            var setup = FileCommands.SetupToSave(SetupManager);
            if (setup == null)
            {
                return true;
            }

            if (setup == string.Empty)
            {
                if (ErrorDisplay.DisplayBoxResult(DisplayBoxResultMessage.MainClosingNoSetupSaveCurrent, string.Empty, Title,
                                                  MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    SaveSetupAs();
                }

                return true;
            }

            switch (ErrorDisplay.DisplayBoxResult(DisplayBoxResultMessage.MainClosingChangeDetected, setup, Title,
                                                  MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                case MessageBoxResult.Yes:
                    SetupManager.Save(setup);
                    return true;
                case MessageBoxResult.No:
                    SaveSetupAs();
                    return true;
                default:
                    return false;
            }
        }

        private ISetupManager SetupManager => (ISetupManager)_beamGage.GetInterfaceX(PersisterInterfaces.SETUP_MANAGER.ToString());

        private IDataManager DataManager => (IDataManager)_beamGage.GetInterfaceX(PersisterInterfaces.DATA_MANAGER.ToString());

        private IFrameBuffer FrameBuffer =>
            (IFrameBuffer)((ICoreLogicTrunk)_beamGage.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()))
                .GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString());

        /// <summary>The parameter of the menu's Open and Save items that are the data file's; without it they are the setup's.</summary>
        private static bool ForDataFile(ExecutedRoutedEventArgs e) => Equals(e.Parameter, "DataFile");

        /// <summary>A file dialog's filter of the description's file type (its extensions) and of all files.</summary>
        private static string Filter(ApplicationFileInfo files) =>
            string.Join("|", files.Extensions.Select(extension => $"{files.DisplayName} (*.{extension})|*.{extension}"))
            + "|" + Properties.Resources.allFiles + " (*.*)|*.*";

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ForDataFile(e))
            {
                var frames = new LoadDataFileFrameSelection(_beamGage, true, _beamGage.ApplicationInfo) { Owner = this };
                if (frames.ShowDialog() == true)
                {
                    FileCommands.LoadData(DataManager, frames.FileToLoad, frames._loadAllFrames.IsChecked == true,
                                          (ulong)frames._startRecord.Value, (ulong)frames._numRecords.Value, (int)frames._startFrame.Value);
                }

                return;
            }

            var setups = _beamGage.ApplicationInfo.SetupFileInfo;
            var open = new OpenFileDialog
            {
                Filter = Filter(setups), DefaultExt = "." + setups.PrimaryExtension, InitialDirectory = SetupManager.CurrentWorkingDir
            };
            if (open.ShowDialog(this) == true)
            {
                SetupManager.Load(open.FileName, false);
            }
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ForDataFile(e))
            {
                var dataFile = DataManager.CurrentWorkingFile;
                if (dataFile == string.Empty)
                {
                    SaveDataFileAs_Executed(sender, e);
                }
                else
                {
                    FileCommands.SaveData(DataManager, dataFile, true, DataManager.CurrentFrame, 0, DataManager.DataType == FrameDataType.Tiff,
                                          AskAppendOrOverwrite);
                }

                return;
            }

            var setup = SetupManager.CurrentWorkingFile;
            if (setup == string.Empty)
            {
                SaveSetupAs();
            }
            else
            {
                SetupManager.Save(setup);
            }
        }

        private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e) => SaveSetupAs();

        /// <summary>Saves the setup under the name that the user gives.</summary>
        private void SaveSetupAs()
        {
            var setups = _beamGage.ApplicationInfo.SetupFileInfo;
            var save = new SaveFileDialog
            {
                Filter = Filter(setups), DefaultExt = "." + setups.PrimaryExtension, InitialDirectory = SetupManager.CurrentWorkingDir,
                FileName = Path.GetFileName(SetupManager.CurrentWorkingFile)
            };
            if (save.ShowDialog(this) == true)
            {
                SetupManager.Save(save.FileName);
            }
        }

        /// <summary>The recent setups, under the menu's Recent Setups, each of which loads its setup.</summary>
        private void File_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != sender)
            {
                return;
            }

            _recentSetups.Items.Clear();
            foreach (var setup in SetupManager.RecentFileList)
            {
                _recentSetups.Items.Add(new MenuItem { Header = setup, Command = BGCommands.MostRecentlyUsed, CommandParameter = setup });
            }

            _recentSetups.IsEnabled = _recentSetups.HasItems;
        }

        private void MostRecentlyUsed_Executed(object sender, ExecutedRoutedEventArgs e) => SetupManager.Load((string)e.Parameter, false);

        private void SaveDataFileAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var frames = new SaveDataFileFrameSelection(_beamGage, _beamGage.ApplicationInfo) { Owner = this };
            if (frames.ShowDialog() == true)
            {
                FileCommands.SaveData(DataManager, frames.SaveFileName, frames._saveAllRecords.IsChecked == true, (int)frames._startFrame.Value,
                                      (ulong)frames._numRecords.Value, frames.SaveAsTiff, AskAppendOrOverwrite);
            }
        }

        /// <summary>Whether a data file that exists is appended to or overwritten; none where the user cancels.</summary>
        private AppendOverwrite? AskAppendOrOverwrite()
        {
            var dialog = new AppendOrOverwriteDataFileDialog(_beamGage.ApplicationInfo) { Owner = this };
            return dialog.ShowDialog() == true ? dialog.UserSelection : null;
        }

        /// <summary>
        /// The export dialog sets the exporter's file, images and formats; then each frame that it chose (from its start
        /// frame, the whole buffer where it exports all frames) is exported, numbered from 1: its 2D image in each format
        /// chosen and its ASCII file, its 3D image in each format.
        /// </summary>
        private void Export_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var exporting = (IExporting)_beamGage.GetInterfaceX(ExportingInterfaces.EXPORTING.ToString());
            var frameBuffer = FrameBuffer;
            var dialog = new ExportDialog(exporting, _beamGage.ApplicationInfo, frameBuffer.NumFrames, frameBuffer.CurrentFrameNum) { Owner = this };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var formats = new[]
            {
                (exporting.Bmp, ImageFormat.Bmp), (exporting.Gif, ImageFormat.Gif), (exporting.Jpeg, ImageFormat.Jpeg),
                (exporting.Png, ImageFormat.Png), (exporting.Tiff, ImageFormat.Tiff)
            }.Where(format => format.Item1).Select(format => format.Item2).ToList();
            for (var frame = 1; frame <= (int)dialog._numRecords.Value; frame++)
            {
                var slot = ((int)dialog._startFrame.Value + frame - 2) % frameBuffer.NumFrames + 1;
                if (exporting.Export2D)
                {
                    formats.ForEach(format => exporting.Save2DImage(frame, slot, format));
                    if (exporting.Ascii)
                    {
                        exporting.SaveAscii(frame, slot);
                    }
                }

                if (exporting.Export3D)
                {
                    formats.ForEach(format => exporting.Save3DImage(frame, slot, format));
                }
            }
        }

        private void WindowOptionsMenuClick_Executed(object sender, ExecutedRoutedEventArgs e) =>
            new OptionsScreen(_beamGage) { Owner = this }.ShowDialog();

        public void UpdateStatus(string statusText) => _statusText.Text = statusText;

        public void UpdateStatus(double percentComplete) => _progress.Value = percentComplete;

        public void UpdateStatus(string statusText, double percentComplete)
        {
            UpdateStatus(statusText);
            UpdateStatus(percentComplete);
        }
    }
}
