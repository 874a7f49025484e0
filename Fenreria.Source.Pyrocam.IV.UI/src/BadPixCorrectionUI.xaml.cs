namespace Fenreria.Source.Pyrocam.IV.UI
{
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.ConsoleService;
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
    /// Handles the bad pixel correction UI
    /// </summary>
    public partial class BadPixCorrectionUI : IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Trunk for this object
        /// </summary>
        private readonly ICoreLogicTrunk _trunk = null;

        /// <summary>
        /// Article object that controls bad pixel correction
        /// </summary>
        private readonly Fenreria.Interfaces.RawDataSource.IBadPixelCorrection _pyrocamIVBadPixelCorrection;

        /// <summary>
        /// Manual reset event triggered when the trigger method comes from the server
        /// Ensures all client UIs are updated to the same state
        /// </summary>
        private readonly ManualResetEvent _triggerMethodEvent = new ManualResetEvent(false);

        /// <summary>
        /// Loose flag that prevents the events from being fired twice
        /// </summary>
        private bool _bBadPixCorrectionFiredFromServer;

        /// <summary>
        /// Manual reset event triggered when the bad pixel correction comes from the server
        /// Ensures all client UIs are updated to the same state
        /// </summary>
        private readonly ManualResetEvent _badPixCorrectionEvent = new ManualResetEvent(false);

        /// <summary>
        /// Manual reset event triggered when the gain correction comes from the server
        /// Ensures all client UIs are updated to the same state
        /// </summary>
        private readonly ManualResetEvent _gainCorrectionEvent = new ManualResetEvent(false);

        /// <summary>
        /// Ref to the bad pixel correction dialog
        /// </summary>
        private BadPixCorrectionDialog _badPixCorrDialog;

        /// <summary>
        /// Initializes a new instance of the <see cref="BadPixCorrectionUI"/> class.
        /// </summary>
        /// <param name="trunk">Ds trunk</param>
        public BadPixCorrectionUI(ICoreLogicTrunk trunk)
        {
            // Starts collapsed, so the dialog cleanup in BadPixCorrectionUI_IsVisibleChanged has
            // nothing to close until the panel has been shown and hidden again.
            InitializeComponent();

            Visibility = Visibility.Collapsed;

            IsVisibleChanged += this.BadPixCorrectionUI_IsVisibleChanged;
            _trunk = trunk;

            // Bad Pixel Correction
            var ds = (ICoreLogicTrunk)_trunk.GetInterfaceX(
                Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

            // The correction object is reached through the data source trunk, not through the
            // trunk passed in, so both lookups must succeed before any callback can be registered.
            _pyrocamIVBadPixelCorrection = (Interfaces.RawDataSource.IBadPixelCorrection)
                ds.GetInterfaceX(
                    Interfaces.RawDataSource.RawDataSourceInterfaces.BAD_PIXEL_CORRECTION.ToString());

            // Failing here stops the panel from being built at all, rather than leaving a button
            // with no object behind it.
            if (_pyrocamIVBadPixelCorrection == null)
            {
                throw new InvalidDataSourceException("PyrocamIVBadPixelCorrectionUI is unable to get the PyrocamIVBadPixelCorrection");
            }

            // The router is the object the server calls back on; this control only subscribes to
            // its OnOffChange event.
            var badPixelCorrectionRouter = new BadPixelCorrectionRouter("BadPixCorrectionUI");
            badPixelCorrectionRouter.OnOffChange += BadPixCorrectionChanged;

            // A direct cast throws InvalidCastException when the interface is missing, so this
            // null check only catches a null reference, which the check above already rules out.
            ISupportServerChange serverChange = (ISupportServerChange)_pyrocamIVBadPixelCorrection;

            if (serverChange == null)
            {
                throw new InvalidOperationException("BadPixCorrectionUI is unable to register for Bad Pixel change events");
            }

            // AddCallback returning false is treated as fatal, because without the callback this
            // client would never follow changes made from other clients.
            if (!serverChange.AddCallback(badPixelCorrectionRouter))
            {
                throw new InvalidOperationException("BadPixCorrectionUI is unable to register for Bad Pixel change events");
            }

            // Asks the server to replay the current state now, so the button starts in step with
            // the server instead of unchecked.
            serverChange.EventRefresh(badPixelCorrectionRouter);
        }

        /// <summary>
        /// Toggles bad pixel correction on the server if it was not caused by an event coming
        /// from the server
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">Event arguments</param>
        private void BadPixCorrection_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked while applying a server update can land here; returning stops that
            // echo from being sent back to the server as a new toggle.
            if (_bBadPixCorrectionFiredFromServer)
            {
                return;
            }

            if (_pyrocamIVBadPixelCorrection == null)
            {
                return;
            }

            // The button is flipped here by hand and the new state is sent to the server; the
            // server callback later sets the same value again for every client.
            BadPixCorrectionBtn.IsChecked = !BadPixCorrectionBtn.IsChecked;
            _pyrocamIVBadPixelCorrection.SetBadPixelCorrection(BadPixCorrectionBtn.IsChecked);
        }

        /// <summary>
        /// Called when bad pixel correction changes on the server
        /// </summary>
        /// <param name="sender">The event originator</param>
        private void BadPixCorrectionChanged(object sender)
        {
            var badPixelCorrection = (Interfaces.RawDataSource.IBadPixelCorrection)sender;

            if (badPixelCorrection == null)
            {
                throw new InvalidOperationException("Expecting and IBadPixelCorrection here");
            }

            // Read on the callback thread, before the UI hop, so the UI applies the value as the
            // server reported it at the time of the event.
            bool correctionOn = badPixelCorrection.CorrectionEnabled;

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                // The flag is only true while this block runs on the UI thread, which is the same
                // thread the click handler runs on, so a click cannot interleave with it.
                _bBadPixCorrectionFiredFromServer = true;
                this.BadPixCorrectionBtn.IsChecked = correctionOn;
                this.BadPixelToolTipText.Text = correctionOn ? Properties.Resources.DisableBadPixelCorrection : Properties.Resources.EnableBadPixelCorrection;
                _bBadPixCorrectionFiredFromServer = false;
                // Marks that at least one server state has reached the UI; InitializeDone waits on
                // this.
                _badPixCorrectionEvent.Set();
            }));
        }

        /// <summary>
        /// Gets visibility members
        /// </summary>
        public string VisibilityPersistenceString => "BAD_PIXEL_CORRECTION";

        /// <summary>
        /// Waits for all server change events to be done
        /// </summary>
        public void InitializeDone()
        {
            // Each wait gives up after 10 seconds and carries on; nothing in this class ever sets
            // _triggerMethodEvent or _gainCorrectionEvent, so those two waits always take the full
            // 10 seconds.
            _triggerMethodEvent.WaitOne(10000);
            _badPixCorrectionEvent.WaitOne(10000);
            _gainCorrectionEvent.WaitOne(10000);
        }

        #region expand button handlers

        /// <summary>
        /// Launches the Bad Pixel Dialog
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">Event arguments</param>
        private void LaunchBadPixCorrectionDialog(object sender, RoutedEventArgs e)
        {
            // Uses the screen position of the launcher so the dialog opens just below and to the
            // right of this ribbon bar.
            Point point = (e.OriginalSource as Visual).PointToScreen(new Point(0, 0));

            // Only one dialog is kept open; launching again only moves the open dialog to the
            // launcher.
            if (_badPixCorrDialog != null)
            {
                _badPixCorrDialog.Top = point.Y + this.DesiredSize.Height;
                _badPixCorrDialog.Left = point.X + this.DesiredSize.Width;
                return;
            }

            // Building the dialog can be slow, so the wait cursor covers only the constructor.
            Cursor = Cursors.Wait;
            _badPixCorrDialog = new BadPixCorrectionDialog(_trunk);
            Cursor = Cursors.Arrow;

            _badPixCorrDialog.Top = (point.Y + this.DesiredSize.Height);
            _badPixCorrDialog.Left = (point.X + this.DesiredSize.Width);
            _badPixCorrDialog.Owner = System.Windows.Application.Current.MainWindow;
            // Clearing the reference on close lets the next launch create a new dialog.
            _badPixCorrDialog.Closed += new EventHandler(this.BadPixDialogClosed);
            _badPixCorrDialog.Show();
        }

        /// <summary>
        /// Nulls the reference to the bad pixel correction dialog after it closes
        /// </summary>
        /// <param name="sender">The event originotor</param>
        /// <param name="e">Event args</param>
        private void BadPixDialogClosed(object sender, EventArgs e)
        {
            _badPixCorrDialog = null;
        }

        /// <summary>
        /// Called when the visibility of this control changes to invisible
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Event args</param>
        private void BadPixCorrectionUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_badPixCorrDialog == null)
            {
                return;
            }

            // The dialog is closed only when the panel is collapsed; becoming hidden or visible
            // leaves it open.
            if (Visibility != Visibility.Collapsed)
            {
                return;
            }

            _badPixCorrDialog.Close();
            _badPixCorrDialog = null;
        }

        #endregion
    }
}
