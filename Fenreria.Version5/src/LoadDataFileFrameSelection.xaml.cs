/*
 * Lets the user pick a data file, from the recent-file list, a typed path or an open-file dialog,
 * plus a range of frames and records to load from it. Whenever the chosen path changes, it is
 * assigned to the IDataManager's FileName. The manager's BufferSize, NumFrames and CurrentFrame
 * are then read back to set the limits of the numeric controls. The combo box shows paths
 * shortened by the shell's PathCompactPathEx, while the full path lives in the tooltip and in
 * _fileToLoad. The caller reads FileToLoad after the dialog closes.
 */
using EvsaLix.Application;
using Fenreria.Controls;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using Fenreria.Interfaces.Setup;
using Microsoft.Win32;
using ButtonDropDown = DevComponents.WpfRibbon.ButtonDropDown;

namespace Fenreria.BeamGage.UI
{
    /// <summary>
    /// Interaction logic for LoadDataFileFrameSelection.xaml
    /// </summary>
    public partial class LoadDataFileFrameSelection
    {
        /// <summary>
        /// Full, uncompacted path of the selected file. When no file is known it holds defaultDir,
        /// which SetRanges treats as "nothing chosen".
        /// </summary>
        private string _fileToLoad = string.Empty;
        /// <summary>
        /// Entry 0 of this list is used as the default selection, as the Browse starting folder and
        /// as the fallback when the combo box text is empty.
        /// </summary>
        private List<string> _recentFiles;
        /// <summary>
        /// Default data-file directory, also used as the sentinel value of _fileToLoad that means
        /// no file has been selected.
        /// </summary>
        private string defaultDir = string.Empty;
        /// <summary>
        /// Set when GotFocus has replaced the compacted text with the full path. LostFocus only
        /// accepts the typed text as a path while this is set, and then clears it.
        /// </summary>
        private bool _gotFocusedCalled;

        /// <summary>
        /// Shell call that writes into pszOut a copy of szPath shortened with "..." so it fits
        /// within cchMax characters. Callers pass 1000-capacity builders as the output buffer.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern bool PathCompactPathEx(
           [Out] StringBuilder pszOut
           , string szPath
           , int cchMax
           , int dwFlags);

        private IDataManager _dataManager = null;
        private IApplicationInfo _appInfo = null;
        /// <summary>
        /// True until the constructor ends. The value-change and checkbox handlers return early
        /// while it is set, because the constructor's assignments to Minimum, Value and IsChecked
        /// can raise them before the ranges are ready.
        /// </summary>
        private bool _constructing = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadDataFileFrameSelection"/> class.
        /// </summary>
        /// <param name="trunk">The trunk.</param>
        /// <param name="loadAllFrames">if set to <c>true</c> [load all frames].</param>
        public LoadDataFileFrameSelection(ICoreLogicTrunk trunk, bool loadAllFrames, IApplicationInfo applicationInfo)
        {
            // Sets the resource culture before this dialog reads any of its localized resource
            // strings.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            InitializeComponent();


            // The data manager is looked up by name in the trunk. Every range calculation depends
            // on it, so construction fails at once if it is missing.
            _dataManager =
                (IDataManager)trunk.GetInterfaceX(PersisterInterfaces.DATA_MANAGER.ToString());

            if (_dataManager == null)
            {
                throw new InvalidOperationException(
                    "Need to have a DataManager in the trunk here");
            }

            _appInfo = applicationInfo;
            defaultDir = _appInfo.DataFileInfo.DefaultDirectory;
            // These are placeholder values until SetRanges reads the chosen file. The record
            // controls never go below 1.
            _records.Text = "0";
            _startRecord.Minimum = 1;
            _startRecord.Value = 1;
            _numRecords.Minimum = 1;
            _numRecords.Value = 1;

            _recentFiles = _dataManager.RecentFileList;
            _loadAllFrames.IsChecked = loadAllFrames;
            // This call picks the initial file and runs SetRanges, so it must come after
            // _recentFiles and defaultDir are assigned.
            InitializeFileNameComboBox();

            // Mirrors the manager's load-settings flag; _loadSetup_Click writes the checkbox state
            // back.
            _loadSetup.IsChecked = _dataManager.LoadSettings;

            _gotFocusedCalled = false;
            // Cleared last so that handlers fired during construction do nothing.
            _constructing = false;
        }

