namespace Fenreria.Source.Pyrocam.IV.UI
{
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.ConsoleService;
    using Fenreria.Interfaces.Pyrocam.IV;
    using Fenreria.Shared;
    using Fenreria.Shared.UI;
    using Fenreria.Source.Pyrocam.IV.UI.Properties;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Handles the gain correction UI
    /// </summary>
    public partial class GainCorrectionUI : IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// IGainCorrection article
        /// </summary>
        private readonly IPyrocamIVGainCorrection _pyrocamIVGainCorrection;

        /// <summary>
        /// Manual reset event triggered when the trigger method comes from the server
        /// Ensures all client UIs are updated to the same state
        /// </summary>
        private readonly ManualResetEvent _triggerMethodEvent = new ManualResetEvent(false);

        /// <summary>
        /// Loose flag that prevents the events from being fired twice
        /// </summary>
        private bool _bGainCorrectionFiredFromServer;

        /// <summary>
        /// Manual reset event triggered when the bad pixel correction comes from the server
        /// Ensures all client UIs are updated to the same state
        /// </summary>
        private readonly ManualResetEvent _badPixCorrectionEvent = new ManualResetEvent(true);

        /// <summary>
        /// Manual reset event triggered when the gain correction comes from the server
        /// Ensures all client UIs are updated to the same state
        /// </summary>
        private readonly ManualResetEvent _gainCorrectionEvent = new ManualResetEvent(false);

        /// <summary>
        /// Ref to the gain correction dialog
        /// </summary>
        private GainCorrectionDialogUI _gainCorrDialog;

        /// <summary>
        /// Trunk handed to the gain correction dialog and used to find the data source trunk.
        /// </summary>
        private readonly ICoreLogicTrunk _dsTrunk;

        /// <summary>
        /// Initializes a new instance of the <see cref="GainCorrectionUI"/> class.
        /// </summary>
        /// <param name="trunk">Vcam trunk</param>
        public GainCorrectionUI(ICoreLogicTrunk trunk)
        {
            InitializeComponent();
            Visibility = Visibility.Collapsed;

            IsVisibleChanged += this.GainCorrectionUI_IsVisibleChanged;
            _dsTrunk = trunk;

            // Gain Correction
            var ds = (ICoreLogicTrunk)_dsTrunk.GetInterfaceX(
                Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

            _pyrocamIVGainCorrection = (IPyrocamIVGainCorrection)
                                           ds.GetInterfaceX(
                                               Interfaces.RawDataSource.RawDataSourceInterfaces.GAIN_CORRECTION.ToString());
            if (_pyrocamIVGainCorrection == null)
            {
                throw new InvalidDataSourceException(
                    "GainCorrectionUI was unable to get the PyrocamIVGainCorrection");
            }

            // This handler shows the progress windows while the server checks or writes gain
            // tables; it is registered before the router so it is in place when the refresh below
            // replays state.
            var gainTableCheckDlg = new GainTableReadWriteDlg("GainCorrectionUI");
            if (!((ISupportServerChange)_pyrocamIVGainCorrection).AddCallback(gainTableCheckDlg))
            {
                throw new InvalidOperationException("PyrocamIVGainCorrection is unable to register GainTableCheckDlg");
            }

            var gainCorrectionRouter = new GainCorrectionRouter("GainCorrectionUI");
            gainCorrectionRouter.OnOffChange += GainCorrectionChanged;
            gainCorrectionRouter.GainFrameWrite += GainFrameWritten;

            // The same gain correction object is cast again; a direct cast never yields null here,
            // so the null check cannot fire.
            ISupportServerChange serverChange = (ISupportServerChange)_pyrocamIVGainCorrection;

            if (serverChange == null)
            {
                throw new InvalidOperationException("GainCorrectionUi is unable to register for GainCorrection change events");
            }

            if (!serverChange.AddCallback(gainCorrectionRouter))
            {
                throw new InvalidOperationException("GainCorrectionUi is unable to register for GainCorrection change events");
            }

            // Replays the current on/off state into this client as soon as the router is
            // registered.
            serverChange.EventRefresh(gainCorrectionRouter);

            // Trigger
            var ds2 = (ICoreLogicTrunk)_dsTrunk.GetInterfaceX(
                Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

            IPyrocamTrigger trigger = (IPyrocamTrigger)ds2.GetInterfaceX(
                Interfaces.RawDataSource.RawDataSourceInterfaces.TRIGGER.ToString());
            if (trigger == null)
            {
                throw new InvalidOperationException("GainCorrectionUI is unable to find the trigger object");
            }

            var triggerRouter = new TriggerRouter("GainCorrectionUI");
            triggerRouter.TriggerTypeChange += TriggerTypeChange;

            serverChange = (ISupportServerChange)trigger;
            if (serverChange == null)
            {
                throw new InvalidOperationException("GainCorrectionUI is unable to register for Trigger change events");
            }

            if (!serverChange.AddCallback(triggerRouter))
            {
                throw new InvalidOperationException("GainCorrectionUI is unable to register for Trigger change events");
            }

            // Replaying the trigger state runs TriggerTypeChange once at startup, which both
            // enables the button and writes GainCorrection to the server.
            serverChange.EventRefresh(triggerRouter);
        }

        /// <summary>
        /// Called when the trigger method changes
        /// </summary>
        /// <param name="sender">The event origination object</param>
        private void TriggerTypeChange(object sender)
        {
            // Availability depends on the trigger method; it is read before the UI hop so the UI
            // and the server write below use the same value.
            bool correctionAvailable = _pyrocamIVGainCorrection.GainCorrectionAvailable;

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                _bGainCorrectionFiredFromServer = true;
                this._gainCorrectionBtn.IsEnabled = correctionAvailable;
                _bGainCorrectionFiredFromServer = false;
                _triggerMethodEvent.Set();
            }));

