namespace Fenreria.BeamGage.UI
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using EvsaLix.Application;
    using EvsaLix.Extensions;
    using Microsoft.Win32;
    using Fenreria.Controls;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.Exporting;
    using Fenreria.Interfaces.Logger;
    using Fenreria.Shared;
    using Fenreria.Shared.UI;
    using Fenreria.TreePattern.Interfaces;

    /// <summary>
    /// Dialog used handling exports.
    /// </summary>
    public partial class ExportDialog : Window
    {
        /// <summary>
        /// The exporting interface.
        /// </summary>
        private IExporting _exporting;

        /// <summary>
        /// The export event router.
        /// </summary>
        private ExportRouter _erouter;

        /// <summary>
        /// The mostRecentFileName.
        /// </summary>
        private string _mostRecentFileName = string.Empty;

        /// <summary>
        /// The application information interface.
        /// </summary>
        private IApplicationInfo _appInfo;

        /// <summary>
        /// The browse dialog.
        /// </summary>
        private SaveFileDialog _browseDlg;

        /// <summary>
        /// The file exists result.
        /// </summary>
        private MessageBoxResult _fileExistsResult;

        /// <summary>
        /// The _constructing
        /// </summary>
        private bool _constructing = true;

        /// <summary>
        /// The _current frame
        /// </summary>
        private int _currentFrame = 1;

        /// <summary>
        /// The export file exists error thrown
        /// </summary>
        private bool _exportFileExistsErrorThrown;

        /// <summary>
        /// The export read only error thrown
        /// </summary>
        private bool _exportReadOnlyErrorThrown;

        /// <summary>
        /// The _file name set
        /// </summary>
        private bool _fileNameSet;

        /// <summary>
        /// The _using browse dialog
        /// </summary>
        private bool _usingBrowseDlg;

        /// <summary>
        /// The save all frames orig
        /// </summary>
        private bool _saveAllFramesOrig;

        /// <summary>
        /// The _recent base name has focus
        /// </summary>
        private bool _recentBaseNameHasFocus;

        /// <summary>
        /// The OK button clicked
        /// </summary>
        private bool _okCalled;

        /// <summary>
        /// The file type extensions in use.
        /// </summary>
        private Dictionary<string, bool> _fileExtensionsInUse = new Dictionary<string, bool>();

        /// <summary>
        /// Path compact.
        /// </summary>
        /// <param name="pszOut">String name.</param>
        /// <param name="szPath">File path name.</param>
        /// <param name="cchMax">Integer max.</param>
        /// <param name="dwFlags">Integer flags.</param>
        /// <returns><c>true</c> if completed; otherwise <c>false</c>.</returns>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        private static extern bool PathCompactPathEx([Out] StringBuilder pszOut, string szPath, int cchMax, int dwFlags);

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportDialog"/> class.
        /// </summary>
        /// <param name="exporting">Exporting interface.</param>
        /// <param name="appInfo">Application info interface.</param>
        /// <param name="MaxFrames">Maximum number of frames.</param>
        /// <param name="fbSlot">Current frame number.</param>
        public ExportDialog(IExporting exporting, IApplicationInfo appInfo, int MaxFrames, int fbSlot)
        {
            // Set before any resource string is read, including the tooltip texts set below.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            this.InitializeComponent();

            this._exporting = exporting;

            this._erouter = new ExportRouter();
            this._erouter.ErrorExportFileExists += new Void_Object(this._erouter_ErrorExportFileExists);
            this._erouter.ErrorExportBaseName += new Void_Object(this._erouter_ErrorExportBaseName);
            this._erouter.ErrorExportReadOnly += new Void_Object(this._erouter_ErrorExportReadOnly);
            this._erouter.ExportAllFramesChange += new Void_Object(this._erouter_ExportAllFramesChng);

            // Errors and all-frames changes arrive only through the router, so the dialog cannot
            // work without this registration.
            if (!this._exporting.AddCallback(this._erouter))
            {
                throw new Exception("Exporting Dialog was unable to register for Exporting events");
            }

            this._image2D.IsChecked = this._exporting.Export2D;
            this._ascii.Visibility = this._image2D.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            this._image3D.IsChecked = this._exporting.Export3D;

            this.Set2DSuperToolTip();
            this.Set3DSuperToolTip();

            this._appInfo = appInfo;
            this._mostRecentFileName = this._appInfo.DataFileInfo.DefaultDirectory;

            // A stored export name takes precedence over the default directory.
            if (this._exporting.ExportFileName != string.Empty)
            {
                this._mostRecentFileName = this._exporting.ExportFileName;
            }

            StringBuilder sb = new StringBuilder(1000);

            // ActualWidth is still zero before layout, so MinWidth sets the budget here; about 6.6
            // pixels per character, e.g. 300 / 6.6 = 45.45, cut to 45 characters.
            PathCompactPathEx(sb, this._mostRecentFileName, (int)(this._recentBaseName.MinWidth / 6.6), 0);

            this._recentBaseName.Text = sb.ToString();
            // ToolTip always holds the full path and Text only the compacted form; every later
            // read of the real name (validation, OK, focus) uses ToolTip.
            this._recentBaseName.ToolTip = this._mostRecentFileName;

            this._startFrame.Value = fbSlot;
            // Kept so clearing All Frames can return the start frame to this slot.
            this._currentFrame = fbSlot;

            this._numRecords.Value = 1;
            // This maximum is also the upper bound _startFrame_ValueChanged uses for the start
            // frame.
            this._numRecords.Maximum = MaxFrames;

            this._overwrite.IsChecked = this._exporting.ExistingLogFileAccessMode == LogFileAccessMode.OVERWRITE;
            this.SetExportOverwriteToolTip();

            this.InitializeFileTypes();
            // Validates the full path held in ToolTip, not the compacted text.
            this._fileNameSet = CheckIsValidFilePath(this._recentBaseName.ToolTip.ToString());

            this._ok.IsEnabled = this._fileNameSet && (this._image3D.IsChecked || this._image2D.IsChecked);

            // Must run before _constructing is cleared: _erouter_ExportAllFramesChng records
            // _saveAllFramesOrig only while _constructing is true.
            this._exporting.EventRefresh(this._erouter);

            this._constructing = false;
        }

        /// <summary>
        /// Called when file exists.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        private void _erouter_ErrorExportFileExists(object sender)
        {
            // Without an application no prompt is shown and _fileExistsResult keeps its previous
            // value.
            if (Application.Current != null)
            {
                this._fileExistsResult = ErrorDisplay.DisplayBoxResult(
                                                 DisplayBoxResultMessage.ImageBaseFile,
                                                 (sender as IExporting).StatusMessage,
                                                 Properties.Resources.exportFileExists,
                                                 MessageBoxButton.YesNo,
                                                 MessageBoxImage.Question);
            }

            // While the browse dialog is open the flag is set for either answer, so the browse
            // loop can read _fileExistsResult and accept a Yes; otherwise only No sets it.
            if (this._fileExistsResult == MessageBoxResult.No || this._usingBrowseDlg)
            {
                this._exportFileExistsErrorThrown = true;
            }
        }

        /// <summary>
        /// Called when [error export base name].
        /// </summary>
        /// <param name="sender">Object sender.</param>
        private void _erouter_ErrorExportBaseName(object sender)
        {
            if (Application.Current != null)
            {
                ErrorDisplay.DisplayBox(
                       DisplayBoxMessage.ExportingBadFile,
                       this._recentBaseName.Text,
                       Properties.Resources.exportFileError,
                       MessageBoxButton.OK,
                       MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Called when file is readonly.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        private void _erouter_ErrorExportReadOnly(object sender)
        {
            MessageBoxResult reply = MessageBoxResult.OK;

            if (Application.Current != null)
            {
                reply = ErrorDisplay.DisplayBoxResult(
                    DisplayBoxResultMessage.ImageBaseFileReadOnly,
                    (sender as IExporting).StatusMessage,
                    Properties.Resources.exportFileReadOnly,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }

            // Set even when no box is shown; OK_OnClick and the browse loop clear it.
            this._exportReadOnlyErrorThrown = true;
        }

        /// <summary>
        /// Called when [export all frames change].
        /// </summary>
        /// <param name="sender">Object sender.</param>
        private void _erouter_ExportAllFramesChng(object sender)
        {
            // Any other sender is rejected, since SaveAllExportFrames is read from it.
            if (!(sender is IExporting))
            {
                throw new InvalidOperationException("Expecting an " + nameof(IExporting) + " here");
            }

            IExporting export = sender as IExporting;

            UserInterfaceTask.OnMain.Invoke(() =>
            {
                // Only the value seen during construction counts as the original to restore on
                // cancel.
                if (this._constructing)
                {
                    this._saveAllFramesOrig = export.SaveAllExportFrames;
                }

                this._exportAllFrames.IsChecked = export.SaveAllExportFrames;

                // All Frames covers frame 1 through the maximum; cleared, it goes back to the
                // current frame and one frame.
                if (this._exportAllFrames.IsChecked)
                {
                    this._startFrame.Value = 1;
                    this._numRecords.Value = this._numRecords.Maximum;
                }
                else
                {
                    this._startFrame.Value = this._currentFrame;
                    this._numRecords.Value = 1;
                }

                this._numRecords.IsEnabled = !this._exportAllFrames.IsChecked;
                this._startFrame.IsEnabled = !this._exportAllFrames.IsChecked;

                this.SetWriteAllFramesToolTip();
            });
        }

        /// <summary>
        /// Raises the <see cref="E:Closing" /> event.
        /// </summary>
        /// <param name="e">Cancel event data.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Any close other than OK (Cancel, Escape, title bar) puts back the all-frames setting
            // captured at construction, because _exportAllFrames_Click writes it to _exporting at
            // once.
            if (!this._okCalled)
            {
                this._exporting.SaveAllExportFrames = this._saveAllFramesOrig;
            }

            // Pairs with AddCallback in the constructor on every close path.
            this._exporting.RemoveCallback(this._erouter);
            base.OnClosing(e);
        }

        /// <summary>
        /// Called when the OK button.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Routed event data.</param>
        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            // These are pushed before the status checks below, which read the state left by
            // assigning ExportFileName.
            this._exporting.Export2D = this._image2D.IsChecked;
            this._exporting.Export3D = this._image3D.IsChecked;

            this._exporting.ExportFileName = this._recentBaseName.ToolTip.ToString();

            if (this._exporting.Status == ExportingStatus.Running)
            {
                return;
            }

            // The user declined to overwrite or the file is read-only: both flags are reset so the
            // next attempt starts fresh, and the dialog stays open.
            if ((this._exporting.Status != ExportingStatus.Ready && this._fileExistsResult == MessageBoxResult.No) || this._exportReadOnlyErrorThrown)
            {
                this._fileExistsResult = MessageBoxResult.None;
                this._exportReadOnlyErrorThrown = false;
                return;
            }

            // The name is assigned again with UseExistingLog, the same sequence the browse loop
            // uses after a Yes, and the previous mode is put back afterwards.
            LogFileAccessMode lfa = this._exporting.ExistingLogFileAccessMode;
            this._exporting.ExistingLogFileAccessMode = LogFileAccessMode.APPEND;
            this._exporting.ExportFileName = this._recentBaseName.ToolTip.ToString();
            this.ShortenFileName(this._recentBaseName.ToolTip.ToString());
            this._exporting.ExistingLogFileAccessMode = lfa;

            // The overwrite button decides the final access mode.
            this._exporting.ExistingLogFileAccessMode = this._overwrite.IsChecked ? LogFileAccessMode.OVERWRITE : LogFileAccessMode.APPEND;

            // Set before Close so OnClosing does not restore the original all-frames setting.
            this._okCalled = true;

            // Needs ExtensionsUsed to be non-null with all six keys.
            this.SaveExtensionsUsed();

            e.Handled = true;

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Called when the Browse button is clicked.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Routed event data.</param>
        private void Browse_OnClick(object sender, RoutedEventArgs e)
        {
            // Changes how _erouter_ErrorExportFileExists sets its flag; cleared again at the end
            // of this method.
            this._usingBrowseDlg = true;

            // OverwritePrompt is off because the export's own file-exists event asks instead.
            this._browseDlg = new SaveFileDialog()
            {
                InitialDirectory = this._appInfo.DataFileInfo.DefaultDirectory,
                Filter = Properties.Resources.imageFiles + " (*.jpg, *.jpeg, *.tif, *.tiff, *.gif, *.bmp, *.png)|*.jpeg;*.jpg;*.tif;*.tiff;*.gif;*.bmp;*.png|" +
                Properties.Resources.asciiFiles + " (*.ascii.csv)|*.ascii.csv|" + Properties.Resources.allFiles + " (*.*)|*.*",
                OverwritePrompt = false,
            };

            bool? result = false;
            bool loop = true;
            string fileName = string.Empty;

            // Shows the dialog again until the name leaves the export Idle, the user cancels, or
            // the user confirms overwriting.
            while (loop)
            {
                result = this._browseDlg.ShowDialog();

                if (result == true && this._browseDlg.FileName != string.Empty)
                {
                    // Only the text after the last dot is removed, e.g. "beam.png" becomes "beam"
                    // and "beam.ascii.csv" becomes "beam.ascii".
                    int extensionIndex = this._browseDlg.FileName.LastIndexOf(".");
                    if (extensionIndex >= 0)
                    {
                        this._browseDlg.FileName = this._browseDlg.FileName.Substring(0, extensionIndex);
                    }

                    fileName = this._browseDlg.FileName;

                    // A file with the extensionless name exists, so a trailing "_..." part is
                    // dropped, e.g. "beam_0001" becomes "beam". With no '_' Substring throws on
                    // -1, the catch swallows it and the name stays as it is.
                    if (File.Exists(fileName))
                    {
                        try
                        {
                            fileName = fileName.Substring(0, fileName.LastIndexOf('_'));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    this._exporting.ExportFileName = fileName;
                    loop = !(this._exporting.Status == ExportingStatus.Ready);
                }
                else
                {
                    loop = false;
                }

                // Both flags are consumed on every pass; a Yes re-assigns the name under
                // UseExistingLog and ends the loop, any other outcome asks for another name.
                if (this._exportFileExistsErrorThrown || this._exportReadOnlyErrorThrown)
                {
                    this._exportFileExistsErrorThrown = false;
                    this._exportReadOnlyErrorThrown = false;

                    if (this._fileExistsResult == MessageBoxResult.Yes)
                    {
                        LogFileAccessMode lfa = this._exporting.ExistingLogFileAccessMode;
                        this._exporting.ExistingLogFileAccessMode = LogFileAccessMode.APPEND;
                        this._exporting.ExportFileName = fileName;
                        this._exporting.ExistingLogFileAccessMode = lfa;
                        loop = false;
                    }
                    else
                    {
                        loop = true;
                    }
                }
            }

            // Uses the outcome of the last dialog shown; a cancelled browse leaves the text box
            // and OK unchanged.
            if (result == true && this._browseDlg.FileName != string.Empty)
            {
                this.ShortenFileName(fileName);
                this._fileNameSet = true;

                // Browsing only ever enables OK, and still needs 2D or 3D.
                if (!this._ok.IsEnabled)
                {
                    this._ok.IsEnabled = this._image3D.IsChecked || this._image2D.IsChecked;
                }

                this._ok.Focus();
            }

            this._usingBrowseDlg = false;
        }

        /// <summary>
        /// Called when [start frame value changed].
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Routed event data.</param>
        private void _startFrame_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (this._constructing)
            {
                return;
            }

            // Skipped while constructing because the start frame is set before
            // _numRecords.Maximum, so clamping then would test against the default maximum instead
            // of the frame count.
            if (this._startFrame.Value > this._numRecords.Maximum)
            {
                this._startFrame.Value = this._numRecords.Maximum;
            }
        }

        /// <summary>
        /// Called when the Base Name gets focus.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Routed event data.</param>
        private void _recentBaseName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Shows the full path while editing.
            this._recentBaseName.Text = this._recentBaseName.ToolTip.ToString();
        }

        /// <summary>
        /// Called when the Base Name looses focus.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Routed event data.</param>
        private void _recentBaseName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Whatever was typed becomes the full path in ToolTip and is compacted again for
            // display.
            this.ShortenFileName(this._recentBaseName.Text);

            this._fileNameSet = CheckIsValidFilePath(this._recentBaseName.ToolTip.ToString());

            this._ok.IsEnabled = this._fileNameSet && (this._image3D.IsChecked || this._image2D.IsChecked);
            // The file type list is enabled only when OK is.
            this._types.IsEnabled = this._ok.IsEnabled;

            this._recentBaseNameHasFocus = false;
        }

        /// <summary>
        /// Called when the a key down is detected in the Base Name.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Key event data.</param>
        private void _recentBaseName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                // Enter moves focus to OK, which runs LostFocus validation and compaction; it does
                // not press OK.
                this._ok.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when the Base Name has a mouse up.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Mouse event data.</param>
        private void _recentBaseName_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A first click into the unfocused box puts the caret at the end, since the click
            // position refers to the compacted text that GotFocus has swapped for the full path; a
            // drag selection is kept.
            if (this._recentBaseNameHasFocus && this._recentBaseName.SelectedText.Length == 0)
            {
                this._recentBaseName.Select(this._recentBaseName.Text.Length, 0);
            }

            this._recentBaseNameHasFocus = false;
            // Capture is released on every mouse-up, whether or not this box took it.
            Mouse.Capture(null);
        }

        /// <summary>
        /// Called when the Base Name has a mouse down.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Mouse event data.</param>
        private void _recentBaseName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this._recentBaseName.IsFocused && this._recentBaseName.IsMouseOver)
            {
                // Capture lets the matching mouse-up reach this box; it is released on mouse-up.
                Mouse.Capture(this._recentBaseName);
                this._recentBaseNameHasFocus = true;
            }
            else
            {
                this._recentBaseNameHasFocus = false;
            }
        }

        /// <summary>
        /// Called when overwrite check button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _overwrite_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // The button's check state is toggled by this handler, and the access mode is written
            // to _exporting at once.
            this._overwrite.IsChecked = !this._overwrite.IsChecked;
            this._exporting.ExistingLogFileAccessMode = this._overwrite.IsChecked ? LogFileAccessMode.OVERWRITE : LogFileAccessMode.APPEND;
            this.SetExportOverwriteToolTip();
        }

        /// <summary>
        /// Called when the types dropdown loses focus.
        /// </summary>
        /// <param name="sender">Object sender.</param>
        /// <param name="e">Event data.</param>
        private void _types_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this._types.IsPopupOpen)
            {
                this._types.Popup.IsOpen = false;
            }
        }

        /// <summary>
        /// Called when Cancel button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _cancel_Click(object sender, RoutedEventArgs e)
        {
            // A most recent name equal to the default directory plus a backslash counts as no name
            // chosen, so the export name is reset to empty.
            if (this._mostRecentFileName == this._appInfo.DataFileInfo.DefaultDirectory + "\\")
            {
                this._exporting.ResetExportFileName = string.Empty;
            }
            else
            {
                this._exporting.ResetExportFileName = this._mostRecentFileName;
            }
        }

        /// <summary>
        /// Called when Ascii check button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _ascii_Click(object sender, RoutedEventArgs e)
        {
            // Format choices go to _exporting at once; they are remembered for the next export
            // only on OK.
            this._exporting.Ascii = this._ascii.IsChecked;
        }

        /// <summary>
        /// Called when Bmp check button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _bmp_Click(object sender, RoutedEventArgs e)
        {
            this._exporting.Bmp = this._bmp.IsChecked;
        }

        /// <summary>
        /// Called when Gif button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _gif_Click(object sender, RoutedEventArgs e)
        {
            this._exporting.Gif = this._gif.IsChecked;
        }

        /// <summary>
        /// Called when Jpeg button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _jpeg_Click(object sender, RoutedEventArgs e)
        {
            this._exporting.Jpeg = this._jpeg.IsChecked;
        }

        /// <summary>
        /// Called when PNG button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _png_Click(object sender, RoutedEventArgs e)
        {
            this._exporting.Png = this._png.IsChecked;
        }

        /// <summary>
        /// Called when Tiff button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _tiff_Click(object sender, RoutedEventArgs e)
        {
            this._exporting.Tiff = this._tiff.IsChecked;
        }

        /// <summary>
        /// Called when image 2D button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _image2D_Click(object sender, RoutedEventArgs e)
        {
            this._image2D.IsChecked = !this._image2D.IsChecked;
            this.Set2DSuperToolTip();
            // OK needs a valid name and at least one of 2D or 3D; 2D and 3D reach _exporting only
            // on OK.
            this._ok.IsEnabled = this._fileNameSet && (this._image2D.IsChecked || this._image3D.IsChecked);

            this._types.IsEnabled = this._ok.IsEnabled;

            if (this._image2D.IsChecked)
            {
                this._ascii.Visibility = Visibility.Visible;
            }
            else
            {
                this._ascii.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Called when image 3D button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _image3D_Click(object sender, RoutedEventArgs e)
        {
            this._image3D.IsChecked = !this._image3D.IsChecked;
            this.Set3DSuperToolTip();

            this._ok.IsEnabled = this._fileNameSet && (this._image2D.IsChecked || this._image3D.IsChecked);
            this._types.IsEnabled = this._ok.IsEnabled;
        }

        /// <summary>
        /// Called when export all frames button is clicked.
        /// </summary>
        /// <param name="sender">Objects sender.</param>
        /// <param name="e">Event data.</param>
        private void _exportAllFrames_Click(object sender, RoutedEventArgs e)
        {
            // Writes the inverse of the current state to _exporting; the button's check state and
            // the frame fields are set by _erouter_ExportAllFramesChng from the exporting value.
            this._exporting.SaveAllExportFrames = !this._exportAllFrames.IsChecked;
        }

        /// <summary>
        /// Sets up the type button check marks
        /// </summary>
        private void InitializeFileTypes()
        {
            // get the extensions last used before bringing up the dialog
            if (this._exporting.ExtensionsUsed != null)
            {
                // The remembered choices override the current format flags; all six keys must be
                // present.
                this._exporting.Ascii = this._exporting.ExtensionsUsed["ASCII"];
                this._exporting.Bmp = this._exporting.ExtensionsUsed["BMP"];
                this._exporting.Gif = this._exporting.ExtensionsUsed["GIF"];
                this._exporting.Jpeg = this._exporting.ExtensionsUsed["JPEG"];
                this._exporting.Png = this._exporting.ExtensionsUsed["PNG"];
                this._exporting.Tiff = this._exporting.ExtensionsUsed["TIFF"];
            }

            this._ascii.IsChecked = this._exporting.Ascii;
            this._bmp.IsChecked = this._exporting.Bmp;
            this._gif.IsChecked = this._exporting.Gif;
            this._jpeg.IsChecked = this._exporting.Jpeg;
            this._png.IsChecked = this._exporting.Png;
            this._tiff.IsChecked = this._exporting.Tiff;
        }

        /// <summary>
        /// Shortens the length of a long file name
        /// </summary>
        /// <param name="fileName">The complete file path.</param>
        private void ShortenFileName(string fileName)
        {
            StringBuilder sbuild = new StringBuilder(1000);
            // Keeps the ToolTip/Text pair in step: full path in ToolTip, compacted text sized to
            // the laid-out width, e.g. 330 / 6.6 = 50 characters.
            this._recentBaseName.ToolTip = fileName;
            PathCompactPathEx(sbuild, fileName, (int)(this._recentBaseName.ActualWidth / 6.6), 0);
            this._recentBaseName.Text = sbuild.ToString();
        }

        /// <summary>
        /// Changes the tooltip content based on overwrite's state
        /// </summary>
        private void SetExportOverwriteToolTip()
        {
            if (!this._overwrite.IsChecked)
            {
                this.OverwriteSuperToolTip.Header = Properties.Resources.overwriteTipHeaderDisabled;
                this.OverwriteSuperToolTip.Content = Properties.Resources.overwriteTipContentEnable;
            }
            else
            {
                this.OverwriteSuperToolTip.Header = Properties.Resources.overwriteTipHeaderEnabled;
                this.OverwriteSuperToolTip.Content = Properties.Resources.overwriteTipContentDisable;
            }
        }

        /// <summary>
        /// Saves the extensions that have been used.
        /// </summary>
        private void SaveExtensionsUsed()
        {
            this._exporting.ExtensionsUsed["ASCII"] = this._exporting.Ascii;
            this._exporting.ExtensionsUsed["BMP"] = this._exporting.Bmp;
            this._exporting.ExtensionsUsed["GIF"] = this._exporting.Gif;
            this._exporting.ExtensionsUsed["JPEG"] = this._exporting.Jpeg;
            this._exporting.ExtensionsUsed["PNG"] = this._exporting.Png;
            this._exporting.ExtensionsUsed["TIFF"] = this._exporting.Tiff;
        }

        /// <summary>
        /// Sets the tooltip content for the image 2D button
        /// </summary>
        private void Set2DSuperToolTip()
        {
            this.Image2DSuperToolTip.Header = this._image2D.IsChecked ? Properties.Resources.image2DOn : Properties.Resources.image2DOff;
            this.Image2DSuperToolTip.Content = this._image2D.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;
        }

        /// <summary>
        /// Sets the tooltip content for the image 3D button
        /// </summary>
        private void Set3DSuperToolTip()
        {
            this.Image3DSuperToolTip.Header = this._image3D.IsChecked ? Properties.Resources.image3DOn : Properties.Resources.image3DOff;
            this.Image3DSuperToolTip.Content = this._image3D.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;
        }

        /// <summary>
        /// Sets the tooltip content for the write all frames button
        /// </summary>
        private void SetWriteAllFramesToolTip()
        {
            this.EAFSuperToolTip.Header = this._exportAllFrames.IsChecked ? Properties.Resources.exportAllOn : Properties.Resources.exportAllOff;
            this.EAFSuperToolTip.Content = this._exportAllFrames.IsChecked ? Properties.Resources.click_disable : Properties.Resources.click_enable;
        }

        /// <summary>
        /// Returns whether or not the path string exists as a valid directory
        /// </summary>
        /// <param name="path">Path of directory path</param>
        /// <returns> true if exists, false o.w.</returns>
        private bool CheckDirectoryExists(string path)
        {
            DirectoryInfo dinfo = null;
            try
            {
                // A malformed path makes the DirectoryInfo constructor throw, which counts as not
                // existing.
                dinfo = new DirectoryInfo(path);
            }
            catch (Exception)
            {
                return false;
            }

            return dinfo.Exists;
        }

        /// <summary>
        /// Checks whether or not the file name contains only allowed characters
        /// </summary>
        /// <param name="fileName">file name, which includes its directory</param>
        /// <returns> true if valid, false o.w.</returns>
        private bool CheckIsValidFilePath(string fileName)
        {
            if (fileName == string.Empty)
            {
                return false;
            }

            if (fileName.IndexOfAny(Path.GetInvalidPathChars()) < 0)
            {
                // The base name must name a file, so an existing directory is rejected.
                if (this.CheckDirectoryExists(fileName))
                {
                    return false;
                }

                int splitIndex = fileName.LastIndexOf(Path.DirectorySeparatorChar);
                // A name with no directory part, e.g. "beam", is rejected.
                if (splitIndex < 0)
                {
                    return false;
                }

                string baseDir = fileName.Substring(0, splitIndex);
                string justFile = fileName.Substring(splitIndex + 1);

                // Valid only when the parent directory exists and the file part has no invalid
                // file name characters, e.g. "C:\Data\beam" with C:\Data present.
                return this.CheckDirectoryExists(baseDir) && justFile.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
            }
            else
            {
                return false;
            }
        }
    }
}