        /// <summary>
        /// Sets the ranges.
        /// </summary>
        private void SetRanges()
        {
            _startFrame.Value = _dataManager.CurrentFrame;
            // The record controls are only usable when "load all frames" is unchecked.
            _startRecord.IsEnabled = !_loadAllFrames.IsChecked.Value;
            _numRecords.IsEnabled = !_loadAllFrames.IsChecked.Value;
            _loadAllFrames.IsEnabled = true;
            _ok.IsEnabled = true;
            // Assigning FileName makes the manager describe this file. The NumFrames and
            // BufferSize reads below depend on that.
            _dataManager.FileName = _fileToLoad;
            // _fileToLoad still equal to defaultDir means no file is selected. In that case the
            // record controls, load-all and OK are disabled, and only the frame limit is set.
            if (_fileToLoad == defaultDir)
            {
                _startFrame.Maximum = _dataManager.BufferSize;
                _startRecord.IsEnabled = false;
                _numRecords.IsEnabled = false;
                _loadAllFrames.IsEnabled = false;
                _ok.IsEnabled = false;
            }
            else
            {
                // Example: a file with 50 frames and a buffer size of 24 gives Records "50", a
                // start-frame maximum of 24, a record-count maximum of 24 and a start-record
                // maximum of 50.
                decimal var_NumFrames = _dataManager.NumFrames;
                _records.Text = var_NumFrames.ToString();
                _startFrame.Maximum = _dataManager.BufferSize;
                _numRecords.Maximum = _startFrame.Maximum;
                _startRecord.Maximum = var_NumFrames;
            }

        }

        /// <summary>
        /// Gets the file to load.
        /// </summary>
        /// <value>The file to load.</value>
        public string FileToLoad
        {
            get { return _fileToLoad; }
        }

        /// <summary>
        /// Starts from the manager's working file, or defaultDir if that is empty. It fills the
        /// list with compacted recent paths, lets recent entry 0 override the working file, then
        /// shows the result and calls SetRanges.
        /// </summary>
        private void InitializeFileNameComboBox()
        {
            _fileToLoad =
                _dataManager.CurrentWorkingFile == string.Empty ?
                defaultDir : _dataManager.CurrentWorkingFile;

            _fileNameComboBox.Items.Clear();

            foreach (string item in _recentFiles)
            {
                var pszOut = new StringBuilder(1000);
                var comboItem = new ButtonDropDown();

                comboItem.ToolTip = item;
                // List entries are shortened to 30 characters, and the full path stays in each
                // item's tooltip.
                PathCompactPathEx(pszOut, item, 30, 0);
                comboItem.Header = pszOut.ToString();
                _fileNameComboBox.Items.Add(comboItem);
            }

            if (_recentFiles.Count > 0)
            {
                _fileNameComboBox.ToolTip = _recentFiles[0];
                _fileToLoad = _recentFiles[0];
            }
            else
            {
                _fileNameComboBox.Text = _fileToLoad;
                // SetRanges below re-enables OK unless _fileToLoad is still defaultDir.
                _ok.IsEnabled = false;
            }

            var pszOut2 = new StringBuilder(1000);
            // A fixed 36 characters is used because the combo box has not been laid out during
            // construction, so its ActualWidth is not yet usable.
            PathCompactPathEx(pszOut2, _fileToLoad, 36, 0);

            _fileNameComboBox.Text = pszOut2.ToString();
            _fileNameComboBox.ToolTip = _fileToLoad;

            SetRanges();
        }

