/*
 * Keeps two toggle buttons, for bad-pixel correction and for gain correction, in step with a
 * Pyrocam III raw data source. The constructor resolves the source through the trunk. It registers
 * a trigger-method router on the trunk and two on/off routers on the source's server-change
 * interface, then asks for a refresh of each. Router callbacks move onto the buttons' dispatcher,
 * update enablement or checked state, and set a reset event that InitializeDone waits on. Clicks
 * flip a button and write its new state to the source, while a flag makes clicks during
 * server-driven updates return early.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Pyrocam.III.UI
{
    public partial class BadPixGainCorrectionUI : IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Each event starts unsignalled and is set by its router callback after the UI update has
        /// run. Being manual-reset, it stays set, so later waits return at once.
        /// </summary>
        private readonly ManualResetEvent _triggerMethodEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _badPixCorrectionEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _gainCorrectionEvent = new ManualResetEvent(false);

        // IPyrocamIIIRawDataSource
        private readonly IPyrocamIIIRawDataSource _pyrocamIIIRawDataSource;

        /// <summary>
        /// True only while BadPixCorrectionChanged assigns IsChecked on the UI thread, so
        /// BadPixCorrection_Click ignores anything raised by that assignment instead of sending the
        /// value back to the source.
        /// </summary>
        private bool _bBadPixCorrectionFiredFromServer;

        public BadPixGainCorrectionUI(ISupportGetInterfaceX trunk)
        {
            InitializeComponent();

            // The trunk lookup uses a direct cast, so a wrong type throws here. The raw data
            // source uses as, so a missing or wrong-typed source becomes null and is rejected just
            // below.
            var rawDataSourceTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            _pyrocamIIIRawDataSource = rawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPyrocamIIIRawDataSource;
            if (_pyrocamIIIRawDataSource == null)
            {
                throw new NullReferenceException("PyrocamIIITriggerMethodUI::PyrocamIIITriggerMethodUI() - IPyrocamIIIRawDataSource is null");
            }

            // Registered and then refreshed, so button enablement can be set from the current
            // trigger method without waiting for a change.
            var triggerMethodRouter = new TriggerMethodRouter("BadPixGainCorrectionUI");
            triggerMethodRouter.TriggerMethodChange += TriggerMethodChanged;
            rawDataSourceTrunk.AddCallback(triggerMethodRouter);
            rawDataSourceTrunk.EventRefresh(triggerMethodRouter);
            // The on/off routers are added to the source's server-change interface rather than the
            // trunk, so a source without it cannot be used.
            var server = _pyrocamIIIRawDataSource as ISupportServerChange;
            if (server == null)
            {
                throw new InvalidOperationException("BadPixGainCorrectionUI is unable to register for bad pixel On/Off events");
            }
            var badPixCorrectionRouter = new BadPixelCorrectionRouter("BadPixGainCorrectionUI");
            badPixCorrectionRouter.OnOffChange += BadPixCorrectionChanged;
            // A false return from AddCallback is turned into an exception that aborts
            // construction.
            if (server.AddCallback(badPixCorrectionRouter) == false)
            {
                throw new InvalidOperationException("BadPixGainCorrectionUI is unable to register for bad pixel correction On/Off events");
            }
            server.EventRefresh(badPixCorrectionRouter);
            var gainCorrectionRouter = new GainCorrectionRouter("BadPixGainCorrectionUI");
            gainCorrectionRouter.OnOffChange += GainCorrectionChanged;
            if (server.AddCallback(gainCorrectionRouter) == false)
            {
                throw new InvalidOperationException("BadPixGainCorrectionUI is unable to register for gain correction On/Off events");
            }
            server.EventRefresh(gainCorrectionRouter);
        }

        private void TriggerMethodChanged(object sender)
        {
            // The update is queued with BeginInvoke at Render priority, and the notifying caller
            // does not wait for it to run.
            BadPixCorrectionBtn.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
            {
                // Enablement follows the source's validity flags, which are re-read on every
                // trigger-method change.
                BadPixCorrectionBtn.IsEnabled = _pyrocamIIIRawDataSource.BadPixValid;
                GainCorrectionBtn.IsEnabled = _pyrocamIIIRawDataSource.GainCorrectionValid;
                _triggerMethodEvent.Set();
            }));
        }

        #region Control Event Handler
        private void BadPixCorrection_Click(object sender, RoutedEventArgs e)
        {
            if (_bBadPixCorrectionFiredFromServer)
            {
                return;
            }
            if (_pyrocamIIIRawDataSource == null)
            {
                return;
            }

            // The checked state is flipped here and then sent to the source. For example, a click
            // on an unchecked button checks it and sends true.
            BadPixCorrectionBtn.IsChecked = !BadPixCorrectionBtn.IsChecked;
            _pyrocamIIIRawDataSource.SetBadPixCorrection(BadPixCorrectionBtn.IsChecked);
        }

        private void BadPixCorrectionChanged(object sender)
        {
            BadPixCorrectionBtn.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
            {
                // Both the flag and the assignment run on the UI thread, so the click handler sees
                // the flag only during this assignment.
                _bBadPixCorrectionFiredFromServer = true;
                BadPixCorrectionBtn.IsChecked = _pyrocamIIIRawDataSource.BadPixCorrection;
                _bBadPixCorrectionFiredFromServer = false;
                _badPixCorrectionEvent.Set();
            }));
        }

        /// <summary>
        /// Same role as _bBadPixCorrectionFiredFromServer, for the gain button.
        /// </summary>
        private bool _bGainCorrectionFiredFromServer;
        private void GainCorrection_Click(object sender, RoutedEventArgs e)
        {
            if (_bGainCorrectionFiredFromServer)
            {
                return;
            }
            if (_pyrocamIIIRawDataSource == null)
            {
                return;
            }

            GainCorrectionBtn.IsChecked = !GainCorrectionBtn.IsChecked;
            _pyrocamIIIRawDataSource.SetGainCorrection(GainCorrectionBtn.IsChecked);
        }

        private void GainCorrectionChanged(object sender)
        {
            GainCorrectionBtn.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
            {
                _bGainCorrectionFiredFromServer = true;
                // The value is read from the source when the queued update runs, not when the
                // notification arrived.
                GainCorrectionBtn.IsChecked = _pyrocamIIIRawDataSource.GainCorrection;
                _bGainCorrectionFiredFromServer = false;
                _gainCorrectionEvent.Set();
            }));
        }
        #endregion

        /// <summary>
        /// The persistence key is the name of the bad-pixel/gain-correction privilege.
        /// </summary>
        public string VisibilityPersistenceString => PyrocamIIIPrivileges.BADPIXEL_GAIN_CORRECTION_PRIVILEGE.ToString();

        public void InitializeDone()
        {
            // Each wait is capped at 10000 ms and its result is ignored. An event that never fires
            // delays this call by 10 s, up to 30 s for all three, and then it returns anyway.
            _triggerMethodEvent.WaitOne(10000);
            _badPixCorrectionEvent.WaitOne(10000);
            _gainCorrectionEvent.WaitOne(10000);
        }

    }
}
