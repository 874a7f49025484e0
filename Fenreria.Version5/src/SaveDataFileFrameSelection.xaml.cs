using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using EvsaLix.Application;
using DevComponents.WpfRibbon;
using Microsoft.Win32;
using Fenreria.Interfaces.Setup;
using Fenreria.BeamGage.UI.Properties;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.BeamGage.UI
{
    /// <summary>
    /// Interaction logic for SaveDataFileFrameSelection.xaml
    /// </summary>
    public partial class SaveDataFileFrameSelection : Window, IComponentConnector
    {
        #region non-public fields
        private IDataManager _dataManager;
        private string _saveFileName = string.Empty;
        private List<string> _recentFiles;
        private bool _constructing = true;
        private bool _gotFocusedCalled;
        private string defaultDir = string.Empty;

        /// <summary>
        /// Win32 shortens a path to at most cchMax characters, counting the terminating null, by
        /// putting "..." in place of middle parts. The "..." checks further down rely on this to
        /// tell compacted display text from a typed path.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        [return :MarshalAs(UnmanagedType.Bool)]
        private static extern bool PathCompactPathEx([Out] StringBuilder pszOut, string szPath, int cchMax, int dwFlags);
        private IApplicationInfo _appInfo;
        #endregion non-public fields

        #region constructors

        [SuppressMessage("Microsoft.Mobility", "CA1601:DoNotUseTimersThatPreventPowerStateChanges", Justification = "3rd Party code - not worth the effort")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "3rd Party code - not worth the effort")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "3rd Party code - not worth the effort")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "beamGage-0", Justification = "Checked")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "3rd Party code - not worth the effort")]
        [SuppressMessage("Microsoft.Performance", "CA1809:AvoidExcessiveLocals", Justification = "3rd Party code - not worth the effort")]
        public SaveDataFileFrameSelection(ICoreLogicTrunk beamGage, IApplicationInfo applicationInfo)
        {
            // Patch for BeamGage: Properties.Resources sometimes is initialized in BeamGage before 
            // SPGlobalization CultureInfo class and this ends up in a failed attempt trying to istantiate  
            // a System.Globalization.CultureInfo with CultureInfo.IetfLanguageTag = "(private_use)".
            // Here an attempt is made to set the culture on the Resources ahead of time so we don't need 
            // to call Resources.Something.Culture = SPGlobalization.GetGlobalization().GetCulture(); anymore 
            // wheneven we use the Resources class.            
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
                
            InitializeComponent();
            // The SaveAsTiff binding in the XAML resolves against this window. The property raises
            // no change notice, so setting it after load does not update the check box.
            DataContext = this;
            // Every other step needs the data manager, so the dialog cannot be built without it.
            _dataManager = (IDataManager) beamGage.GetInterfaceX(PersisterInterfaces.DATA_MANAGER.ToString());

            if (_dataManager == null)
                throw new InvalidOperationException("SaveDataFileFrameSelection dialog unable to find DataManager in trunk");


            _appInfo = applicationInfo;

            defaultDir = _appInfo.DataFileInfo.DefaultDirectory;
            _numRecords.Maximum = _dataManager.BufferSize;
            _numRecords.RolloverChange = false;
            _numRecords.Value = 1;
            _startFrame.Maximum = _dataManager.BufferSize;
            _startFrame.Value = _dataManager.CurrentFrame;
            _startFrame.Minimum = 1;
            _startFrame.RolloverChange = false;
            _recentFiles = _dataManager.RecentFileList;
            _gotFocusedCalled = false;
            InitializeRecentFilesComboBox();
            // From here on, ValueChanged and TextChanged run their checks. While constructing,
            // setting Value and Maximum above would trigger them.
            _constructing = false;

        }
        #endregion constructors

        #region public properties
        public string SaveFileName
        {
            get { return _saveFileName; }
        }
        public bool SaveAllFrames
        {
            // Passing false only unchecks the box and leaves the frame controls in their current
            // enabled state.
            set 
            { 
                _saveAllRecords.IsChecked = value; 
                if (_saveAllRecords.IsChecked == true)
                {
                    _numRecords.IsEnabled = false;
                    _startFrame.IsEnabled = false;
                }
            }
        }
        #endregion public properties

        #region private functions

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            TextBox _recentFilesComboBox = this.FindName("_editableTextBox") as TextBox;
            _recentFilesComboBox.TextChanged += new TextChangedEventHandler(_recentFileComboBox_TextChanged);
        }

        /// <summary>
        /// Initialize the most recent files combo box
        /// </summary>
        private void InitializeRecentFilesComboBox()
        {
            // With no working file the target falls back to the default directory. Browse_OnClick
            // compares against defaultDir to tell that no file has been chosen yet.
            _saveFileName = _dataManager.CurrentWorkingFile == string.Empty ? defaultDir : _dataManager.CurrentWorkingFile;
            _recentFilesComboBox.Items.Clear();
            StringBuilder compactFilePath;
            foreach (string recentFile in _recentFiles)
            {
                // These first items get compacted headers and no Click handler. The drop-down
                // rebuilds them with full paths and handlers before the user can pick one.
                compactFilePath = new StringBuilder(1000);
                ButtonDropDown comboBoxItem = new ButtonDropDown();
                comboBoxItem.ToolTip = recentFile;
                PathCompactPathEx(compactFilePath, recentFile, 40, 0);
                comboBoxItem.Header = compactFilePath.ToString();
                _recentFilesComboBox.Items.Add(comboBoxItem);
            }
            // With no recent files there is no file to save to, so OK stays disabled until
            // TextChanged sees a valid path.
            if (_recentFiles.Count <= 0)
            {
                compactFilePath = new StringBuilder(1000);
                PathCompactPathEx(compactFilePath, _saveFileName, 34, 0);
                _recentFilesComboBox.Text = compactFilePath.ToString();
                _recentFilesComboBox.ToolTip = _saveFileName;
                _ok.IsEnabled = false;
            }
            else
            {
                _recentFilesComboBox.ToolTip = _recentFiles[0];
                // The most recent file becomes the default target. The combo box text stays empty
                // until the drop-down closes or the field gets focus.
                _saveFileName = _recentFiles[0];
            }
        }

        /// <summary>
        /// Occurs when the Browse button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Browse_OnClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = "." + _appInfo.DataFileInfo.PrimaryExtension;
            saveFileDialog.InitialDirectory = defaultDir;
            
            if (_recentFiles.Count > 0)
            {
                string recentFile = _recentFiles[0];
                try
                {
                    // A recent entry with no backslash makes LastIndexOf return -1 and Substring
                    // throw. The entry is then dropped from this dialog's list.
                    saveFileDialog.InitialDirectory = recentFile.Substring(0, recentFile.LastIndexOf('\\'));
                }
                catch { _recentFiles.RemoveAt(0); }
            }

            // Skipped when nothing is entered or the target is still only the default directory.
            if (_recentFilesComboBox.Text != string.Empty && _saveFileName != defaultDir)
            {
                if (_saveFileName == string.Empty)
                    _saveFileName = _recentFilesComboBox.Text;
                
                if(Directory.Exists(Path.GetDirectoryName(_saveFileName)))
                {
                    saveFileDialog.FileName = Path.GetFileName(_saveFileName);
                    saveFileDialog.InitialDirectory = Path.GetDirectoryName(_saveFileName);
                }
                else
                {
                    // The typed directory does not exist, so only its file name is offered in the
                    // starting directory chosen above.
                    saveFileDialog.FileName = Path.GetFileName(_recentFilesComboBox.Text);
                }
            }
            else if (_recentFiles.Count > 0)
                saveFileDialog.FileName = Path.GetFileName(_recentFiles[0]);
            saveFileDialog.Filter = _appInfo.DataFileInfo.DisplayName +" " + Properties.Resources.beamGageDataFile + " (." + _appInfo.DataFileInfo.PrimaryExtension
                                    + ")| *." + _appInfo.DataFileInfo.PrimaryExtension + "|" + Properties.Resources.allFiles + " (*.*)|*.*";
            bool? result = false;
            try
            {
                result = saveFileDialog.ShowDialog();
            }
            catch (Win32Exception w)
            {
                // Only a missing drive (ERROR_INVALID_DRIVE, 15) gets a retry, from the default
                // directory with no file name. Any other Win32Exception leaves result false, so
                // nothing changes.
                if (w.NativeErrorCode == 15)
                {
                    saveFileDialog.InitialDirectory = _appInfo.DataFileInfo.DefaultDirectory;
                    saveFileDialog.FileName = string.Empty;
                    result = saveFileDialog.ShowDialog();
                }
            }

            if (result == true && saveFileDialog.FileName != string.Empty)
            {
                var shortFileName = new StringBuilder(1000);
                _recentFilesComboBox.ToolTip = saveFileDialog.FileName;

                // Width / 6.6 estimates how many characters fit. A 260-pixel box gives 39.
                PathCompactPathEx(shortFileName, saveFileDialog.FileName, (int)(_recentFilesComboBox.ActualWidth / 6.6), 0);
                _recentFilesComboBox.Text = shortFileName.ToString();
                // The full path is kept in _saveFileName and ToolTip while Text shows the compact
                // form.
                _saveFileName = saveFileDialog.FileName;
                if(!_ok.IsEnabled)
                {
                    _ok.IsEnabled = true;
                }
                _ok.Focus();
            }
        }

        /// <summary>
        /// Occurs when the OK button is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
                // With empty text the window closes without DialogResult, so the caller sees the
                // dialog as cancelled.
                if (_recentFilesComboBox.Text != String.Empty)
                {
                    DialogResult = true;
                   
                        // ToolTip holds the full path, since Text may be compacted. A name without
                        // an extension gets the primary one, so "C:\data\run1" is saved as
                        // "C:\data\run1." plus PrimaryExtension.
                        _saveFileName = _recentFilesComboBox.ToolTip.ToString();
                        var file = new FileInfo(_saveFileName);
                        string ext = file.Extension;
                        if (ext == string.Empty)
                        {
                            _saveFileName = _saveFileName + "." +_appInfo.DataFileInfo.PrimaryExtension;
                        }
                    
                }

            Close();
        }
        /// <summary>
        /// When checking/unchecking _saveAllRecords check box, need to enable/disable other controls (start frame & #records)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveAllRecords_OnClick(object sender, RoutedEventArgs e)
        {
            if (_saveAllRecords.IsChecked == true)
            {
                _numRecords.IsEnabled = false;
                _startFrame.IsEnabled = false;
            }
            else
            {
                _numRecords.IsEnabled = true;
                _startFrame.IsEnabled = true;
            }
        }

        /// <summary>
        /// The SaveAs property - where users can specify does the user want to save the file as .tiff
        /// </summary>
        public bool SaveAsTiff { get; set; }
        /// <summary>
        /// Keeps the start frame within the maximum number of frames.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StartFrame_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Both spin edits share this handler, so changing the frame count also reruns the
            // clamp. The bound is the buffer size, the same as _startFrame.Maximum.
            if (_constructing)
                return;
            if (_startFrame.Value > _numRecords.Maximum)
            {
                _startFrame.Value = _numRecords.Maximum;
            }
        }
        /// <summary>
        /// Fires when the _recentFilesComboBox DropDown is opened and thus needs to be populated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _recentFilesComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Headers here are full paths so btn_RecentFilesComboBoxClick can read the path back
            // from Header. With an empty list the items are left as they are.
            if (_recentFiles.Count > 0)
            {
                _recentFilesComboBox.Items.Clear();
                foreach (string recentFile in _recentFiles)
                {
                    ButtonDropDown comboBoxItem = new ButtonDropDown();
                    comboBoxItem.ToolTip = recentFile;
                    comboBoxItem.Header = recentFile;
                    comboBoxItem.Click += new RoutedEventHandler(btn_RecentFilesComboBoxClick);
                    _recentFilesComboBox.Items.Add(comboBoxItem);
                }
            }
        }
        /// <summary>
        /// Fires when the _recentFilesComboBox is closed and thus needs to populate itself if the user has not selected any other path
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _recentFilesComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (_recentFiles.Count > 0)
            {
                var shortFileName = new StringBuilder(1000);
                PathCompactPathEx(shortFileName, _recentFiles[0], (int)(_recentFilesComboBox.ActualWidth / 6.6), 0);
                // Only an empty field is refilled, so a typed or chosen path is kept.
                if (_recentFilesComboBox.Text == string.Empty)
                {
                    _recentFilesComboBox.Text = shortFileName.ToString();
                    _recentFilesComboBox.ToolTip = _recentFiles[0];
                    _saveFileName = _recentFiles[0];
                }
            }
            // Moving focus raises LostFocus on the combo box, which stores and compacts what was
            // typed.
            _ok.Focus();
        }
        /// <summary>
        /// Event handler for the RecentFileComboBox click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_RecentFilesComboBoxClick(object sender, RoutedEventArgs e)
        {
            _saveFileName = (sender as ButtonDropDown).Header.ToString();
            var tempstr = new StringBuilder(1000);
            PathCompactPathEx(tempstr, (sender as ButtonDropDown).Header.ToString(), (int)(_recentFilesComboBox.ActualWidth / 6.6), 0);
            _recentFilesComboBox.Text = tempstr.ToString();
            _recentFilesComboBox.ToolTip = ((sender as ButtonDropDown).Header.ToString());
            _recentFilesComboBox.IsDropDownOpen = false;
        }
        /// <summary>
        /// Event handler for the RecentFileComboBox KeyDown event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _recentFilesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter is consumed so it does not trigger the default OK button at once. It moves
            // focus to OK, which makes LostFocus store the typed path first.
            if (e.Key == Key.Return)
            {
                _ok.Focus();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Event handler for the Recent Files combo box get focus event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _recentFilesComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // On focus the full path is shown for editing with the caret at its end.
            // PART_EditableTextBox is the text box inside an editable ComboBox's template.
            if (_saveFileName != string.Empty)
            {
                _recentFilesComboBox.Text = _saveFileName;
                _recentFilesComboBox.ToolTip = _saveFileName;
                ComboBox cb = sender as ComboBox;
                if (cb != null)
                {
                    var tb = cb.Template.FindName("PART_EditableTextBox", cb) as TextBox;         
                    if(tb != null)
                    {
                        tb.Select(tb.Text.Length, 0);    
                    }
                }
                // This lets LostFocus compact the text only after GotFocus has expanded it.
                _gotFocusedCalled = true;
            }
        }
        /// <summary>
        /// Event handler for the Recent Files combo box lose focus event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _recentFilesComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Text containing "..." is taken as already compacted, not as a new path, so ToolTip
            // keeps the full path.
            if (_gotFocusedCalled && !_recentFilesComboBox.Text.Contains("..."))
            {
                _saveFileName = _recentFilesComboBox.Text;
                var shortFileName = new StringBuilder(1000);
                PathCompactPathEx(shortFileName, _recentFilesComboBox.Text, (int)(_recentFilesComboBox.ActualWidth / 6.6), 0);
                _recentFilesComboBox.ToolTip = _saveFileName;
                _recentFilesComboBox.Text = shortFileName.ToString();
                _gotFocusedCalled = false;
            }
        }
        /// <summary>
        /// Event handler for the Recent Files combo box text change event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _recentFileComboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_constructing)
                return;
            string path = _recentFilesComboBox.Text;
            // Compacted display text is checked through the full path kept in ToolTip.
            if (path.Contains("...") && _recentFilesComboBox.ToolTip != null)
            {
                path = _recentFilesComboBox.ToolTip.ToString();
            }
            if (path != string.Empty && CheckIfPathIsValid(path))
            {
                _ok.IsEnabled = true;
            }
            else _ok.IsEnabled = false;
        }
        /// <summary>
        /// Function to check if a directory path is valid and if a file name contains only valid characters
        /// </summary>
        /// <param name="path">Path to work with</param>
        /// <returns>True if file path is valid</returns>
        private bool CheckIfPathIsValid(string path)
        {
            string directoryPath = string.Empty;
            string fileName = string.Empty;
            try
            {
                // "C:\data\run1" gives directory "C:\data" and name "run1". With no backslash,
                // Substring throws and the whole text is treated as a file name.
                directoryPath = path.Substring(0, path.LastIndexOf('\\'));
                fileName = path.Remove(0, directoryPath.Length + 1);
                // A trailing backslash leaves an empty file name, as in "C:\data\".
                if (fileName == string.Empty && (new DirectoryInfo(directoryPath).FullName).Equals(defaultDir))
                    return false;
            }
            catch
            {
                fileName = path;
            }
            // Only the file name's characters are checked. The directory is not checked for
            // existence here.
            if (fileName == string.Empty || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                return false;
            return true;
        }
        #endregion private functions
    }
}