        /// <summary>
        /// Opens a file dialog. A chosen file is checked by assigning it to the manager and testing
        /// Status and NumFrames, and it only replaces _fileToLoad if both checks pass.
        /// </summary>
        private void Browse_OnClick(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();

            dlg.DefaultExt = "." + _appInfo.DataFileInfo.PrimaryExtension;
            dlg.InitialDirectory = defaultDir;

            if (_recentFiles.Count > 0)
            {
                var tempFile = _recentFiles[0];
                try
                {
                    // Uses the folder of recent entry 0, e.g. "C:\data\run1.x" gives "C:\data".
                    // With no backslash, LastIndexOf returns -1 and Substring throws, so the catch
                    // drops that entry from the list.
                    dlg.InitialDirectory = tempFile.Substring(0, tempFile.LastIndexOf("\\"));
                }
                //attempt to land on a recent file that was deleted or moved
                catch
                {
                    _recentFiles.RemoveAt(0);
                }
            }
            // The current file is preselected only if it exists on disk.
            if (File.Exists(_fileToLoad))
            {
                dlg.FileName = _fileToLoad;
            }

            // Filter entries alternate description|pattern: the application's own extension first,
            // then all files, then the listed m2 formats.
            dlg.Filter = _appInfo.DataFileInfo.DisplayName + " " +
                Properties.Resources.beamGageDataFile + " (*." +
                _appInfo.DataFileInfo.PrimaryExtension + ")|*." + _appInfo.DataFileInfo.PrimaryExtension;

            dlg.Filter += "|" + Properties.Resources.allFiles + " (*.*)|*.*|" +
                            Properties.Resources.m2DataFiles + " (*.bp?, *.m2-scor-data, *.m2-usb-data)|*.bp?;*.m2-scor-data;*.m2-usb-data";


            var result = false;

            try
            {
                // ShowDialog returns a nullable bool, and null is treated as a cancel.
                result = dlg.ShowDialog() ?? false;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Only a missing drive (ERROR_INVALID_DRIVE, 15) leads to a retry from the default
                // directory. Any other Win32Exception leaves result false, and nothing is loaded.
                if (ex.NativeErrorCode == 15)
                {
                    //Open file to the default directory
                    dlg.InitialDirectory = _appInfo.DataFileInfo.DefaultDirectory;
                    dlg.FileName = string.Empty;
                    result = dlg.ShowDialog() ?? false;
                }
            }

            if (result && dlg.FileName != string.Empty)
            {
                // Setting FileName makes the manager read the file. On failure only a message is
                // queued, and _fileToLoad keeps the previous path; the next SetRanges or value
                // handler points the manager back at it.
                _dataManager.FileName = dlg.FileName;
                if (_dataManager.Status != FileManagerStatus.SUCCESS)
                {
                    // The message box is queued on the dispatcher at Send priority rather than
                    // shown inline in this handler.
                    Dispatcher.BeginInvoke(
                        DispatcherPriority.Send,
                        new ThreadStart(() => ErrorDisplay.DisplayBox(
                            DisplayBoxMessage.ErrorReadingData,
                            "",
                            Fenreria.BeamGage.UI.Properties.Resources.loadErrorCaption,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning)));

                }
                else if (_dataManager.NumFrames == 0)
                {
                    Dispatcher.BeginInvoke(
                        DispatcherPriority.Send,
                        new ThreadStart(() => ErrorDisplay.DisplayBox(
                            DisplayBoxMessage.NotValidDataFile,
                            "",
                            Fenreria.BeamGage.UI.Properties.Resources.loadErrorCaption,
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning)));
                }
                else
                {
                    string tempFileToLoad = dlg.FileName;
                    _fileNameComboBox.ToolTip = tempFileToLoad;

                    var pszOut = new StringBuilder(1000);
                    // The character limit is estimated as width / 6. For example, a 300-pixel-wide
                    // box allows 50 characters.
                    PathCompactPathEx(pszOut, dlg.FileName, (int)(_fileNameComboBox.ActualWidth / 6), 0);

                    _fileNameComboBox.Text = pszOut.ToString();

                    _fileToLoad = dlg.FileName;

                    SetRanges();
                    // These are re-enabled explicitly after SetRanges, since a valid file has just
                    // been confirmed.
                    _startFrame.IsEnabled = true;
                    _loadAllFrames.IsEnabled = true;
                    _ok.IsEnabled = true;
                    _ok.Focus();
                }
            }
        }

        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            // An empty file box closes the dialog without setting DialogResult to true.
            if (_fileNameComboBox.Text != string.Empty)
            {
                DialogResult = true;
            }

