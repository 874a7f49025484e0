/*
 * A WPF dialog for choosing where and how beam images are exported: the file name, 2D/3D image
 * kinds, file formats, frame range and the overwrite warning. Checkbox and button handlers write
 * each choice straight to the IExporting object. The object reports problems back through an
 * ExportRouter whose handlers show message boxes and set flags. OK_OnClick and Browse_OnClick read
 * those flags after assigning ExportFileName. The full path is kept in _recentBaseName.ToolTip,
 * while the text box shows a shortened copy. Closing always unregisters the router, and closing
 * without OK restores the original export-all-frames setting.
 */
namespace Fenreria.BeamGage.UI
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Win32;
    using Fenreria.BeamGage.UI.Properties;
    using Fenreria.Controls;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.Exporting;
    using Fenreria.Shared;
    using Fenreria.TreePattern.Interfaces;
    using Fenreria.Shared.UI;
    using EvsaLix.Application;
    using EvsaLix.Extensions;
    using DevComponents.WpfDock;
    using Button = System.Windows.Controls.Button;
    using Grid = System.Windows.Controls.Grid;
    using GroupBox = System.Windows.Controls.GroupBox;
    using StackPanel = System.Windows.Controls.StackPanel;
    using TextBox = System.Windows.Controls.TextBox;
    using System.Collections.Generic;
    using Label = System.Windows.Controls.Label;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for ExportDialog.xaml
    /// </summary>
    public partial class ExportDialog : Window
    {
        /// <summary>
        /// Export settings object shared with the caller; the dialog reads from it and writes to it
        /// directly rather than keeping a copy.
        /// </summary>
        IExporting _exporting;
        /// <summary>
        /// Receives error and state-change callbacks from _exporting; registered in the constructor
        /// and removed in OnClosing.
        /// </summary>
        ExportRouter _erouter;
        IApplicationInfo _appInfo;
        SaveFileDialog _browseDlg;
        /// <summary>
        /// Export file name in effect when the dialog opened; _cancel_Click restores it.
        /// </summary>
        string _mostRecentFileName = string.Empty;
        /// <summary>
        /// Last Yes/No answer to the file-exists prompt; it keeps its value until OK_OnClick resets
        /// it, so later checks can see an older answer.
        /// </summary>
        MessageBoxResult _fileExistsResult;
        bool _exportFileExistsErrorThrown;
        bool _exportReadOnlyErrorThrown;
        bool _constructing = true;
        /// <summary>
        /// Set when Browse_OnClick has accepted a name, so OK_OnClick skips assigning the file name
        /// again.
        /// </summary>
        bool _fileNameSet;
        bool _usingBrowseDlg;
        /// <summary>
        /// Export-all-frames state captured during construction; OnClosing restores it unless OK
        /// was pressed.
        /// </summary>
        bool _saveAllFramesOrig;
        bool _recentBaseNameHasFocus;
        bool _okCalled;
        /// <summary>
        /// Frame slot the dialog opened on; used as the start frame when export-all-frames is
        /// turned off.
        /// </summary>
        int _currentFrame = 1;

        Dictionary<string, bool> _fileExtensionsInUse = new Dictionary<string, bool>();

        public ExportDialog(IExporting exporting, IApplicationInfo appInfo, int MaxFrames, int fbSlot)
        {
            // The culture is set before InitializeComponent so that resource strings loaded by the
            // XAML and tooltips use it.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;

            InitializeComponent();

            _exporting = exporting;
            _erouter = new ExportRouter();

            _erouter.ErrorExportFileExists += _erouter_ErrorExportFileExists;
            _erouter.ErrorExportBaseName += _erouter_ErrorExportBaseName;
            _erouter.ErrorExportReadOnly += _erouter_ErrorExportReadOnly;
            _erouter.ExportAllFramesChange += _erouter_ExportAllFramesChng;
            // Without this registration none of the router handlers would run, so the dialog
            // refuses to open.
            if (_exporting.AddCallback(_erouter) == false)
            {
                throw new Exception("Exporting Dialog was unable to register for Exporting events");
            }

            _image2D.IsChecked = _exporting.Export2D;
            // The ASCII format only applies to 2D images, so it is shown only when 2D export is
            // on.
            _ascii.Visibility = _image2D.IsChecked ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            _image3D.IsChecked = _exporting.Export3D;
            Set2DSuperToolTip();
            Set3DSuperToolTip();

            _appInfo = appInfo;
            // Falls back to the default data directory when no export name has been set yet.
            _mostRecentFileName = _appInfo.DataFileInfo.DefaultDirectory;
            if (_exporting.ExportFileName != string.Empty)
            {
                _mostRecentFileName = _exporting.ExportFileName;
            }

            StringBuilder TextOut = new StringBuilder(1000);
            // MinWidth is used because ActualWidth is still zero before layout; the width divided
            // by 6.6 gives the character budget, e.g. MinWidth 330 gives 50 characters.
            PathCompactPathEx(TextOut, _mostRecentFileName, (int)(_recentBaseName.MinWidth / 6.6), 0);
            _recentBaseName.Text = TextOut.ToString();
            _recentBaseName.ToolTip = _mostRecentFileName;

            _startFrame.Value = fbSlot;
            _currentFrame = fbSlot;

            _numRecords.Value = 1;
            _numRecords.Maximum = MaxFrames;

            _overwrite.IsChecked = _exporting.WarnOverwrite;
            SetExportOverwriteToolTip();

            InitializeFileTypes();

            // _constructing is still true here, so any ExportAllFramesChange raised during the
            // refresh records the original all-frames state in _saveAllFramesOrig.
            _exporting.EventRefresh(_erouter);
            _constructing = false;
        }

        #region Event Routers
        /// <summary>
        /// Asks whether to overwrite an existing file; with no running Application, no box is shown
        /// and the previous answer stays in _fileExistsResult.
        /// </summary>
        private void _erouter_ErrorExportFileExists(object sender)
        {
            if (Application.Current != null)
            {
                _fileExistsResult = ErrorDisplay.DisplayBoxResult(DisplayBoxResultMessage.ExportFileExists, (sender as IExporting).StatusMessage, Properties.Resources.exportFileExists, MessageBoxButton.YesNo, MessageBoxImage.Question);
            }

            // During browsing any file-exists report sets the flag, so the browse loop decides how
            // to proceed using the stored answer.
            if (_fileExistsResult == MessageBoxResult.No || _usingBrowseDlg)
            {
                _exportFileExistsErrorThrown = true;
            }
        }

        /// <summary>
        /// Reports an invalid base name using the text currently shown in the name box.
        /// </summary>
        private void _erouter_ErrorExportBaseName(object sender)
        {
            if( Application.Current != null )
            {
                ErrorDisplay.DisplayBox(DisplayBoxMessage.ExportFileError, _recentBaseName.Text, Properties.Resources.exportFileError, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void _erouter_ErrorExportReadOnly(object sender)
        {
            MessageBoxResult result = MessageBoxResult.OK;
            if (Application.Current != null)
            {
                result = ErrorDisplay.DisplayBoxResult(DisplayBoxResultMessage.ExportFileReadOnly, (sender as IExporting).StatusMessage, Properties.Resources.exportFileReadOnly, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Set even when no box could be shown, so callers still stop on a read-only target.
            _exportReadOnlyErrorThrown = true;
        }

        /// <summary>
        /// Syncs the export-all-frames checkbox and frame range with the exporting object's state.
        /// </summary>
        private void _erouter_ExportAllFramesChng(object sender)
        {
            if (!(sender is IExporting))
            {
                throw new InvalidOperationException("Expecting an IExporting here");
            }

            IExporting export = sender as IExporting;

            // The change can arrive from another thread, so the controls are updated on the UI
            // thread.
            UserInterfaceTask.OnMain.Invoke(() =>
            {
                if (_constructing == true)
                {
                    _saveAllFramesOrig = export.SaveAllExportFrames;
                }
                _exportAllFrames.IsChecked = export.SaveAllExportFrames;

                // All frames means start at 1 and cover every frame, e.g. MaxFrames 20 gives start
                // 1, count 20; otherwise the dialog goes back to its opening frame with a count of
                // 1.
                if (_exportAllFrames.IsChecked)
                {
                    _startFrame.Value = 1;
                    _numRecords.Value = _numRecords.Maximum;
                }
                else
                {
                    _startFrame.Value = _currentFrame;
                    _numRecords.Value = 1;
                }
                _numRecords.IsEnabled = !_exportAllFrames.IsChecked;
                _startFrame.IsEnabled = !_exportAllFrames.IsChecked;
                SetWriteAllFramesToolTip();
            });
        }
        #endregion
        #region OnClick Events
        /// <summary>
        /// Cancelling or closing without OK undoes any export-all-frames toggle made in the dialog;
        /// the router is removed either way so no callbacks reach a closed window.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_okCalled == false)
            {
                _exporting.SaveAllExportFrames = _saveAllFramesOrig;
            }
            _exporting.RemoveCallback(_erouter);
            base.OnClosing(e);
        }

        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            // A name accepted through Browse was already validated, so this block runs only for a
            // name typed into the box.
            if (_fileNameSet == false)
            {
                _exporting.Export2D = _image2D.IsChecked;
                _exporting.Export3D = _image3D.IsChecked;

                // The ToolTip holds the full path; the box text may be a compacted form with an
                // ellipsis.
                _exporting.ExportFileName = _recentBaseName.ToolTip.ToString();

                // Returning keeps the dialog open so the name can be corrected.
                if (_exporting.Status == ExportingStatus.SyntaxError) return;  //give them a chance to fix it if they want
                // A refusal to overwrite or a read-only target keeps the dialog open; both flags
                // are cleared so the next OK starts fresh.
                if ((_exporting.Status != ExportingStatus.Ready && _fileExistsResult == MessageBoxResult.No) || _exportReadOnlyErrorThrown)
                {
                    _fileExistsResult = MessageBoxResult.None;
                    _exportReadOnlyErrorThrown = false;
                    return;
                }

                // The name is assigned again with the overwrite warning off, so a file the user
                // agreed to replace is accepted, and the setting is then restored.
                bool checkState = _exporting.WarnOverwrite;
                _exporting.WarnOverwrite = false;
                _exporting.ExportFileName = _recentBaseName.ToolTip.ToString();
                ShortenFileName(_recentBaseName.ToolTip.ToString());
                _exporting.WarnOverwrite = checkState;
            }
            // The checkbox value wins over the temporarily restored setting.
            _exporting.WarnOverwrite = _overwrite.IsChecked;
            // Tells OnClosing not to revert the export-all-frames choice.
            _okCalled = true;
            SaveExtensionsUsed();
            e.Handled = true;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Repeats the save dialog until the exporting object reports Ready or the user cancels;
        /// the dialog's own overwrite prompt is off because overwrite handling goes through the
        /// exporting object's file-exists error.
        /// </summary>
        private void Browse_OnClick(object sender, RoutedEventArgs e)
        {
            _usingBrowseDlg = true;
            _browseDlg = new SaveFileDialog();
            _browseDlg.InitialDirectory = _appInfo.DataFileInfo.DefaultDirectory;

            _browseDlg.Filter = Properties.Resources.imageFiles + " (*.jpg, *.jpeg, *.tif, *.tiff, *.gif, *.bmp, *.png)" +
                "|*.jpeg;*.jpg;*.tif;*.tiff;*.gif;*.bmp;*.png" + "|" + Properties.Resources.asciiFiles + " (*.ascii.csv)|*.ascii.csv|" + Properties.Resources.allFiles + " (*.*)|*.*";

            _browseDlg.OverwritePrompt = false;
            bool? fileNameSelected = null;
            bool masterLoop = true;
            string tempDummyForReturnValue = string.Empty;
            while (masterLoop)
            {
                fileNameSelected = _browseDlg.ShowDialog();

                if (fileNameSelected == true && _browseDlg.FileName != string.Empty)
                {

                    //get rid of the extension
                    _browseDlg.FileName = System.IO.Path.ChangeExtension(_browseDlg.FileName, null);
                    tempDummyForReturnValue = _browseDlg.FileName;

                    // If the extension-less path exists, the text after the last underscore is
                    // removed, e.g. beam_0003 becomes beam; with no underscore Substring throws
                    // and the name is left as is.
                    if (System.IO.File.Exists(tempDummyForReturnValue))
                    {
                        try
                        {
                            tempDummyForReturnValue = tempDummyForReturnValue.Substring(0, tempDummyForReturnValue.LastIndexOf('_'));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    _exporting.ExportFileName = tempDummyForReturnValue;
                    //If exporting path is now ready 
                    masterLoop = _exporting.Status == ExportingStatus.Ready ? false : true;
                }
                else
                {
                    masterLoop = false;
                }


                //If user does not wish to overwrite file
                if (_exportFileExistsErrorThrown || _exportReadOnlyErrorThrown)
                {
                    _exportFileExistsErrorThrown = false;
                    _exportReadOnlyErrorThrown = false;

                    if (_fileExistsResult == MessageBoxResult.Yes)
                    {
                        bool state = _exporting.WarnOverwrite;
                        _exporting.WarnOverwrite = false;          //have to disable it so that it will overwrite a file that already exists
                        _exporting.ExportFileName = tempDummyForReturnValue;
                        _exporting.WarnOverwrite = state;
                        masterLoop = false;
                    }
                    else
                    {
                        masterLoop = true;
                    }
                }

            }
            // Only a confirmed choice updates the box; cancelling leaves the previous name in
            // place.
            if (fileNameSelected == true && _browseDlg.FileName != string.Empty)
            {
                ShortenFileName(tempDummyForReturnValue);
                _fileNameSet = true;
                // OK may have been disabled by clearing both image kinds; a chosen name enables it
                // again.
                if (_ok.IsEnabled == false)
                {
                    _ok.IsEnabled = true;
                }
                _ok.Focus();
            }
            _usingBrowseDlg = false;
        }

        /// <summary>
        /// Ignored during construction; afterwards the start frame is clamped to the frame count,
        /// e.g. with 10 frames a value of 15 becomes 10.
        /// </summary>
        private void _startFrame_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_constructing == true) return;
            if (_startFrame.Value > _numRecords.Maximum)
            {
                _startFrame.Value = _numRecords.Maximum;
            }
        }
        /// <summary>
        /// While editing, the box shows the full path instead of the compacted one.
        /// </summary>
        private void _recentBaseName_GotFocus(object sender, RoutedEventArgs e)
        {
            _recentBaseName.Text = _recentBaseName.ToolTip.ToString();
        }
        /// <summary>
        /// Whatever was typed becomes the new full path in the ToolTip, which is the value
        /// OK_OnClick exports to.
        /// </summary>
        private void _recentBaseName_LostFocus(object sender, RoutedEventArgs e)
        {
            ShortenFileName(_recentBaseName.Text);
        }

        /// <summary>
        /// Return moves focus to OK rather than pressing it, so LostFocus stores the typed name
        /// first.
        /// </summary>
        private void _recentBaseName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                _ok.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// On the click that focuses the box, the caret goes to the end instead of the whole path
        /// being selected, unless the user dragged a selection.
        /// </summary>
        private void _recentBaseName_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_recentBaseNameHasFocus == true && _recentBaseName.SelectedText.Length == 0)
            {
                _recentBaseName.SelectionLength = 0;                                                   //keeps all the text from being highlighted  
                _recentBaseName.SelectionStart = _recentBaseName.Text.Length;                           //is going to place the cursor at the end of the text
            }
        }

        /// <summary>
        /// The flag is true only for a click made while the box was not yet focused.
        /// </summary>
        private void _recentBaseName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!_recentBaseName.IsFocused)
            {
                _recentBaseNameHasFocus = true;
                return;
            }
            else
            {
                _recentBaseNameHasFocus = false;
            }
        }

        /// <summary>
        /// The check state is flipped here and the event is marked handled, so the setting is
        /// written to the exporting object at once.
        /// </summary>
        private void _overwrite_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            _overwrite.IsChecked = !_overwrite.IsChecked;
            _exporting.WarnOverwrite = _overwrite.IsChecked;
            SetExportOverwriteToolTip();

        }

        /// <summary>
        /// Closes the file-type drop-down when focus leaves it.
        /// </summary>
        private void _types_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_types.IsPopupOpen)
            {
                _types.Popup.IsOpen = false;
            }
        }

        private void _cancel_Click(object sender, RoutedEventArgs e)
        {
            // A saved name equal to the default directory with a trailing backslash means no file
            // had been chosen, so the name is reset to empty.
            if (_mostRecentFileName == _appInfo.DataFileInfo.DefaultDirectory + "\\")
            {
                _exporting.ResetExportFileName = string.Empty;
            }
            else
            {
                _exporting.ResetExportFileName = _mostRecentFileName;
            }

        }

        #region Export File Types
        /// <summary>
        /// Each format checkbox writes its state to the exporting object right away;
        /// SaveExtensionsUsed stores them on OK.
        /// </summary>
        private void _ascii_Click(object sender, RoutedEventArgs e)
        {
            _exporting.Ascii = _ascii.IsChecked;
        }

        private void _bmp_Click(object sender, RoutedEventArgs e)
        {
            _exporting.Bmp = _bmp.IsChecked;
        }

        private void _gif_Click(object sender, RoutedEventArgs e)
        {
            _exporting.Gif = _gif.IsChecked;
        }

        private void _jpeg_Click(object sender, RoutedEventArgs e)
        {
            _exporting.Jpeg = _jpeg.IsChecked;
        }

        private void _png_Click(object sender, RoutedEventArgs e)
        {
            _exporting.Png = _png.IsChecked;
        }

        private void _tiff_Click(object sender, RoutedEventArgs e)
        {
            _exporting.Tiff = _tiff.IsChecked;
        }

        // Export Image Types 
        private void _image2D_Click(object sender, RoutedEventArgs e)
        {
            // OK and the format list are enabled only while at least one of 2D or 3D is selected.
            _image2D.IsChecked = !_image2D.IsChecked;
            Set2DSuperToolTip();
            _ok.IsEnabled = _image2D.IsChecked || _image3D.IsChecked ? true : false;
            _types.IsEnabled = _ok.IsEnabled;
            if (_image2D.IsChecked == true)
            {
                _ascii.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _ascii.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void _image3D_Click(object sender, RoutedEventArgs e)
        {
            // Same rule as the 2D handler: with neither image kind selected, nothing can be
            // exported.
            _image3D.IsChecked = !_image3D.IsChecked;
            Set3DSuperToolTip();
            _ok.IsEnabled = (_image2D.IsChecked || _image3D.IsChecked) ? true : false;
            _types.IsEnabled = _ok.IsEnabled;
        }

        #endregion

        /// <summary>
        /// Requests the opposite of the shown state; the checkbox and frame fields are updated in
        /// _erouter_ExportAllFramesChng, not here.
        /// </summary>
        private void _exportAllFrames_Click(object sender, RoutedEventArgs e)
        {
            _exporting.SaveAllExportFrames = !_exportAllFrames.IsChecked;
        }


        #endregion
        #region Methods
        /// <summary>
        /// When a saved set of extensions exists, it is used to set the format flags, keyed by the
        /// ExportingExtensions names; the checkboxes then copy the flags.
        /// </summary>
        private void InitializeFileTypes()
        {
            if (_exporting.ExtensionsUsed != null)
            {
                _exporting.Ascii = _exporting.ExtensionsUsed[ExportingExtensions.Ascii.ToString()];
                _exporting.Bmp = _exporting.ExtensionsUsed[ExportingExtensions.Bmp.ToString()];
                _exporting.Gif = _exporting.ExtensionsUsed[ExportingExtensions.Gif.ToString()];
                _exporting.Jpeg = _exporting.ExtensionsUsed[ExportingExtensions.Jpeg.ToString()];
                _exporting.Png = _exporting.ExtensionsUsed[ExportingExtensions.Png.ToString()];
                _exporting.Tiff = _exporting.ExtensionsUsed[ExportingExtensions.Tiff.ToString()];
            }

            _ascii.IsChecked = _exporting.Ascii;
            _bmp.IsChecked = _exporting.Bmp;
            _gif.IsChecked = _exporting.Gif;
            _jpeg.IsChecked = _exporting.Jpeg;
            _png.IsChecked = _exporting.Png;
            _tiff.IsChecked = _exporting.Tiff;
        }

        /// <summary>
        /// Keeps the full path in the ToolTip and shows a compacted copy sized to the current
        /// width, e.g. ActualWidth 264 allows 40 characters.
        /// </summary>
        private void ShortenFileName(string fileName)
        {
            StringBuilder TextOut = new StringBuilder(1000);

            _recentBaseName.ToolTip = fileName;
            PathCompactPathEx(TextOut, fileName, (int)(_recentBaseName.ActualWidth / 6.6), 0);
            _recentBaseName.Text = TextOut.ToString();
        }

        /// <summary>
        /// Shell path compaction: writes into pszOut a version of szPath that fits in cchMax
        /// characters including the terminator, replacing middle parts with an ellipsis.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern bool PathCompactPathEx([Out] StringBuilder pszOut, string szPath, int cchMax, int dwFlags);

        /// <summary>
        /// The tooltip describes the current state and what a click would change it to.
        /// </summary>
        private void SetExportOverwriteToolTip()
        {
            if (!_overwrite.IsChecked)
            {
                OverwriteSuperToolTip.Header = Properties.Resources.overwriteTipHeaderDisabled;
                OverwriteSuperToolTip.Content = Properties.Resources.overwriteTipContentEnable;
            }
            else
            {
                OverwriteSuperToolTip.Header = Properties.Resources.overwriteTipHeaderEnabled;
                OverwriteSuperToolTip.Content = Properties.Resources.overwriteTipContentDisable;
            }
        }
        /// <summary>
        /// Called only on OK, so format choices are remembered only for confirmed exports; skipped
        /// when there is no extension dictionary.
        /// </summary>
        private void SaveExtensionsUsed()
        {
            if (_exporting.ExtensionsUsed == null) return;
            _exporting.ExtensionsUsed[ExportingExtensions.Ascii.ToString()] = _exporting.Ascii;
            _exporting.ExtensionsUsed[ExportingExtensions.Bmp.ToString()] = _exporting.Bmp;
            _exporting.ExtensionsUsed[ExportingExtensions.Gif.ToString()] = _exporting.Gif;
            _exporting.ExtensionsUsed[ExportingExtensions.Jpeg.ToString()] = _exporting.Jpeg;
            _exporting.ExtensionsUsed[ExportingExtensions.Png.ToString()] = _exporting.Png;
            _exporting.ExtensionsUsed[ExportingExtensions.Tiff.ToString()] = _exporting.Tiff;
        }
        /// <summary>
        /// Each of these tooltip helpers picks its header from the current check state and its
        /// content from the action a click would take.
        /// </summary>
        private void Set2DSuperToolTip()
        {
            Image2DSuperToolTip.Header = _image2D.IsChecked ? Properties.Resources.image2DOn : Properties.Resources.image2DOff;
            Image2DSuperToolTip.Content = _image2D.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;
        }

        private void Set3DSuperToolTip()
        {
            Image3DSuperToolTip.Header = _image3D.IsChecked ? Properties.Resources.image3DOn : Properties.Resources.image3DOff;
            Image3DSuperToolTip.Content = _image3D.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;
        }

        private void SetWriteAllFramesToolTip()
        {
            EAFSuperToolTip.Header = _exportAllFrames.IsChecked ? Properties.Resources.exportAllOn : Properties.Resources.exportAllOff;
            EAFSuperToolTip.Content = _exportAllFrames.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;
        }
        #endregion
    }
}
