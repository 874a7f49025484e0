/*
 * Shows and edits the file console's playback-file settings: whether this panel is visible, which
 * file is played, the start record and the number of records. Router callbacks registered with the
 * trunk read each value from the remote interface on the calling thread, then queue the matching
 * UI update on the dispatcher and set a ManualResetEvent, which InitializeDone waits on. User
 * edits go the other way: spin edits and drop-down choices write to IPlaybackFile, and visibility
 * changes are sent to IFileConsoleAccess on a worker thread. The recent-file list is shared by the
 * name-change, file-not-found and browse paths, and its first entry is treated as the current
 * file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using EvsaLix.Application;
using DevComponents.WpfRibbon;
using Microsoft.Win32;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Source.FileConsole.UI.Properties;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.FileConsole.UI
{
    /// <summary>
    /// Interaction logic for PlaybackFileVC.xaml
    /// </summary>
    public partial class PlaybackFileVC : RibbonBar, IVisibilityPersistence, IInitialized
    {
        // Data server interfaces
        private IConsumer _consumer = null;
        /// <summary>
        /// Recent playback file paths. It starts empty and is replaced by the player's list on
        /// every file-name change, so entry 0 is the current file and the drop-down items are built
        /// in the same order.
        /// </summary>
        private IList _recentList = null;
        private PlaybackFileRouter _pbfRouter = new PlaybackFileRouter();
        private FileConsoleAccessRouter _accessRouter = new FileConsoleAccessRouter();
        /// <summary>
        /// True only while a server-driven visibility change is being applied on the UI thread, so
        /// PlaybackFileVC_IsVisibleChanged does not send that change back to the server.
        /// </summary>
        private bool _visibilityFiredByServer = false;
        /// <summary>
        /// Set when the server reports that no file name is set. Browse_Click clears it on either
        /// outcome and aborts the run when the dialog is cancelled.
        /// </summary>
        private bool _noFileFired;
        private IPlaybackFile _pbFile;
        private IFileConsoleAccess _fcAccess;
        /// <summary>
        /// True only while InitializeComponent runs, so the spin ValueChanged handlers ignore the
        /// values that come from the XAML.
        /// </summary>
        private bool _initializing;
        private IApplicationInfo _appInfo;
        /// <summary>
        /// Initial folder for the open dialog. Browse_Click recomputes it each time it runs.
        /// </summary>
        private string _defaultDir = string.Empty;

        /// <summary>
        /// Each event is set once the first server value of its kind has been applied to the UI.
        /// None is ever reset, so InitializeDone only waits for that first round.
        /// </summary>
        private ManualResetEvent _playbackFileOnEvent = new ManualResetEvent(false);
        private ManualResetEvent _playbackFileNameEvent = new ManualResetEvent(false);
        private ManualResetEvent _startRecordEvent = new ManualResetEvent(false);
        private ManualResetEvent _numberOfRecordsEvent = new ManualResetEvent(false);

        public PlaybackFileVC(ICoreLogicTrunk trunk)
        {
            // The culture is set before InitializeComponent so the resource strings loaded by the
            // XAML use it.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            _initializing = true;
            InitializeComponent();
            _initializing = false;

            // All three interfaces are fetched once here and reused by every handler below.
            _consumer = (IConsumer)trunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString());
            _pbFile = (IPlaybackFile)trunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString());
            _fcAccess = (IFileConsoleAccess)trunk.GetInterfaceX(FileConsoleInterfaces.FILECONSOLE_ACCESS.ToString());
            // The panel starts hidden. This happens before IsVisibleChanged is subscribed, so the
            // initial state is not sent to the server; the server's PlaybackFileOn value then
            // decides visibility.
            Visibility = Visibility.Hidden;
            IsVisibleChanged += PlaybackFileVC_IsVisibleChanged;

            _recentList = new List<string>();
            // The handlers are attached before AddCallback and EventRefresh, so no event raised
            // during registration or refresh finds the routers without handlers.
            _accessRouter.PlaybackFileOnChange += _fileConsoleRouter_PlaybackFileOnChange;
            _pbfRouter.PlaybackFileNameChange += _fileConsoleRouter_PlaybackFileNameChange;
            _pbfRouter.StartRecordChange += _fileConsoleRouter_StartRecordChange;
            _pbfRouter.NumberOfRecordsChange += _fileConsoleRouter_NumberOfRecordsChange;
            _pbfRouter.NoFileName += _pbFileRouter_NoFileName;
            _pbfRouter.FileNotFoundChange += _pbfRouter_FileNotFoundChange;
            trunk.AddCallback(_accessRouter);
            trunk.EventRefresh(_accessRouter);
            trunk.AddCallback(_pbfRouter);
            trunk.EventRefresh(_pbfRouter);
            // Supplies the default data directory used when no recent file exists, plus the
            // extension and display name for the dialog filter.
            _appInfo = trunk.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());
            _defaultDir = _appInfo.DataFileInfo.DefaultDirectory;
        }

        /// <summary>
        /// Handles a file the server could not find. It shows an error, clears the drop-down text
        /// if it shows that file, removes the entry and resets NumberOfRecords to 1. The
        /// _recentList removal runs at once on the callback thread, while the UI work is queued to
        /// run later.
        /// </summary>
        private void _pbfRouter_FileNotFoundChange(object sender)
        {
            if (sender is IPlaybackFile == false)
                throw new InvalidOperationException("Expecting an IPlaybackFile");

            // The failed name is read on the callback thread so the queued delegate captures a
            // plain string instead of calling the remote object.
            var fileName = (sender as IPlaybackFile).FailedFileName;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(delegate
            {
                ErrorDisplay.DisplayBox(DisplayBoxMessage.NoFileFound, fileName, "File Not Found", MessageBoxButton.OK, MessageBoxImage.Hand);

                // The drop-down text holds only the file-name part, for example a path ending in
                // run1.dat shows as run1.dat, so the comparison uses Path.GetFileName.
                if (_playBackFileDropDown.Text == System.IO.Path.GetFileName(fileName))
                {
                    _playBackFileDropDown.Text = string.Empty;
                }
                _playBackFileDropDown.Items.Remove(fileName);
                _pbFile.NumberOfRecords = 1;
            }));
            _recentList.Remove(fileName);
        }

        /// <summary>
        /// Called when the server needs a file but has none. The browse dialog opens from this
        /// callback thread, and a cancelled dialog aborts the run.
        /// </summary>
        private void _pbFileRouter_NoFileName(object sender)
        {
            _noFileFired = true; // No other reason to do this
            var dialog = Browse_Click(sender, null);
            if (!dialog)
            {
                _pbFile.AbortRun();
            }
        }

        /// <summary>
        /// Applies the server's PlaybackFileOn value. If the read fails, the error goes to
        /// CoreErrorHandler, the UI is left unchanged and _playbackFileOnEvent stays unset.
        /// </summary>
        private void _fileConsoleRouter_PlaybackFileOnChange(object sender)
        {
            var cAccess = sender as IFileConsoleAccess;
            if (cAccess == null)
                throw new ArgumentException("IFileConsoleAccess Expected!");
            bool playbackFileOn;
            try
            {
                playbackFileOn = cAccess.PlaybackFileOn;
            }
            catch (Exception error)
            {
                _consumer.CoreErrorHandler(error);
                return;
            }
            Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                // The flag brackets the assignment so a visibility change raised while it runs is
                // treated as coming from the server.
                _visibilityFiredByServer = true;

                if (playbackFileOn)
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Hidden;
                }

                _visibilityFiredByServer = false;
                _playbackFileOnEvent.Set();
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Sends a visibility change made in the UI to the server. A new thread is used for each
        /// change, so the remote call does not block the UI thread.
        /// </summary>
        void PlaybackFileVC_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_visibilityFiredByServer)
                return;

            bool isVisible = Visibility == System.Windows.Visibility.Visible;
            Thread worker = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // Visibility is read on the UI thread before the worker starts. This is a
                    // dependency property owned by the UI thread.
                    if (isVisible)
                    {
                        _fcAccess.PlaybackFileOn = true;
                    }
                    else
                    {
                        _fcAccess.PlaybackFileOn = false;
                    }
                }
                catch (RemotingException) // This one is caused by interface disconnect accross remote pipe, which is common at shutdown
                { }
                catch (SocketException) // This one is caused by interface disconnect accross socket, which is common at shutdown
                { }
                catch (Exception error)
                {
                    _consumer.CoreErrorHandler(error);
                }
            }));
            // The thread name carries a round-trip timestamp, which tells apart the threads
            // started by quick repeated changes.
            worker.Name = "PlaybackFileVC_IsVisibleChanged() " + DateTime.Now.ToString("o");
            worker.Start();
        }

        /// <summary>
        /// Shows the server's record count in the spin edit. The value is read on the callback
        /// thread, and only the UI assignment and event signal are queued.
        /// </summary>
        private void _fileConsoleRouter_NumberOfRecordsChange(object sender)
        {
            var player = sender as IPlaybackFile;
            if (player == null)
                throw new ArgumentException("IPlaybackFile Expected");

            UInt64 numberOfRecord;
            try
            {
                numberOfRecord = player.NumberOfRecords;
            }
            catch (Exception error)
            {
                _consumer.CoreErrorHandler(error);
                return;
            }

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new System.Threading.ThreadStart(delegate
                       {
                           _numberOfFramesSpin.Value = numberOfRecord;
                           _numberOfRecordsEvent.Set();
                       }
                           ));
        }

        /// <summary>
        /// Same flow as the record-count handler, for the first record to play.
        /// </summary>
        private void _fileConsoleRouter_StartRecordChange(object sender)
        {
            var player = sender as IPlaybackFile;
            if (player == null)
                throw new ArgumentException("IPlaybackFile Expected");

            UInt64 startRecord;
            try
            {
                startRecord = player.StartRecord;
            }
            catch (Exception error)
            {
                _consumer.CoreErrorHandler(error);
                return;
            }

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new System.Threading.ThreadStart(delegate
                       {
                           _startFramesSpin.Value = startRecord;
                           _startRecordEvent.Set();
                       }
                           ));
        }

        /// <summary>
        /// Rebuilds the drop-down from the player's recent list. When no file has failed, it
        /// selects entry 0 and sends it back as the playback file name, then appends the browse
        /// entry.
        /// </summary>
        private void _fileConsoleRouter_PlaybackFileNameChange(object sender)
        {
            var player = sender as IPlaybackFile;
            if (player == null)
                throw new ArgumentException("IPlaybackFile Expected!");

            try
            {
                string recentFileName = player.PlaybackFileName;
                // Replaces the shared list, so Browse_Click and the file-not-found handler work on
                // the server's latest order.
                _recentList = player.PlaybackFileRecentList;
            }
            catch (Exception error)
            {
                _consumer.CoreErrorHandler(error);
                return;
            }
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new System.Threading.ThreadStart(delegate
                       {
                           _playBackFileDropDown.Items.Clear();
                           foreach (string file in _recentList)
                           {
                               _playBackFileDropDown.Items.Add(file);
                           }

                           try
                           {
                               // After a not-found failure, FailedFileName is not empty. Entry 0
                               // is then neither shown nor sent again, which avoids retrying the
                               // file that just failed.
                               if (_recentList.Count > 0 && _pbFile.FailedFileName == string.Empty)
                               {
                                   _playBackFileDropDown.ToolTip = _recentList[0].ToString();
                                   _playBackFileDropDown.Text = Path.GetFileName(_recentList[0].ToString());
                                   _pbFile.PlaybackFileName = _recentList[0].ToString();
                               }
                           }
                           catch (SocketException error)
                           {
                               _consumer.CoreErrorHandler(error);
                               return;
                           }
                           // Inserting at Count puts the browse entry last, after every file, and
                           // the selection handler recognises it by its text.
                           _playBackFileDropDown.Items.Insert(_playBackFileDropDown.Items.Count, Properties.Resources.browse);
                           _playbackFileNameEvent.Set();
                       }
                           ));
        }

        /// <summary>
        /// Returns true when a file was chosen. It is called from the server callback thread (with
        /// e null) and from the UI selection handler. Both UI steps use synchronous
        /// Dispatcher.Invoke, so it works from either thread and waits for the dialog.
        /// </summary>
        private bool Browse_Click(object sender, RoutedEventArgs e)
        {
            var fileName = string.Empty;
            bool? result = false;
            OpenFileDialog fileDlg = null;

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(delegate
            {
                // Configure open file dialog box
                fileDlg = new OpenFileDialog();
                fileDlg.Multiselect = false;

                fileDlg.DefaultExt = "." + _appInfo.DataFileInfo.PrimaryExtension;
                fileDlg.Filter = _appInfo.DataFileInfo.DisplayName + Properties.Resources.dataFiles + " (." + _appInfo.DataFileInfo.PrimaryExtension + ")" +
                                "| *." + _appInfo.DataFileInfo.PrimaryExtension + "|" +
                                Properties.Resources.allFiles + " (*.*)|*.*";

                // Drops leading recent entries whose files no longer exist, tells the server
                // through UpdateFileList and removes the drop-down item at the same index. The
                // loop stops at the first existing file.
                while (_recentList.Count > 0 && new FileInfo(_recentList[0].ToString()).Exists == false)
                {
                    _pbFile.UpdateFileList(_recentList[0].ToString());
                    _recentList.RemoveAt(0);
                    _playBackFileDropDown.Items.RemoveAt(0);
                }

                if (_recentList.Count > 0)
                {
                    // The dialog starts in the folder of the first existing recent file, found by
                    // cutting at the last backslash. For example, a path like ...\data\run1.dat
                    // gives ...\data.
                    _defaultDir = _recentList[0].ToString().Substring(0, _recentList[0].ToString().LastIndexOf('\\'));
                }
                else
                {
                    _defaultDir = _appInfo.DataFileInfo.DefaultDirectory;
                }
                fileDlg.InitialDirectory = _defaultDir;
            }));

            // Show open file dialog box
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(delegate
                                                                                                    {
                                                                                                        // ShowDialog returns a nullable bool, and only true
                                                                                                        // counts as a choice; false or null leaves fileName
                                                                                                        // empty.
                                                                                                        result = fileDlg.ShowDialog(System.Windows.Application.Current.MainWindow);
                                                                                                    }));

            if (result == true)
            {
                fileName = fileDlg.FileName;
            }
            // Set filename
            if (fileName != string.Empty)
            {
                try
                {
                    if (fileName != _pbFile.PlaybackFileName)
                    {
                        _pbFile.PlaybackFileName = fileName;
                    }
                    else
                    {
                        // PlaybackFilename must be set out of filenamechange case in order to update date and time stamp
                        _fileConsoleRouter_PlaybackFileNameChange(_pbFile);
                    }
                }
                catch (Exception error)
                {
                    _consumer.CoreErrorHandler(error);
                }
                // The flag is cleared on success so a later cancelled browse does not abort a run.
                _noFileFired = false;
                return true;
            }
            // A cancel only aborts the run when the dialog was opened for the server's
            // no-file-name request.
            if (_noFileFired)
            {
                _noFileFired = false;
                _pbFile.AbortRun();
            }
            return false;
        }

        private void _startFrameSpin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (!_initializing)
            {
                try
                {
                    // The decimal-to-UInt64 cast drops any fraction. A value outside the UInt64
                    // range throws OverflowException, which goes to CoreErrorHandler.
                    _pbFile.StartRecord = (UInt64)(sender as SpinEdit).Value;
                }
                catch (Exception error)
                {
                    _consumer.CoreErrorHandler(error);
                }
            }
        }

        private void _numberOfFramesSpin_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (!_initializing)
            {
                try
                {
                    // After the count is written, the tooltip text is rebuilt to show the file's
                    // TotalRecords as the maximum.
                    _pbFile.NumberOfRecords = (UInt64)(sender as SpinEdit).Value;
                    (((sender as SpinEdit).ToolTip as SuperToolTip).Content as TextBlock).Text = Properties.Resources.playNumberOfFrames
                                                                       + "\n" + Properties.Resources.playNumberOfFramesMax + " "
                                                                       + _pbFile.TotalRecords.ToString();
                    (((sender as SpinEdit).ToolTip as SuperToolTip).Content as TextBlock).TextAlignment = TextAlignment.Left;
                }
                catch (Exception error)
                {
                    _consumer.CoreErrorHandler(error);
                }
            }
        }

        /// <summary>
        /// Handles a choice in the drop-down. The browse entry opens the dialog; if it is
        /// cancelled, entry 0 is reselected and the list rebuilt. Any other entry becomes the
        /// playback file name.
        /// </summary>
        private void _playBackFileDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((sender as ComboBox).SelectedItem != null)
                {
                    if ((sender as ComboBox).SelectedItem.ToString() == Properties.Resources.browse)
                    {
                        var result = Browse_Click(sender, e);
                        if (!result)
                        {
                            if (_recentList.Count > 0)
                            {
                                (sender as ComboBox).SelectedItem = _recentList[0];
                            }
                            _fileConsoleRouter_PlaybackFileNameChange(_pbFile);
                        }
                        // This returns after a browse either way. On success, Browse_Click has
                        // already set the name or refreshed the list.
                        return;
                    }

                    // The name is written only when it differs, and the list is then rebuilt
                    // directly in both cases.
                    if ((sender as ComboBox).SelectedItem.ToString() != _pbFile.PlaybackFileName)
                    {
                        _pbFile.PlaybackFileName = (sender as ComboBox).SelectedItem.ToString();
                    }
                    _fileConsoleRouter_PlaybackFileNameChange(_pbFile);
                }
            }
            catch (Exception error)
            {
                _consumer.CoreErrorHandler(error);
            }
        }

        #region IVisibilityPersistence IMplementation
        /// <summary>
        /// The key used when this panel's visibility is persisted.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return FileConsoleVisibility.PLAYBACK_FILE.ToString(); }
        }
        #endregion
        /// <summary>
        /// Blocks for up to 10 seconds on each of the four first-update events in turn, so at most
        /// 40 seconds. It returns after the timeouts even if some events were never set.
        /// </summary>
        public void InitializeDone()
        {
            _playbackFileOnEvent.WaitOne(10000);
            _playbackFileNameEvent.WaitOne(10000);
            _startRecordEvent.WaitOne(10000);
            _numberOfRecordsEvent.WaitOne(10000);
        }
    }
}