            Close();
        }

        /// <summary>
        /// Re-selects the current file and raises the start-frame maximum to the buffer size, never
        /// lowering it. It then clamps the value. Example: buffer size 24 and value 30 give 24; a
        /// buffer size of 0 leaves the value untouched.
        /// </summary>
        private void StartFrame_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (_constructing)
            {
                return;
            }

            _dataManager.FileName = _fileToLoad;
            decimal var_BufferSize = Convert.ToDecimal(_dataManager.BufferSize);
            if (_startFrame.Maximum < var_BufferSize)
            {
                _startFrame.Maximum = var_BufferSize;
            }
            //When Setup loading is disabled, user could select a frame greater than what the data file holds. Since we limit
            //the Frame selector to the buffer size (e.g. 24) we adjust the _startFrame value just to prevent the wrong starting frame to be passed
            //to the file loader.
            if ((_startFrame.Value > var_BufferSize) && var_BufferSize > 0)
            { _startFrame.Value = var_BufferSize; }
            return;
        }

        /// <summary>
        /// Same rule as the start frame applied to the record count. Example: buffer 24 and value
        /// 40 give 24.
        /// </summary>
        private void NumRecords_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (_constructing)
            {
                return;
            }

            _dataManager.FileName = _fileToLoad;
            decimal var_BufferSize = Convert.ToDecimal(_dataManager.BufferSize);
            if (_numRecords.Maximum < var_BufferSize)
            {
                _numRecords.Maximum = var_BufferSize;
            }
            if ((_numRecords.Value > var_BufferSize) && (var_BufferSize > 0))
            { _numRecords.Value = var_BufferSize; }
        }

        /// <summary>
        /// Clamps the start record to the file's frame count. Example: 50 frames and value 60 give
        /// 50.
        /// </summary>
        private void StartRecord_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (_constructing)
            {
                return;
            }

            _dataManager.FileName = _fileToLoad;
            decimal var_NumFrames = Convert.ToDecimal(_dataManager.NumFrames);
            if (_startRecord.Value > var_NumFrames)
            { _startRecord.Value = var_NumFrames; }
            return;

        }

        private void LoadAllFrames_OnClick(object sender, RoutedEventArgs e)
        {
            // Checking "load all frames" disables the start-record and record-count controls, and
            // unchecking enables them.
            var yesNo = !_loadAllFrames.IsChecked.Value;
            _startRecord.IsEnabled = yesNo;
            _numRecords.IsEnabled = yesNo;
        }

        /// <summary>
        /// Swaps the compacted display text for the full path so the user edits the real path. It
        /// puts the caret at the end through the editable text box template part, and marks that
        /// focus was gained.
        /// </summary>
        private void _fileName_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_fileToLoad != string.Empty)
            {
                _fileNameComboBox.Text = _fileToLoad;
                _fileNameComboBox.ToolTip = _fileToLoad;

                // Put the caret at the end of the text.
                var myComboBox = sender as System.Windows.Controls.ComboBox;

                if (myComboBox != null)
                {
                    var tb = myComboBox.Template.FindName("PART_EditableTextBox", myComboBox) as System.Windows.Controls.TextBox;

                    if (tb != null)
                    {
                        tb.Select(tb.Text.Length, 0);
                    }
                }
                _gotFocusedCalled = true;
            }

        }

        private void _fileName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text containing "..." is taken to be the compacted display and is not accepted as a
            // path. Otherwise the typed text becomes _fileToLoad, the ranges are recomputed and
            // the text is compacted again.
            if (_gotFocusedCalled && !_fileNameComboBox.Text.Contains("..."))
            {
                _fileToLoad = _fileNameComboBox.Text;

                SetRanges();
                var pszOut = new StringBuilder(1000);
                PathCompactPathEx(pszOut, _fileNameComboBox.Text, (int)(_fileNameComboBox.ActualWidth / 6), 0);
                _fileNameComboBox.ToolTip = _fileToLoad;
                _fileNameComboBox.Text = pszOut.ToString();
                _gotFocusedCalled = false;
            }
        }

        private void _fileName_DropDownOpened(object sender, EventArgs e)
        {
            // Rebuilds the items with full paths as Header and a click handler attached. The click
            // handler reads Header as the path, which the compacted items from
            // InitializeFileNameComboBox could not supply.
            _fileNameComboBox.Items.Clear();
            if (_recentFiles.Count > 0)
            {
                foreach (string item in _recentFiles)
                {
                    var comboItem = new ButtonDropDown();

                    comboItem.ToolTip = item;
                    comboItem.Header = item;
                    comboItem.Click += new RoutedEventHandler(btn_FileNameComboBoxClick);
                    _fileNameComboBox.Items.Add(comboItem);
                }
            }
        }

        private void btn_FileNameComboBoxClick(Object sender, RoutedEventArgs e)
        {
            // Header holds the full path set in _fileName_DropDownOpened.
            _fileToLoad = (sender as ButtonDropDown).Header.ToString();
            SetRanges();
            _records.Text = _dataManager.NumFrames.ToString();
            // After SetRanges, the three value handlers clamp the current control values to the
            // new file's limits.
            StartFrame_ValueChanged(sender, e);
            NumRecords_ValueChanged(sender, e);
            StartRecord_ValueChanged(sender, e);

            var recentFile = (sender as ButtonDropDown).Header.ToString();
            var pszOut = new StringBuilder(1000);
            // The full path goes in the tooltip, and the text box shows the width-based compacted
            // form.
            PathCompactPathEx(pszOut, recentFile, (int)(_fileNameComboBox.ActualWidth / 6), 0);

            _fileNameComboBox.Text = pszOut.ToString();
            _fileNameComboBox.ToolTip = recentFile;
            _fileNameComboBox.IsDropDownOpen = false;



        }

        private void _fileName_DropDownClosed(object sender, EventArgs e)
        {
            // If the drop-down closed with an empty text box, recent entry 0 becomes the selection
            // again.
            if (_recentFiles.Count > 0)
            {
                var pszOut = new StringBuilder(1000);
                PathCompactPathEx(pszOut, _recentFiles[0], (int)(_fileNameComboBox.ActualWidth / 6), 0);
                if (_fileNameComboBox.Text == string.Empty)
                {
                    _fileNameComboBox.Text = pszOut.ToString();
                    _fileNameComboBox.ToolTip = _recentFiles[0];
                    _fileToLoad = _recentFiles[0];
                    SetRanges();
                }
            }
            _ok.Focus();
        }

        private void _fileName_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter only moves focus to OK and does not press it. The resulting LostFocus applies
            // any typed path, and marking the event handled stops further processing of the key.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                _ok.Focus();
                e.Handled = true;
            }
        }

        private void _loadSetup_Click(object sender, RoutedEventArgs e)
        {
            if (_constructing)
            {
                return;
            }

            // The manager's load-settings flag follows the checkbox. The start-frame check is then
            // rerun against the current file's buffer size.
            _dataManager.LoadSettings = (bool)_loadSetup.IsChecked;
            StartFrame_ValueChanged(sender, e);

        }
    }
}
