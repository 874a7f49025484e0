/*
 * A ribbon bar that lets the user choose the base file name a logger writes to, and shows the
 * logger's state and errors. The constructor gets the application info and logger from the trunk.
 * It registers a LoggerRouter whose name-change, change and error events drive the handlers here,
 * then fills the file list. A name reaches the logger in one of three ways: typing followed by
 * Enter or focus loss, choosing a list entry, or the browse dialog. Each way sets all seven logger
 * file names on a worker task. Two reset events are set once the list and the access mode have
 * been applied on the UI thread, and InitializeDone waits on both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;
using System.IO;
using Fenreria.Interfaces.Logger;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Application;
using EvsaLix.Extensions;
using DevComponents.WpfRibbon;
using Microsoft.Win32;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Events;
using Fenreria.Logger.UI.Properties;

namespace Fenreria.Logger.UI
{
    /// <summary>
    /// Interaction logic for LoggerFileSetRibbonBar.xaml
    /// </summary>
    public partial class LoggerFileSetRibbonBar : IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Set by SetFileList after the combo box has been filled on the UI thread. Nothing here
        /// resets it, so later fills leave it set. InitializeDone waits on it.
        /// </summary>
        private ManualResetEvent _fileListInited = new(false);
        /// <summary>
        /// Set the first time lRouter_LoggingChange applies the logger's access mode.
        /// InitializeDone waits on it too.
        /// </summary>
        private ManualResetEvent _logChangeInited = new(false);

        /// <summary>
        /// The last full path pushed by PushName, built as directory tag plus backslash plus typed
        /// text. It is used to skip pushing the same name twice. It starts empty, so the first
        /// non-empty push goes through.
        /// </summary>
        private string _fileName = string.Empty;
        private ILogger? _logger;
        private readonly IApplicationInfo? _applicationInfo;
        /// <summary>
        /// Copy of the logger's mode for existing files, taken in lRouter_LoggingChange. NONE is
        /// shown as the warning check box being ticked.
        /// </summary>
        private LogFileAccessMode _fileAccessMode;

        public LoggerFileSetRibbonBar(ICoreLogicTrunk trunk)
        {
            // The culture is set on the constructing thread before InitializeComponent runs, so
            // resources looked up from then on use the application's culture.
            var culture = SPGlobalization.GetGlobalization().GetCulture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            InitializeComponent();
            _applicationInfo = trunk.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());
            _logger = (ILogger?)trunk.GetInterfaceX(LoggerInterfaces.LOGGER.ToString());
            // The logger and its ISupportServerChange interface are both required, because without
            // them the bar cannot receive logger events. Construction therefore fails outright if
            // either is missing.
            if (_logger == null)
                throw new InvalidOperationException("Logging panel not able to get the logger");

            // The router turns logger callbacks into the three events handled below. It is
            // registered with the logger, and EventRefresh is then called with it.
            var lRouter = new LoggerRouter();
            lRouter.LoggingChange += lRouter_LoggingChange;
            lRouter.LoggingNameChange += lRouter_LoggingNameChange;
            lRouter.LoggingErred += lRouter_LoggingErred;
            var serverChangeVariable = _logger as ISupportServerChange;
            if (serverChangeVariable == null)
                throw new InvalidOperationException("The logger needs to support server changes");
            if (!serverChangeVariable.AddCallback(lRouter))
                throw new InvalidOperationException("LoggerRibbonBar is unable to register for logger changes");
            serverChangeVariable.EventRefresh(lRouter);
            // No setName is passed here, so the combo text starts empty.
            SetFileList(_logger);
        }

        // Shell's PathCompactPathEx (shlwapi), which Mono does not have: the path as is if it fits in
        // cchMax - 1 characters, else its start, "...", and its last part (or the start of that).
        private static bool PathCompactPathEx(StringBuilder pszOut, string szPath, int cchMax, int dwFlags)
        {
            // Example with cchMax 12, so max is 11. "C:\logs\run" (11 characters) is returned as
            // is. "C:\data\logs\run" (17 characters) has the tail "\run" (4 characters); since 4 +
            // 3 fits in 11, the result is "C:\d" + "..." + "\run". A path with no separator uses
            // the whole path as its tail.
            var max = cchMax - 1;
            var tail = szPath.Substring(Math.Max(szPath.LastIndexOfAny(new[] { '\\', '/' }), 0));
            pszOut.Clear().Append(szPath.Length <= max ? szPath
                : tail.Length + 3 <= max ? szPath.Substring(0, max - 3 - tail.Length) + "..." + tail
                : tail.Substring(0, Math.Max(max - 3, 0)) + "...");
            return true;
        }

        /// <summary>
        /// Raised when the logger's file name changes. It refills the list and, unlike the
        /// constructor's call, puts the newest entry's file name into the combo text.
        /// </summary>
        private void lRouter_LoggingNameChange(object sender)
        {
            var variable = sender as ILogger;
            if (variable == null)
                throw new InvalidOperationException("Expecting an ILogger here");

            SetFileList(variable , true);
        }

        private void SetFileList(ILogger logger, bool setName = false)
        {
            UserInterfaceTask.OnMain.Invoke(new Action(() =>
            {
                var s = logger.LogFileList;
                fileNameComboBox.Items.Clear();
                foreach (string listFile in s)
                {
                    fileNameComboBox.Items.Add(listFile);
                }

                // The first list entry is taken as the current file. With an empty list, the
                // directory stays the application's default data directory and the text stays
                // empty.
                var temp = string.Empty;
                if (s.Count > 0)
                {
                    temp = s[0];
                }

                // Inserting at Count puts the browse entry after all log files. dropDownSelection
                // treats choosing it as a request to open the save dialog.
                fileNameComboBox.Items.Insert(fileNameComboBox.Items.Count, Properties.Resources.browse);

                var dir = _applicationInfo.DataFileInfo.DefaultDirectory;
                var file = string.Empty;

                if (!string.IsNullOrEmpty(temp))
                {
                    // Example: a first entry of "D:\logs\run1" gives the directory "D:\logs" and,
                    // with setName, the combo text "run1".
                    dir = Path.GetDirectoryName(temp);

                    if (setName)
                        file = Path.GetFileName(temp);
                }

                var sb = new StringBuilder(1000);

                // cchMax is the path length plus 100, so the path always fits and the label shows
                // dir unchanged. The full directory is kept in Tag, which PushName and
                // logBrowse_Click read.
                PathCompactPathEx(sb, dir, dir.Length + 100, 0);

                dirName.Tag = dir;
                dirName.Content = sb;

                fileNameComboBox.Text = file;
                
                // Calling the focus-lost handler directly pushes a non-empty name to the logger,
                // as if the user had left the box.
                fileNameComboBox_LostFocus(null, null);
                _fileListInited.Set();
            }));
        }

        private void lRouter_LoggingErred(object sender)
        {
            var logger = sender as ILogger;
            if (logger == null)
                throw new InvalidOperationException("Expected an ILogger here");

            // Maps the logger's status to the message to show. FILE_EXISTS opens the overwrite
            // dialog instead, and any status not listed uses the default message.
            var logResult = DisplayBoxResultMessage.LogDefault;
            var warning = logger.Status;
            var custom = false;
            switch(warning)
            {
                case LogStatus.FILE_EXISTS:
                    custom = true;
                    break;
                case LogStatus.CanNotCreateFile:
                    logResult = DisplayBoxResultMessage.LogFileError;
                    break;
                case LogStatus.NO_FILE_NAME:
                    logResult = DisplayBoxResultMessage.LogNoFileName;
                    break;
                case LogStatus.INVALID_FILENAME:
                    logResult = DisplayBoxResultMessage.LogInvalidFileName;
                    break;
                case LogStatus.FILE_IN_USE:
                    logResult = DisplayBoxResultMessage.LogFileInUse;
                    break;
                case LogStatus.NoSelection:
                    logResult = DisplayBoxResultMessage.LogNoSelection;
                    break;
                default:
                    logResult = DisplayBoxResultMessage.LogDefault;
                    break;
            }
            MessageBoxResult userResponse = MessageBoxResult.None;
            var gotAnswer = new ManualResetEvent(false);

            // This runs synchronously at Send priority on the UI thread. gotAnswer is set once the
            // dialog is shown or the Yes/No box closes. The overwrite dialog is modeless, so for
            // FILE_EXISTS the wait ends as soon as it appears.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                            new ThreadStart(delegate
                            {
                                if (custom)
                                {
                                    var window = new OverWriteDlg(logger);
                                    window.Owner = Application.Current.MainWindow;
                                    window.ShowInTaskbar = false;
                                    window.Show();
                                }
                                else
                                    userResponse = ErrorDisplay.DisplayBoxResult(logResult, logger.ErrorFileName, Properties.Resources.loggingError, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                                gotAnswer.Set();
                            }));
            gotAnswer.WaitOne();
            // For an existing file, nothing more happens here: logging stays on and IssueStop is
            // not touched.
            if (warning == LogStatus.FILE_EXISTS)
                return;
            // Any other error stops logging. A named thread sets IssueStop to whether the user
            // answered Yes, while this thread calls AllowReceive and turns off every logging kind.
            var thread = new Thread(() => { _logger.IssueStop = (userResponse == MessageBoxResult.Yes); });
            thread.Name = "Stopping Data Source from Logger UI";
            thread.Start();
            _logger.AllowReceive();
            ShutEmDown();
                
        }

        /// <summary>
        /// Turns off all seven logging kinds. In this class it is called only from the error
        /// handler.
        /// </summary>
        private void ShutEmDown()
        {
            _logger.BinaryLoggingOn = false;
            _logger.NonBinaryLoggingOn = false;
            _logger.CursorLoggingOn = false;
            _logger.SummingLoggingOn = false;
            _logger.Image2DLoggingOn = false;
            _logger.Image3DLoggingOn = false;
            _logger.ResultsLoggingOn = false;
        }

        private void lRouter_LoggingChange(object sender)
        {
            var logger = sender as ILogger;
            if (logger == null)
                throw new InvalidOperationException("Expecting an ILogger here");

            // BeginInvoke queues the update without blocking the router's thread, unlike the
            // Invoke used by the error handler.
            Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                _fileAccessMode = logger.ExistingLogFileAccessMode;
                // The check box and the tip text follow the logger's mode: ticked for NONE,
                // unticked for any other mode.
                WarningOnFileExisted.IsChecked = (_fileAccessMode == LogFileAccessMode.NONE);
                if (WarningOnFileExisted.IsChecked)
                {
                    FileExistedNotificationTip.Header = Properties.Resources.FileExistedWarningTipHeaderEnabled;
                    FileExistedNotificationTip.Content = Properties.Resources.FileExistedWarningTipContentDisable;
                }
                else
                {
                    FileExistedNotificationTip.Header = Properties.Resources.FileExistedWarningTipHeaderDisabled;
                    FileExistedNotificationTip.Content = Properties.Resources.FileExistedWarningTipContentEnable;
                }

                _logChangeInited.Set();
            }));
        }

        /// <summary>
        /// Switches between NONE and OVERWRITE and writes the new mode to the logger. The tip text
        /// is updated only in lRouter_LoggingChange, not here.
        /// </summary>
        private void FileExistedWarning_Click(object sender, RoutedEventArgs e)
        {
            if (WarningOnFileExisted.IsChecked)
            {
                WarningOnFileExisted.IsChecked = false;
                _logger.ExistingLogFileAccessMode = LogFileAccessMode.OVERWRITE;
            }
            else
            {
                _logger.ExistingLogFileAccessMode = LogFileAccessMode.NONE;
                WarningOnFileExisted.IsChecked = true;
            }
        }

        public string VisibilityPersistenceString => LoggerPrivileges.LOGGER_FILESET_RIBBONBAR_PRIVILEGE.ToString();

        private async void fileNameComboBox_LostFocus(object? sender, RoutedEventArgs? e)
        {
            // Only non-empty text is pushed. The handler is async void, so callers such as
            // SetFileList do not wait for the logger update.
            if (!string.IsNullOrEmpty(fileNameComboBox.Text))
                await PushName();
        }

        private async Task PushName()
        {
            // The browse entry's label is not a file name, so it is ignored.
            if (fileNameComboBox.Text == Properties.Resources.browse)
                return;

            // Example: a Tag of "D:\logs" and the text "run2" give "D:\logs\run2". If that matches
            // the last push, nothing is sent.
            var file =dirName.Tag + @"\" +fileNameComboBox.Text;

            if (file == _fileName || _fileName == fileNameComboBox.Text)
                return;

            _fileName = file; 
            if (_fileName == string.Empty)
                return;

            // The logger's setters run on a pool thread. Each of the seven kinds gets the same
            // name from LogFileNames.FromDrive.
            await Task.Run(() =>
            {
                var name = LogFileNames.FromDrive(file);
                _logger.BinaryFileName = name;
                _logger.SummingFileName = name;
                _logger.ResultsFileName = name;
                _logger.CursorFileName = name;
                _logger.Image2DFileName = name;
                _logger.Image3DFileName = name;
                _logger.NonBinaryFileName = name;
            });
        }

        private async void fileNameComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // On Enter, an empty box refills the list and restores the current file name;
            // otherwise the typed name is pushed. Setting Handled stops further handling of the
            // key.
            if (e.Key is Key.Return or Key.Return)
            {
                if (fileNameComboBox.Text == string.Empty)
                    SetFileList(_logger, true);
                else
                    await PushName();
                e.Handled = true;
            }
        }

        private async void dropDownSelection(object sender, EventArgs e)
        {
            var cB = sender as ComboBox;
            var file = (string?)cB?.SelectedItem;
            if (file == null)
                return;

            // Choosing the current file only resets the text to that file's name part.
            if (file == _fileName)
            {
                fileNameComboBox.Text = Path.GetFileName(file);
                return;
            }

            if (file == Properties.Resources.browse)
            {
                // The selection is cleared so that choosing browse again raises this handler
                // again. The null selection this raises stops at the null check above.
                if (cB != null) cB.SelectedItem = null;
                logBrowse_Click();
                return;
            }

            // Unlike PushName, the list entry is sent unchanged, without LogFileNames.FromDrive,
            // and _fileName is not updated.
            await Task.Run(() =>
            {
                _logger.BinaryFileName = file;
                _logger.SummingFileName = file;
                _logger.ResultsFileName = file;
                _logger.CursorFileName = file;
                _logger.Image2DFileName = file;
                _logger.Image3DFileName = file;
                _logger.NonBinaryFileName = file;
            });
        }

        private async void logBrowse_Click()
        {
            var dlg = new SaveFileDialog
            {
                OverwritePrompt = false,
                Filter = Properties.Resources.allFiles + @" (*.*)|*.*"
            };

            // If the directory in Tag no longer exists, the default data directory is used as the
            // dialog's starting folder.
            if (!Directory.Exists(dirName.Tag.ToString()))
                dirName.Tag = _applicationInfo.DataFileInfo.DefaultDirectory;
            
            dlg.InitialDirectory = dirName.Tag.ToString();

            // ShowDialog returns bool?, and only true, meaning the user confirmed, continues.
            var result = dlg.ShowDialog();
            if (result != true)
                return;

            if (dlg.FileName == string.Empty)
                return;

            // Extensions are stripped before the name is sent to all seven kinds. As in
            // dropDownSelection, _fileName is left unchanged.
            var fullName = LogFileNames.WithoutExtensions(dlg.FileName);

            fileNameComboBox.Text = Path.GetFileName(fullName);

            await Task.Run(() =>
            {
                _logger.BinaryFileName = fullName;
                _logger.SummingFileName = fullName;
                _logger.ResultsFileName = fullName;
                _logger.CursorFileName = fullName;
                _logger.Image2DFileName = fullName;
                _logger.Image3DFileName = fullName;
                _logger.NonBinaryFileName = fullName;
            });
        }
        public void InitializeDone()
        {
            // Each wait is capped at ten seconds and its result is ignored, so initialisation
            // carries on even if a signal never arrives.
            _fileListInited.WaitOne(10000);
            _logChangeInited.WaitOne(10000);
        }
    }
}
