/*
 * A dialog for viewing and editing per-pixel software gain correction values at the position of a
 * shared crosshair cursor, and for moving that gain table between files, camera flash and memory.
 * The constructor looks up each collaborator from the trunk by string key and registers routers
 * for lens, camera online, gain table, cursor and data source change callbacks. Callbacks update
 * the spin controls and button visibility through the UI Dispatcher. The _firedFromServer and
 * _swGainCorrectionChangedFromServer flags stop those programmatic updates from being sent back as
 * user edits. The Y spin value is the cursor Y flipped against _maxVal. OnClosing turns software
 * correction off, removes every registration and drops the references.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pyrocam.IV;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.RawDataSource;
using EvsaLix.Results;


namespace Fenreria.Shared.UI
{
	/// <summary>
	/// Interaction logic for GainCorrectionDialogUI.xaml
	/// </summary>
    public partial class GainCorrectionDialogUI
    {
        #region Variable Declarations-------------------------
        /// <summary>
        /// Trunk every other collaborator is looked up from by key; OnClosing sets it to null, so
        /// nothing may use it after the dialog closes.
        /// </summary>
        ICoreLogicTrunk _dsTrunk = null;
        ICursor _cursor = null;
        ISWGainCorrection _gainCorrection = null;
        CursorChangeRouter _cursorRouter = new CursorChangeRouter();
        /// <summary>
        /// Set when a server software correction change is queued and cleared once the checkbox has
        /// been updated; GainCorrectSoft_Click ignores clicks in between.
        /// </summary>
        bool _swGainCorrectionChangedFromServer = false;
        /// <summary>
        /// Last software correction state reported by the server; a click asks for its inverse
        /// rather than reading the checkbox.
        /// </summary>
        bool _swGainCorrection = false;
        DataSourceChangeRouter _dscRouter = null;
        String _defaultDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        String _currentDirectory = string.Empty;
		/// <summary>
		/// Guard flag: while true, ValueChanged and CursorMoved return at once, so values written
		/// into the spin controls by code are not pushed back to the gain table or cursor.
		/// </summary>
		bool _firedFromServer = false;
		Window _mainWindow = null;
		/// <summary>
		/// Set by CursorChange only when the cursor tracks the minimum point; the next main window
		/// mouse-up then re-centres the cursor on the spin values.
		/// </summary>
		bool _cursorMoved = false;
        private SWCorrectionChangeRouter _gainRouter = new SWCorrectionChangeRouter("GainCorrectionDialogUI");
        /// <summary>
        /// True until the end of the constructor; GainTableChange skips its cursor refresh
        /// meanwhile because _cursor is only assigned later in the constructor.
        /// </summary>
        private bool _constructing = true;
        /// <summary>
        /// Last X/Y pushed to the cursor from the spins; -1 is outside the spin range, so the first
        /// user change always goes through.
        /// </summary>
        private int _currX = -1;
        private int _currY = -1;
        /// <summary>
        /// Highest pixel index across the frame width; it bounds both X and Y spins and is used to
        /// flip Y. A 640-wide frame gives 639.
        /// </summary>
        private int _maxVal = -1;
        private LensRouter _lensRouter = new LensRouter("GainCorrectionDialogUI");
        private RawDataSourceRouter _rdsRouter = new RawDataSourceRouter("GainCorrectionDialogUI");
        /// <summary>
        /// Cleared when the camera goes offline, so OnClosing swallows a failure to turn software
        /// correction off.
        /// </summary>
        private bool _online = true;
        #endregion Variable Declarations

        #region Construction/Destruction
        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="dsTrunk">DataSource trunk</param>
        public GainCorrectionDialogUI(ICoreLogicTrunk dsTrunk)
		{
			this.InitializeComponent();

            // OnClosing undoes every registration made below.
            Closing += new CancelEventHandler(OnClosing);

			_dsTrunk = dsTrunk;
			if (_dsTrunk == null)
			{
				throw new ArgumentNullException("dsTrunk");
			}

			//Get the raw ds so we can register for lens and online events
			var rdsTrunk = _dsTrunk.GetInterfaceX("RAW_DATA_SOURCE_TRUNK") as ICoreLogicTrunk;
			if (rdsTrunk == null)
			{
				throw new InvalidOperationException("Unable to get rawDSTrunk from DSTrunk");
			}
			var raw = rdsTrunk.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange;
			if (raw == null)
			{
				throw new InvalidOperationException("GainCorrectionDialogUI unable to find the raw ds in the data source trunk");
			}

            // A lens change only re-reads the cursor position and correction value.
            _lensRouter.LensChange += new Fenreria.Interfaces.Events.Void_Object(LensChanged);

            if (!raw.AddCallback(_lensRouter))
            {
                throw new InvalidOperationException("GainCorrectionDialogUI is unable to register for lens change events");
            }

            _rdsRouter.CameraOnlineChange += new Fenreria.Interfaces.Events.Void_Object(CameraOnlineChange);

            if (!raw.AddCallback(_rdsRouter))
            {
                throw new InvalidOperationException("GainCorrectionDialogUI is unable to register for offline events");
            }

            // The same raw data source, fetched again as IRawDataSource only to read the frame
            // width.
            var rawds = rdsTrunk.GetInterfaceX("RAW_DATA_SOURCE") as IRawDataSource;
            if (raw == null)
            {
                throw new InvalidOperationException("GainCorrectionDialogUI unable to find the raw ds in the data source trunk");
            }

            // Both axes use the width, so with width 640 both spins run 0 to 639.
            _maxVal = rawds.CurrentFrameFormat.Width - 1;

			// The gain correction object comes from the main trunk; the flash-capable map at the
			// end of the constructor comes from the raw trunk.
			_gainCorrection = _dsTrunk.GetInterfaceX("GAIN_CORRECTION") as ISWGainCorrection;
			if (_gainCorrection == null)
			{
				throw new InvalidOperationException("Cannot find a GainCorrection object in DSTrunk");
			}

            // Data changes drive button visibility, software correction changes drive the
            // checkbox, and creation failures show a warning.
            _gainRouter.DataChange += new Fenreria.Interfaces.Events.Void_Object(GainTableChange);
            _gainRouter.SWCorrectionChange += new Fenreria.Interfaces.Events.Void_Object(gainRouter_SWCorrectionChange);
            _gainRouter.CreationFailure += new Fenreria.Interfaces.Events.Void_Object(CreationFailure);
		    if (!(_gainCorrection as ISupportServerChange).AddCallback(_gainRouter))
		    {
		        throw new InvalidOperationException("Unable to register for GainCorrection events");
            }

            (_gainCorrection as ISupportServerChange).EventRefresh(_gainRouter);

            #region Limit the values in the spinEdit control---------------
            float min, max;
            float change = 0.0f;
            _gainCorrection.GetGainRange(out min, out max, out change);
            // Guarded so any ValueChanged raised while the range is applied is not sent as a
            // SetValue.
            _firedFromServer = true;
			_manPixel.Minimum = (decimal)min;
			_manPixel.Maximum = (decimal)max;
			_manPixel.Change = (decimal)change;
			_firedFromServer = false;

			_xCursor.Minimum = 0;
			_xCursor.Maximum = _maxVal;

			_yCursor.Minimum = 0;
			_yCursor.Maximum = _maxVal;
            #endregion Limit the values in the spinEdit control

            #region Initialize cursor-------------------------------------
            var resultTrunk = _dsTrunk.GetInterfaceX("RESULT_ENGINE") as ISupportGetInterfaceX;
            if (resultTrunk == null)
            {
                throw new InvalidOperationException("BadPixCorrectionDialog is unable to find ResultEngine in DataSource trunk");
            }

            // The cursor is owned by the result engine, not the data source trunk.
            _cursor = resultTrunk.GetInterfaceX("CURSOR") as ICursor;
            if (_cursor == null)
            {
                throw new InvalidOperationException("BadPixCorrectionDialog unable to get the cursor");
            }

            if (!_cursor.AddCallback(_cursorRouter))
            {
                throw new InvalidOperationException("BadPixCorrectionDialog unable to register for Cursor change events");
            }

            // Cursor moves refresh the spin values and the correction value at the new position.
            _cursorRouter.CursorPositionChange += new Fenreria.Interfaces.Events.Void_PointDouble(CursorChange);

            _cursor.EventRefresh(_cursorRouter);
            #endregion Initialize cursor

            #region Initialize DSChanging event---------------------------
            // Any data source change closes the dialog via DSChanging.
            var sscTrunk = _dsTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISupportServerChange;
            if (sscTrunk == null)
            {
                throw new InvalidOperationException("BadPixCorrectionDialog unable to find SourceSelectConnect in DataSource trunk");
            }
            _dscRouter = new DataSourceChangeRouter();

            _dscRouter.DSChanging += new Fenreria.Interfaces.Events.Void_Object(DSChanging);

            if (!sscTrunk.AddCallback(_dscRouter))
            {
                throw new InvalidOperationException("BadPixCorrectionDialog unable to register for DataSource change events");
            }

            sscTrunk.EventRefresh(_dscRouter);
            #endregion Initialize DSChanging event

            _mainWindow = Application.Current.MainWindow;

            // Used to push the spin position back to the cursor after a minimum-point tracking
            // move.
            _mainWindow.MouseUp += new MouseButtonEventHandler(MainWindow_MouseUp);

            #region Initialize loadFlash and writeFlash visibility
            var gainMap = rdsTrunk.GetInterfaceX("GAIN_CORRECTION") as IPyrocamIVGainCorrection;

            // Both flash buttons start hidden; GainTableChange shows them when the table is out of
            // sync.
            _readFlash.Visibility = System.Windows.Visibility.Collapsed;
            _writeFlash.Visibility = System.Windows.Visibility.Collapsed;

            // With a flash-capable gain map the table is marked in sync; otherwise the software
            // table is reset.
            if (gainMap != null)
            {
                _gainCorrection.InSync = true;
            }
            else
            {
                _gainCorrection.Reset();
            }
            #endregion Initialize loadFlash and writeFlash

            // Fills the spins from the cursor before _constructing is cleared.
            UpdateCursorXYValue();

            _constructing = false;
        }

        #endregion Construction/Destruction

        #region RawDataSource callbacks-----------------------------
        /// <summary>
        /// Call back for raw camera getting offline        
        /// </summary>
        /// <param name="sender">Raw camera</param>
        private void CameraOnlineChange(object sender)
        {
            IRawDataSource raw = sender as IRawDataSource;
            if (raw == null)
            {
                return;
            }
            // Only the transition to offline is handled; coming online does nothing here.
            if (!raw.IsOnline)
            {
                // Set before Close so OnClosing tolerates the failing server calls.
                _online = false;

                // Invoke with Send priority blocks the callback until Close has run on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                    new ThreadStart(delegate
                    {
                        Close();
                    }));
            }
        }
		#endregion

		#region DataSourceChange event
		/// <summary>
		/// DSC is about the change
		/// </summary>
		/// <param name="sender">Unused</param>
		private void DSChanging(object sender)
        {
			// The dialog does not survive a data source switch; it closes synchronously on the UI
			// thread.
			Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
				new ThreadStart(delegate {
					Close();
				}));
		}
        #endregion DataSourceChange event

        #region Gain map creation failure callback
        /// <summary>
        /// Reports a failed gain table creation
        /// </summary>
        /// <param name="sender">ISWGainCorrection</param>
        private void CreationFailure(object sender)
        {
            ISWGainCorrection gc = sender as ISWGainCorrection;
            if (gc == null)
            {
                throw new InvalidOperationException("Expected an ISWGainCorrection here");
            }

            // Pixel the gain correction reports as failed; its coordinates go into the warning
            // text.
            Fenreria.Interfaces.IPixel p = gc.FailedPixelLocation;

            string msg = "Pixel found out of range for gain correction(lens on): (" + p.X.ToString() + ", " + p.Y.ToString() + ")";
            ErrorDisplay.DisplayBox(DisplayBoxMessage.None,
                                    msg,
                                    "Gain table creation failure",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
        }
        #endregion Gain map creation failure callback

        #region Lens change event------------------------------
        /// <summary>
        /// The lens is changing
        /// </summary>
        /// <param name="sender">unused</param>
        private void LensChanged(object sender)
        {
            UpdateCursorXYValue();
        }
        #endregion Lens change event

        #region Cursor Postion change event--------------
        private void CursorChange(Point pos, double rotation)
        { 
			// Any tracking mode other than MinimumPoint clears the flag, so a later mouse-up does
			// nothing.
			_cursorMoved = (_cursor.Tracking == CrosshairTracking.MinimumPoint);

			// Keeps the spin updates below from being treated as user input.
			_firedFromServer = true;
			UpdateCursorXYValue();
			_firedFromServer = false;
        }
        #endregion Cursor Postion change event----------

        #region Update cursor values
        private void UpdateCursorXYValue()
        {
			// Cursor coordinates are rounded and Y is flipped: with _maxVal 639 and cursor Y
			// 100.4, yc = round(538.6) = 539.
			int xc = (int)Math.Round(_cursor.Center.X);
			int yc = (int)Math.Round((_maxVal - _cursor.Center.Y));

            // Returns once OnClosing has set _gainCorrection to null.
            if (_gainCorrection == null)
            {
                return;
            }

			// The correction value is fetched before dispatching, so only control writes run on
			// the UI thread.
			decimal corrVal = (decimal)_gainCorrection.GetCorrectionValue(new Pixel(xc, yc));

			// Invoke is synchronous, so the spins hold the new values when this method returns.
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
				new ThreadStart(delegate {
					// X and Y are written outside the guard set just below; only CursorChange sets
					// the flag around this call, and for other callers CursorMoved compares
					// against _currX/_currY.
					_xCursor.Value = xc;
					_yCursor.Value = yc;

					//Set the manual spin control value
					_firedFromServer = true;
					// A stored value of 0 is shown as 1; any other value, such as 1.25, is shown
					// unchanged.
					_manPixel.Value = (corrVal == 0) ? 1 : corrVal;
					_firedFromServer = false;
				}));
        }
        #endregion Update cursor values--------------

        #region Gain Table Change event
        /// <summary>
        /// For updating the GC soft check box
        /// </summary>
        /// <param name="sender">ISWGainCorrection</param>
        void gainRouter_SWCorrectionChange(object sender)
        {
            ISWGainCorrection gc = sender as ISWGainCorrection;
            if (gc == null)
            {
                throw new ArgumentException("Expecting and ISWGainCorrection here");
            }

            // The flag is raised before the queued update, so clicks are ignored until the
            // checkbox matches the server.
            _swGainCorrection = gc.SWGainCorrect;
            _swGainCorrectionChangedFromServer = true;
            // BeginInvoke returns at once; the checkbox, its tooltip and the clearing of the flag
            // happen later at Render priority.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                new ThreadStart(delegate {
                    _gainCorrectSoft.IsChecked = _swGainCorrection;
                    _gainCorrectSoftToolTip.Content = (_swGainCorrection == true ? Properties.Resources.SWGainCorrectionToolTipEnabled : Properties.Resources.SWGainCorrectionToolTipDisabled);
                    _swGainCorrectionChangedFromServer = false;
                }));
        }

		/// <summary>
		/// Event: GainFrame has changed. Update local parameters
		/// </summary>
		/// <param name="sender">Gain correction module</param>
		private void GainTableChange(object sender)
		{
			var gf = sender as ISWGainCorrection;
			if (gf == null)
			{
				throw new ArgumentException("Expecting and ISWGainCorrection here");
			}

			// This check is out instead of in the are to speed up. Checking the data
			// is fast because we don't transfer.
			var dataInSW = _gainCorrection.Data != null;

			// Write-to-flash shows only when out of sync and a software table exists,
			// read-from-flash whenever out of sync, and save and the soft checkbox whenever a
			// table exists. In sync with data shows save and the checkbox only.
			this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
				new ThreadStart(delegate {
																	_writeFlash.Visibility = gf.InSync ? Visibility.Collapsed : (dataInSW) ? Visibility.Visible : Visibility.Collapsed;
                                                                    _readFlash.Visibility = gf.InSync ? Visibility.Collapsed : Visibility.Visible;
                                                                    _saveGainMap.Visibility = (dataInSW) ? Visibility.Visible : Visibility.Collapsed;
                                                                    _gainCorrectSoft.Visibility = (dataInSW) ? Visibility.Visible : Visibility.Collapsed;
																}));
            // During construction UpdateCursorXYValue is called explicitly once _cursor is set.
            if (_constructing)
            {
                return;
            }

            UpdateCursorXYValue();
        }
		#endregion Gain Table Change event

        #region ButtonClick events
        #region Flash methods-----------------------------
        /// <summary>
        /// Setting InSync on a worker thread loads from flash while the wait cursor shows;
        /// UpdateMouseCursor dispatches, so the arrow can be restored from that thread.
        /// </summary>
        private async void ReadFlash_Click(object sender, RoutedEventArgs e)
        {
            // Set waiting mouse cursor

            UpdateMouseCursor(System.Windows.Input.Cursors.Wait);

            await Task.Run(() =>
            {
                _gainCorrection.InSync = true;

                UpdateMouseCursor(Cursors.Arrow);
            });

            // Runs after the await, back on the UI thread, so the save button appears once the
            // read has finished.
            _saveGainMap.Visibility = Visibility.Visible;
        }
		#endregion Flash methods

		#region Soft methods
		private async void ReadFile_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new OpenFileDialog();

			ISourceSelectConnect sscTrunk = (ISourceSelectConnect)_dsTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT");
			ICoreLogicTrunk rawDSTrunk = sscTrunk.RawDataSourceTrunk;
			IPyrocamTrigger trig = (IPyrocamTrigger)rawDSTrunk.GetInterfaceX("TRIGGER");

			// File type follows the trigger: no trigger gives *.csv, PULSED gives *.py4gcp and any
			// other mode gives *.py4gcc.
			if (trig == null)
				dialog.Filter = "(" + "*.csv" + ")|" + "*.csv" + "|" + "All Files (*.*)" + "|*.*";
			else
			{
				if (trig.TriggerMode == PyrocamTriggerModes.PULSED)
					dialog.Filter = "(" + "*.py4gcp" + ")|" + "*.py4gcp" + "|" + "All Files (*.*)" + "|*.*";
				else
					dialog.Filter = "(" + "*.py4gcc" + ")|" + "*.py4gcc" + "|" + "All Files (*.*)" + "|*.*";
			}

			dialog.AddExtension = false;
			dialog.CheckFileExists = true;
			dialog.CheckPathExists = true;
			dialog.InitialDirectory = _currentDirectory;
			// Until a file has been chosen, the dialog opens in the user's documents folder.
			if (_currentDirectory == string.Empty)
			{
				dialog.InitialDirectory = _defaultDirectory;
			}
			dialog.ShowReadOnly = false;

			if (dialog.ShowDialog() == false)
			{
				return;
			}
			else
			{
				string fileName = dialog.FileName;
				// Shows only the part after the last backslash; the full path goes in the tooltip.
				_saveLoadFileName.Text = fileName.Substring(fileName.LastIndexOf("\\") + 1);
				_saveLoadFileName.ToolTip = fileName;
				// Remembered so the next open or save dialog starts in the same folder.
				_currentDirectory = new FileInfo(dialog.FileName).DirectoryName;

				// The file is read off the UI thread.
				await Task.Run(() => _gainCorrection.Read(fileName));
			}
        }

        private async void GainCorrectSoft_Click(object sender, RoutedEventArgs e)
        {
            // Ignores the click while a server-driven checkbox update is pending.
            if (_swGainCorrectionChangedFromServer)
            {
                return;
            }

            // Requests the inverse of the last server-reported state; the checkbox follows when
            // the server reports back.
            await Task.Run(() => _gainCorrection.SWGainCorrect = !_swGainCorrection);
        }
		#endregion Soft methods

		#region Create data methods
		private async void CreateGainData_Click(object sender, RoutedEventArgs e)
		{
			UpdateMouseCursor(System.Windows.Input.Cursors.Wait);

			// CreateTable is read on a worker thread while the wait cursor shows; the arrow is
			// restored from that thread through UpdateMouseCursor's dispatch.
			await Task.Run(() =>
			{
				bool create = _gainCorrection.CreateTable;

				UpdateMouseCursor(Cursors.Arrow);
			});
		}
		#endregion Create data methods

		#region Write methods
		private async void WriteFile_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new SaveFileDialog();

			ICoreLogicTrunk rawDSTrunk = (ICoreLogicTrunk)_dsTrunk.GetInterfaceX("RAW_DATA_SOURCE_TRUNK");
			IPyrocamTrigger trig = (IPyrocamTrigger)rawDSTrunk.GetInterfaceX("TRIGGER");

			// Same trigger-based filter choice as ReadFile_Click, but the raw trunk is looked up
			// by key.
			if (trig == null)
			{
				dialog.Filter = "(" + "*.csv" + ")|" + "*.csv" + "|" + "All Files (*.*)" + "|*.*";
			}
			else
			{
				if (trig.TriggerMode == PyrocamTriggerModes.PULSED)
				{
					dialog.Filter = "(" + "*.py4gcp" + ")|" + "*.py4gcp" + "|" + "All Files (*.*)" + "|*.*";
				}
				else
				{
					dialog.Filter = "(" + "*.py4gcc" + ")|" + "*.py4gcc" + "|" + "All Files (*.*)" + "|*.*";
				}
			}
			// Unlike reading, a missing extension is added and overwriting needs confirmation.
			dialog.AddExtension = true;
			dialog.CheckPathExists = true;
			dialog.InitialDirectory = _currentDirectory;
			if (_currentDirectory == string.Empty)
			{
				dialog.InitialDirectory = _defaultDirectory;
			}
			dialog.ValidateNames = true;
			dialog.OverwritePrompt = true;

			if (dialog.ShowDialog() == false)
			{
				return;
			}
			else
			{
				var fileName = dialog.FileName;
				_saveLoadFileName.Text = fileName.Substring(fileName.LastIndexOf("\\") + 1);
				_saveLoadFileName.ToolTip = fileName;
				_currentDirectory = new FileInfo(dialog.FileName).DirectoryName;

				// Write Gain Table data.
				await Task.Run(() => _gainCorrection.Write(fileName));
			}
		}

		private async void WriteFlash_Click(object sender, RoutedEventArgs e)
		{
			// Set waiting mouse cursor
			UpdateMouseCursor(Cursors.Wait);

			// Follows the same wait-cursor pattern, reading PersistDataToCamera on a worker
			// thread.
			await Task.Run(() =>
			{
				// Write Gain Table data.
				bool persist = _gainCorrection.PersistDataToCamera;

				// Restore cursor
				UpdateMouseCursor(Cursors.Arrow);
			});
		}
		#endregion Write methods

		#region Default/Reset methods
		private async void ResetValues_Click(object sender, RoutedEventArgs e)
        {
            // Reset runs off the UI thread; visibility changes arrive through GainTableChange.
            await Task.Run(() => _gainCorrection.Reset());
        }
		#endregion Default/Reset methods
		#endregion ButtonClick events

		#region Manual spin edit set
		/// <summary>
		/// Value Changed Event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Skips changes made by UpdateCursorXYValue or the constructor.
            if (_firedFromServer)
            {
                return;
            }

			// Spin X/Y are already in flipped pixel coordinates, matching what UpdateCursorXYValue
			// reads from.
			var pixel = new Pixel((int)_xCursor.Value, (int)_yCursor.Value);
			var corrVal = (float)_manPixel.Value;

			await Task.Run(() => _gainCorrection.SetValue(pixel, corrVal));
        }
        #endregion Manual spin edit set

        #region Spinedit control events -----------------------
        private void CursorMoved(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_firedFromServer)
            {
                return;
            }

            // Both spins share this handler; an unchanged pair is not sent to the cursor again.
            if (_currX == (int)_xCursor.Value && _currY == (int)_yCursor.Value)
            {
                return;
            }

            _currX = (int)_xCursor.Value;
            _currY = (int)_yCursor.Value;

            UpdateCursor(_currX, _currY);
        }

        void UpdateCursor(int x, int y)
        {
			// Reverses the Y flip: spin Y 539 with _maxVal 639 puts the cursor at 100.
			_cursor.Center = new Point(x, _maxVal - y);
        }
		#endregion Spinedit control events--------------

		#region Mouse up, Window closing events
		private void MainWindow_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Acts only after a minimum-point tracking move; the flag is cleared once the cursor
			// is re-centred.
			if (_cursorMoved == false)
				return;

			UpdateCursor((int)_xCursor.Value, (int)_yCursor.Value);
			_cursorMoved = false;
        }

        /// <summary>
        /// Deconstruction event
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unsed</param>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Software correction is turned off on close; a failure is rethrown only while the
                // camera is online.
                _gainCorrection.SWGainCorrect = false;
            }
            catch (Exception except)
            {
                if (_online == true)
                {
                    throw except;
                }
            }

			// Must be removed, or the main window would keep calling into a closed dialog.
			_mainWindow.MouseUp -= new MouseButtonEventHandler(MainWindow_MouseUp);

			//Stop listening to the raw ds
			var rdsTrunk = _dsTrunk.GetInterfaceX("RAW_DATA_SOURCE_TRUNK") as ICoreLogicTrunk;
			if (rdsTrunk == null)
			{
				throw new InvalidOperationException("Unable to get rawDSTrunk from DSTrunk");
			}
            var raw = rdsTrunk.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange;
			if (raw == null)
			{
				throw new InvalidOperationException("GainCorrectionDialogUI unable to find the raw ds in the data source trunk");
			}

            // Each router registered in the constructor is removed from the source it was added
            // to.
            raw.RemoveCallback(_lensRouter);
            raw.RemoveCallback(_rdsRouter);
            _cursor.RemoveCallback(_cursorRouter);

            //Stop listening to the dsc bus.
            var sscTrunk = _dsTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISupportServerChange;
            if (sscTrunk == null)
            {
                throw new InvalidOperationException("BadPixCorrectionDialog unable to find SourceSelectConnect in DataSource trunk");
            }
            sscTrunk.RemoveCallback(_dscRouter);

            (_gainCorrection as ISupportServerChange).RemoveCallback(_gainRouter);
            // References are dropped; any later callback that still reaches UpdateCursorXYValue
            // returns early on the null _gainCorrection.
            _gainRouter = null;
            _dsTrunk = null;
            _gainCorrection = null;
            _mainWindow = null;
            _lensRouter = null;
            _dscRouter = null;
            _rdsRouter = null;
        }
        #endregion Mouse up, Window closing events

        /// <summary>
        /// Sets the cursor on this dialog and the main window synchronously on the UI thread. It
        /// captures the mouse while the wait cursor shows and releases it for any other cursor.
        /// </summary>
        void UpdateMouseCursor(Cursor c)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send,
                new ThreadStart(delegate
                {
                    // Guards against the application or its main window being gone, e.g. during
                    // shutdown.
                    if (Application.Current != null)
                    {
                        if (Application.Current.MainWindow != null)
                        {
                            this.Cursor = c;
                            Application.Current.MainWindow.Cursor = c;
                        }
                    }

                    if (c == Cursors.Wait)
                        System.Windows.Input.Mouse.Capture(this);
                    else
                        System.Windows.Input.Mouse.Capture(null);
                }));
        }
    }
}