            // Runs on the callback thread without waiting for the UI: whenever the trigger
            // changes, gain correction is switched off if not available and otherwise left as set.
            _pyrocamIVGainCorrection.GainCorrection = correctionAvailable && _pyrocamIVGainCorrection.GainCorrection;
        }

        /// <summary>
        /// Toggles gain correction on the server if it was not caused by an event coming
        /// from the server
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">Event arguments</param>
        private async void GainCorrection_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks raised while a server update is being applied, and clicks before the
            // correction object exists.
            if (_bGainCorrectionFiredFromServer || _pyrocamIVGainCorrection == null)
            {
                return;
            }

            bool on = !_gainCorrectionBtn.IsChecked;
            _gainCorrectionBtn.IsChecked = on;
            // The server write runs on a pool thread so a slow gain correction call does not block
            // the UI; the UI gets the confirmed state back through GainCorrectionChanged.
            await System.Threading.Tasks.Task.Run(() =>
            {
                return _pyrocamIVGainCorrection.GainCorrection = on;
            });
        }

        /// <summary>
        /// Called when gain correction on the server changes
        /// </summary>
        /// <param name="sender">The event origination object</param>
        private void GainCorrectionChanged(object sender)
        {
            IPyrocamIVGainCorrection gainCorrection = (IPyrocamIVGainCorrection)sender;
            if (gainCorrection == null)
            {
                throw new InvalidOperationException("Expected an IGainCorrection here");
            }

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                _bGainCorrectionFiredFromServer = true;
                // GainCorrection is read here on the UI thread, so both lines show the server
                // value at the time the update runs, not at the time of the event.
                this._gainCorrectionBtn.IsChecked = gainCorrection.GainCorrection;
                this.GainCorrectionToolTipText.Text = gainCorrection.GainCorrection ? Properties.Resources.DisableGainCorrection : Properties.Resources.EnableGainCorrection;
                _bGainCorrectionFiredFromServer = false;
                _gainCorrectionEvent.Set();
            }));
        }

        /// <summary>
        /// Called when the gain correction is re-enabled after a frame write
        /// </summary>
        /// <param name="sender">The sender</param>
        private void GainFrameWritten(object sender)
        {
            // Only re-enables the button; the checked state and tooltip are left to
            // GainCorrectionChanged.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
            new ThreadStart(() =>
            {
                _bGainCorrectionFiredFromServer = true;
                this._gainCorrectionBtn.IsEnabled = true;
                _bGainCorrectionFiredFromServer = false;
                _gainCorrectionEvent.Set();
            }));
        }

        /// <summary>
        /// Gets visibility members
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return "GAIN_CORRECTION"; }
        }

        /// <summary>
        /// Waits for all server change events to be done
        /// </summary>
        public void InitializeDone()
        {
            // Each wait gives up after 10 seconds; nothing in this class sets
            // _badPixCorrectionEvent, so it starts signalled and its wait returns at once.
            _triggerMethodEvent.WaitOne(10000);
            _badPixCorrectionEvent.WaitOne(10000);
            _gainCorrectionEvent.WaitOne(10000);
        }

        #region expand button handlers

        /// <summary>
        /// Launches the gain correction dialog
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">Event arguments</param>
        private void LaunchGainCorrectionDialog(object sender, RoutedEventArgs e)
        {

            Point point = (e.OriginalSource as Visual).PointToScreen(new Point(0, 0));

            // Only one dialog is kept open; launching again only moves the open dialog to the
            // launcher.
            if (_gainCorrDialog != null)
            {
                _gainCorrDialog.Top = (point.Y + this.DesiredSize.Height);
                _gainCorrDialog.Left = (point.X + this.DesiredSize.Width);
                return;
            }

            // The wait cursor covers the dialog constructor, which can be slow.
            Cursor = Cursors.Wait;
            _gainCorrDialog = new GainCorrectionDialogUI(_dsTrunk)
            {
                Top = (point.Y + this.DesiredSize.Height),
                Left = (point.X + this.DesiredSize.Width),
                Owner = System.Windows.Application.Current.MainWindow
            };

            Cursor = Cursors.Arrow;
            // Clearing the reference on close lets the next launch create a new dialog.
            _gainCorrDialog.Closed += new EventHandler(this.GainCorrectionDialogClosed);
            _gainCorrDialog.Show();
        }

        /// <summary>
        /// Nulls the reference to the gain correction dialog after it closes
        /// </summary>
        /// <param name="sender">The event originotor</param>
        /// <param name="e">Event args</param>
        private void GainCorrectionDialogClosed(object sender, EventArgs e)
        {
            _gainCorrDialog = null;
        }

        /// <summary>
        /// Called when the visibility of this control changes to invisible
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event args</param>
        private void GainCorrectionUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_gainCorrDialog == null)
            {
                return;
            }

            // The dialog is closed only when the panel is collapsed.
            if (Visibility != Visibility.Collapsed)
            {
                return;
            }

            _gainCorrDialog.Close();
            _gainCorrDialog = null;
        }

        #endregion
    }
}
