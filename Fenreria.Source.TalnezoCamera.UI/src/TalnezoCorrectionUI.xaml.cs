using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using EvsaLix.Extensions;
using DevComponents.WpfRibbon;
using Microsoft.Win32;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Shared;
using Fenreria.Shared.UI;
using Fenreria.Source.TalnezoCamera.UI.Properties;
using Fenreria.TreePattern.Interfaces;
using DataSourceInterfaces = Fenreria.Interfaces.DataSource.DataSourceInterfaces;

namespace Fenreria.Source.TalnezoCamera.UI
{
    /// <summary>
    /// This class is the data viewer ribbon for the Talnezo Camera
    /// </summary>
    public partial class TalnezoCorrectionUI : RibbonBar,
                                              IVisibilityPersistence, IInitialized
    {
        private readonly ICoreLogicTrunk _xenTrunk;

        //Today every TalnezoUI receives every ITalnezoAccess change event, which
        //is OK. It would be better to broadcast those changes only to those
        //UI that need it.
        private readonly TalnezoAccessRouter _accessRouter = new TalnezoAccessRouter("TalnezoCorrectionUI");
        private readonly TalnezoExControlRouter _exRouter = new TalnezoExControlRouter("TalnezoCorrectionUI");
        private readonly ServerMessageRouter _messageRouter = new ServerMessageRouter("TalnezoCorrectionUI");
        private readonly IConsumer _consumer;
        private IList<string> _recentList;
        private string _defaultDir;
        private string _calibrationFileExtension = "xca";
        private readonly ManualResetEvent _correctionFileOnEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _calFileEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _recentListEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _correctEvent = new ManualResetEvent(false);
        private string _lastSelection;
        private TalnezoMessageDialog _messageDlg;
        private bool _visibilityFiredByServer;
        private bool _calFileFiredByServer;
        private bool _correctFiredByServer;
        private ITalnezoExControl _exControl;

        public TalnezoCorrectionUI(ICoreLogicTrunk trunk)
        {
            // The camera trunk is resolved from the shared trunk, and every later interface lookup
            // goes through it.
            _xenTrunk = (ICoreLogicTrunk)trunk
                            .GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            InitializeComponent();
            _consumer = (IConsumer)trunk.GetInterfaceX(
                Fenreria.Interfaces.DataSource.DataSourceInterfaces.CONSUMER.ToString());
            //Try to broadcast only when the UI is visible
            IsVisibleChanged += TalnezoCorrectionUI_IsVisibleChanged;
            _correctionFileDropDown.SelectionChanged += _correctionFileDropDown_SelectionChanged;
            _twoPointCorrectCheckBox.Click += _twoPointCorrectCheckBox_Click;
            // The checkbox stays disabled until CorrectionChange reports whether a NUC file is
            // loaded.
            _twoPointCorrectCheckBox.IsEnabled = false;
            _accessRouter.TalnezoCorrectionOnChange += TalnezoCorrectionOnChange;
            _exRouter.NUCFileNameChange += CalibrationFileNameChange;
            _exRouter.NUCFileRecentListChange += CalibrationFileRecentListChange;
            _exRouter.CorrectionChange += CorrectionChange;
            _messageRouter.MessageChange += MessageChange;
            ((ISupportServerChange)_xenTrunk).AddCallback(_accessRouter);
            ((ISupportServerChange)_xenTrunk).EventRefresh(_accessRouter);
            ((ISupportServerChange)_xenTrunk).AddCallback(_exRouter);
            ((ISupportServerChange)_xenTrunk).EventRefresh(_exRouter);
            ((ISupportServerChange)_xenTrunk).AddCallback(_messageRouter);
            _defaultDir = @"C:\Program Files\Xeneth\Calibrations";
        }

        /// <summary>
        /// Fires when the Ribbon visibility changes, needed to update TalnezoAccess so others
        /// can be notified if changes are made with the ribbon
        /// Will be sent to the server, to report on visibility changes, then the servers sends
        /// back to us via _accessRouter (if anyone changes it)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TalnezoCorrectionUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This guard stops a server-driven visibility change from being sent back to the
            // server as if the user had made it. TalnezoCorrectionOnChange sets the flag only while
            // it assigns Visibility.
            if (_visibilityFiredByServer)
                return;

            if (null == _xenTrunk)
                return;
            bool isVisible = Visibility == Visibility.Visible;
            // The remote call runs on its own thread so a slow or unreachable server cannot block
            // the UI thread. isVisible is read beforehand because Visibility belongs to the UI
            // thread.
            new Thread(() =>
            {
                try
                {
                    if (!(_xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_ACCESS.ToString()) is
                              ITalnezoAccess talnezoAccess))
                        throw new InvalidOperationException("Can't find the TalnezoAccess");

                    talnezoAccess.TalnezoCorrectionOn = isVisible;
                }
                catch (RemotingException)
                { }
                catch (SocketException) { }
                catch (Exception ex)
                {
                    _consumer.CoreErrorHandler(ex);
                }
            })
            {
                // The "o" format adds a round-trip timestamp so threads from repeated visibility
                // changes can be told apart.
                Name = "TalnezoCorrectionUI_IsVisibleChanged() " + DateTime.Now.ToString("o")
            }.Start();
        }

        /// <summary>
        /// Fires when the TalnezoAccess settings change at the Server, to reflect these changes
        /// if they were made from another module.
        /// </summary>
        /// <param name="sender"></param>
        private void TalnezoCorrectionOnChange(object sender)
        {
            if (!(sender is ITalnezoAccess eventSender))
                throw new ArgumentException("ITalnezoAccess Expected!");
            bool correctionOn;
            try
            {
                // The server property is read on the callback thread, before dispatching. A
                // failure there is reported and no UI change is made.
                correctionOn = eventSender.TalnezoCorrectionOn;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
            {
                // Visibility is set between the flag being raised and lowered. That makes the
                // IsVisibleChanged handler skip it, so the change does not loop back to the
                // server.
                _visibilityFiredByServer = true;
                Visibility = correctionOn ? Visibility.Visible : Visibility.Collapsed;
                _visibilityFiredByServer = false;
                // Signalling the event releases the first wait in InitializeDone. It stays set, so
                // later changes pass straight through.
                _correctionFileOnEvent.Set();
            });
        }

        /// <summary>
        /// Fires when the User selects a different file from the FileComboBox
        /// </summary>
        /// <param name="sender">The ComboBox that changed</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void _correctionFileDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_calFileFiredByServer)
                return;
            if (null == _xenTrunk)
                return;
            if (!(sender is ComboBox comboBox))
                return;
            try
            {
                // The "browse" and "invalid calibration" entries are commands, not files, so
                // choosing either opens the file dialog instead of loading.
                string selectedItem = comboBox.SelectedItem?.ToString();
                if (selectedItem != null)
                    if (selectedItem == Properties.Resources.browse ||
                        selectedItem == Properties.Resources.invalidCal)
                    {
                        bool browse = Browse_Click(sender, e);
                        if (!browse)
                        {
                            // If the browse is cancelled or the load fails, the previous file name
                            // is shown again. The flag stops the text change from re-entering this
                            // handler.
                            comboBox.SelectedItem = null;
                            _calFileFiredByServer = true;
                            _correctionFileDropDown.Text = _lastSelection;
                            _calFileFiredByServer = false;
                        }
                    }
                    else
                    {
                        var name = comboBox.SelectedItem.ToString();
                        // Choosing a recent-list entry loads it directly. A missing file is
                        // dropped from the list inside LoadNucFile.
                        LoadNucFile(name);
                    }
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        /// <summary>
        /// Fires when the calibration file changes
        /// </summary>
        /// <param name="sender">An object that implements ITalnezoExControl</param>
        private void CalibrationFileNameChange(object sender)
        {
            if (!(sender is ITalnezoExControl talnezoControl))
                throw new ArgumentException("ITalnezoExControl Expected!");
            string nucFileName;
            try
            {
                nucFileName = talnezoControl.NUCFileName;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
            {
                _calFileFiredByServer = true; //Assume no other source can possibly change the calFile

                // Only the file name is shown, without its path. _lastSelection remembers it so a
                // cancelled browse can restore it.
                _correctionFileDropDown.Text = Path.GetFileName(nucFileName);
                _lastSelection = _correctionFileDropDown.Text;

                _calFileFiredByServer = false;
                // The event stays set after the first server update, which releases
                // InitializeDone's wait on the calibration file.
                _calFileEvent.Set();
            });
        }

        /// <summary>
        /// CalibrationFileRecentListChange
        /// </summary>
        /// <param name="sender"></param>
        private void CalibrationFileRecentListChange(object sender)
        {
            if (!(sender is ITalnezoExControl eventSender))
                throw new ArgumentException("ITalnezoExControl Expected!");
            try
            {
                // The list is fetched on the callback thread before dispatching. If the fetch
                // fails, the dropdown keeps its current items.
                _recentList = eventSender.NUCFileRecentList;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
            {

                // The dropdown is rebuilt from scratch on every update, so duplicates from earlier
                // updates never build up.
                _correctionFileDropDown.Items.Clear();
                foreach (var item in _recentList)
                {
                    _correctionFileDropDown.Items.Add(item);
                }
                if (_recentList.Count > 0)
                    _correctionFileDropDown.ToolTip = _recentList[0].ToString();
                // Inserting at Items.Count appends, so the browse entry is always the last item.
                // With an empty recent list it is the only item.
                _correctionFileDropDown.Items.Insert(
                    _correctionFileDropDown.Items.Count, Properties.Resources.browse);
                _recentListEvent.Set();
            });
        }

        /// <summary>
        /// Displays an error passed from the server in a modal window.
        /// 
        /// Handling the message box close on the client side is hard to achieve in this sort
        /// of client/server design. There are a few potential timing issues when the client
        /// is forced to close the messagebox by the server when another message is being forced
        /// simultaneously.
        /// The strategy is to check for success every two seconds where required but never
        /// within the first two seconds. It should be safe to check to send the NUC success
        /// message within that time frame as well.
        /// </summary>
        /// <param name="sender">An IServerMessage</param>
        private void MessageChange(object sender)
        {
            if (!(sender is IServerMessage message))
                throw new ArgumentException("IServerMessage Expected!");
            string messageString;
            string captionString;
            bool show;
            try
            {
                if (!(message.MessageSender is ITalnezoExControl || message.MessageSender is ITalnezoRawDataSource))
                    return;
                show = message.ShowMessage;
                messageString = message.Message;
                captionString = message.Caption;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            if (show)
                //Must wait as the message might be closed immediately after a dialog is posted.
                Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    //close any open dialogs
                    _messageDlg?.Close();

                    // Only one message dialog is open at a time. A new message closes the previous
                    // dialog before replacing it.
                    _messageDlg = new TalnezoMessageDialog(_xenTrunk)
                    {
                        Title = captionString,
                        Message = { Text = messageString },
                        Owner = Application.Current.MainWindow,
                    };
                    _messageDlg.Show();
                });
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    try
                    {
                        // Errors from closing are suppressed because the dialog may already be
                        // closed or in the middle of closing.
                        _messageDlg?.Close();
                    }
                    catch
                    {
                        // suppress
                    }
                });
            }
        }

        /// <summary>
        /// Checkbox click event. Opens a confirmation dialog if appropriate for toggling between
        /// one/two-point correction
        /// If the user cancels the result, _twoPointCorrectCheckBox.IsChecked is reset to its original value
        /// so there are no state changes.
        /// </summary>
        private async void _twoPointCorrectCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (_correctFiredByServer) return;
            if (_xenTrunk == null) return;

            // IsChecked is read on the UI thread before Task.Run. An indeterminate (null) value
            // counts as unchecked, which selects Uniformity.
            bool isChecked = _twoPointCorrectCheckBox.IsChecked.GetValueOrDefault();
            try
            {
                // Both controls are disabled while the server applies the correction, so the user
                // cannot start a second change at the same time.
                UserInterfaceTask.OnMain.Invoke(
                    () =>
                    {
                        _twoPointCorrectCheckBox.IsEnabled = false;
                        _correctionFileDropDown.IsEnabled = false;
                    });
                await Task.Run(() =>
                {
                    try
                    {
                        if (_xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString()) is
                                ITalnezoExControl exControl)
                        {
                            // Checked selects TwoPoint and unchecked selects Uniformity. The
                            // CorrectionChange callback later confirms the actual state.
                            exControl.SetCorrection(isChecked == true
                                                        ? CorrectionType.TwoPoint
                                                        : CorrectionType.Uniformity);
                        }

                        // The checkbox is re-enabled only when the call succeeds. After an error
                        // it stays disabled until CorrectionChange updates it.
                        UserInterfaceTask.OnMain.Invoke(() => _twoPointCorrectCheckBox.IsEnabled = true);
                    }
                    catch (Exception exception)
                    {
                        _consumer.CoreErrorHandler(exception);
                    }
                });
            }
            finally
            {
                // The dropdown is always re-enabled, whether the call succeeded or failed.
                UserInterfaceTask.OnMain.Invoke(() => _correctionFileDropDown.IsEnabled = true);
            }
        }

        /// <summary>
        /// Fires when the correction changes
        /// </summary>
        /// <param name="sender"></param>
        private void CorrectionChange(object sender)
        {
            if (!(sender is ITalnezoExControl exControl))
                throw new ArgumentException("ITalnezoExControl Expected");
            bool useTwoPnt;
            bool hasNucFile;
            try
            {
                useTwoPnt = exControl.Correction == CorrectionType.TwoPoint;
                hasNucFile = exControl.NUCFileName != null;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
            {
                _correctFiredByServer = true;
                // The flag is raised so that setting IsChecked here is treated as a server update,
                // not a user click.
                _twoPointCorrectCheckBox.IsChecked = useTwoPnt;
                // Two-point correction can only be toggled while a NUC file is loaded. A null file
                // name disables the checkbox.
                _twoPointCorrectCheckBox.IsEnabled = hasNucFile;
                _correctFiredByServer = false;
                _correctEvent.Set();
            });
        }

        /// <summary>
        /// When the nuc file is not found, display an error and remove it from the dropdown and the _recentList
        /// </summary>
        /// <param name="fileName">The file couldnt be found name</param>
        private void HandleFileNotFound(string fileName)
        {
            ErrorDisplay.DisplayBox(DisplayBoxMessage.NoFileFound, fileName, @"File Not Found",
                                    MessageBoxButton.OK, MessageBoxImage.Hand);
            // The displayed text is cleared only when it shows the missing file. A different
            // current selection is left alone.
            if (_correctionFileDropDown.Text == Path.GetFileName(fileName))
                _correctionFileDropDown.Text = string.Empty;
            _correctionFileDropDown.Items.Remove(fileName);
            // The entry is also removed from the cached list, so Browse_Click does not take its
            // folder as the starting directory.
            _recentList.Remove(fileName);
        }

        /// <summary>
        /// Opens the file explorer which, when a file is selected, sets it as the NUC file
        /// </summary>
        private bool Browse_Click(object s, RoutedEventArgs e)
        {
            // Configure open file dialog box
            OpenFileDialog fileDlg = new OpenFileDialog
            {
                Multiselect = false,
                DefaultExt = "." + _calibrationFileExtension,
                Filter = "Talnezo Camera " + Properties.Resources.correctionFiles +
                         " (." + _calibrationFileExtension + ")| *." + _calibrationFileExtension + "|" +
                         Properties.Resources.allFiles + " (*.*)|*.*"
            };
            // The starting folder is the directory of the most recent file. For example,
            // "C:\Cal\a.xca" gives "C:\Cal". With an empty list, the previous default is kept.
            if (_recentList.Count > 0)
                _defaultDir = _recentList[0]
                                  .Substring(0, _recentList[0].LastIndexOf('\\'));
            fileDlg.InitialDirectory = _defaultDir;
            bool? result = null;
            // The dialog is shown through the application dispatcher so it is modal to the main
            // window even when this is called from elsewhere.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Send,
                (ThreadStart)delegate
                {
                    result = fileDlg.ShowDialog(Application.Current.MainWindow);
                });
            //Show open file dialog box and see if a file was selected {not cancellation}
            var selected = result == true;
            // A cancelled dialog or an empty file name returns false, which makes the caller
            // restore the previous selection.
            if (!selected || fileDlg.FileName == string.Empty)
                return false;
            return LoadNucFile(fileDlg.FileName);
        }

        private bool LoadNucFile(string file)
        {
            try
            {
                // The controls are locked while the file loads. The finally block re-enables the
                // dropdown on every path, including a missing file or an error.
                UserInterfaceTask.OnMain.Invoke(
                    () =>
                    {
                        _twoPointCorrectCheckBox.IsEnabled = false;
                        _correctionFileDropDown.IsEnabled = false;
                    });
                //Make sure the file exists before attempting to load it
                if (!File.Exists(file))
                {
                    // A missing file is reported and dropped from the list without contacting the
                    // server.
                    HandleFileNotFound(file);
                    return false;
                }
                //Set the file name to load
                TalnezoControl.SetNUCFileName(file);
                //But keep any settings that are saved in the file
                TalnezoControl.KeepSettingsOnNUCLoad = false;
                //Load the actual file
                TalnezoControl.LoadNUCFile();
                //Set the default to keep current settings for when the next file
                //is loaded
                TalnezoControl.KeepSettingsOnNUCLoad = true;
                // The checkbox is re-enabled only after a successful load. After a failure it
                // stays disabled.
                UserInterfaceTask.OnMain.Invoke(() => _twoPointCorrectCheckBox.IsEnabled = true);
                return true;
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
                return false;
            }
            finally
            {
                UserInterfaceTask.OnMain.Invoke(() => _correctionFileDropDown.IsEnabled = true);
            }
        }

        #region interface implementation

        /// <summary>
        /// Name to register as an IVisibilityPersistence
        /// </summary>
        public string VisibilityPersistenceString => TalnezoVisibility.TalnezoCorrectionVisibility.ToString();

        public void InitializeDone()
        {
            //Set an initial state; for this we wait for the server to send us correction settings so we
            //know which control should be initially enabled or disabled for the user to interact with
            _correctionFileOnEvent.WaitOne(10000);
            _correctEvent.WaitOne(10000);
            _calFileEvent.WaitOne(10000);
            _recentListEvent.WaitOne(10000);
        }
        #endregion

        #region Access Helper Functions

        /// <summary>
        /// Returns the implementation of ITalnezoExControl.
        /// </summary>
        private ITalnezoExControl TalnezoControl
        {
            get
            {
                // The control is looked up once and cached. If the lookup fails, it throws, so
                // callers inside try blocks report the error.
                if (_exControl != null)
                    return _exControl;
                _exControl = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString())
                                      as ITalnezoExControl;
                if (null == _exControl)
                    throw new InvalidOperationException("Can't find the ExControl");
                return _exControl;
            }
        }

        #endregion
    }
}
