/*
 * Lets the user pick the camera's trigger method (pulsed or chopped), chop rate and pulse lock-in
 * mode, and shows the values the raw data source reports back. The constructor resolves the
 * consumer and the raw data source from the raw data source trunk. It then registers four routers
 * whose events reach the *Changed handlers, refreshing each one at once. Each handler reads the
 * source on the calling thread and applies the result to the controls through the dispatcher. The
 * click handlers write the user's choice to the source, and the ManualResetEvents let
 * InitializeDone block until the first values have been shown.
 */
using System;
using System.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
// ReSharper disable EmptyGeneralCatchClause

namespace Fenreria.Source.Pyrocam.III.UI
{
    /// <summary>
    /// Interaction logic for PyrocamIIITriggerMethodUI.xaml
    /// </summary>
    public partial class PyrocamIIITriggerMethodUI : IVisibilityPersistence, IInitialized
    {
        readonly IConsumer _consumer;
        readonly IPyrocamIIIRawDataSource _pyrocamIIIRawDataSource;

        /// <summary>
        /// True only while a dispatched server update is being applied, so TriggerMethod_Click
        /// ignores clicks raised during it instead of writing the value back. Volatile because the
        /// flag is read across threads.
        /// </summary>
        volatile Boolean _bTriggerMethodFiredFromServer;
        /// <summary>
        /// Set after the first trigger method update reaches the UI. Manual-reset, so it stays set
        /// for InitializeDone however many updates arrive.
        /// </summary>
        readonly ManualResetEvent _triggerMethodEvent;

        volatile Boolean _bChopRateFiredFromServer;
        readonly ManualResetEvent _chopRateEvent;
        readonly ManualResetEvent _chopSyncEvent;

        volatile Boolean _bLockinFiredFromServer;
        readonly ManualResetEvent _lockinEvent;
        readonly ManualResetEvent _lockinPeriodEvent;

        public String VisibilityPersistenceString { get { return PyrocamIIIPrivileges.TRIGGERMETHOD_PRIVILEGE.ToString(); } }

        public PyrocamIIITriggerMethodUI(ISupportGetInterfaceX trunk)
        {
            _triggerMethodEvent = new ManualResetEvent(false);
            _chopRateEvent = new ManualResetEvent(false);
            _chopSyncEvent = new ManualResetEvent(false);
            _lockinEvent = new ManualResetEvent(false);
            _lockinPeriodEvent = new ManualResetEvent(false);

            Guid uniqueId = Guid.NewGuid();
            UniqueKey = uniqueId.ToString();

            // The culture is set before InitializeComponent so the localized strings are looked up
            // in that culture. This includes the pulsed, chopped, lockin and auto headers that the
            // click handlers compare against.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            InitializeComponent();

            // A direct cast, so a trunk of another type throws here. The raw data source below
            // uses as, so a wrong type becomes null and is rejected just after.
            var coreLogicTrunk = (ICoreLogicTrunk) trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            _consumer = coreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            _pyrocamIIIRawDataSource = coreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IPyrocamIIIRawDataSource;

            if (_pyrocamIIIRawDataSource == null)
                throw new NullReferenceException("PyrocamIIITriggerMethodUI::PyrocamIIITriggerMethodUI() - IPyrocamIIIRawDataSource is null");

            // Each router is registered with AddCallback before EventRefresh, so the refreshed
            // values already reach the handlers and the panel starts with the source's current
            // state.
            var triggerMethodRouter = new TriggerMethodRouter("PyrocamIIITriggerMethodUI");
            triggerMethodRouter.TriggerMethodChange += TriggerMethodChanged;
            coreLogicTrunk.AddCallback(triggerMethodRouter);
            coreLogicTrunk.EventRefresh(triggerMethodRouter);

            var chopperRouter = new ChopperChangeRouter("PyrocamIIITriggerMethodUI");
            chopperRouter.ChopRateChange += ChopRateChanged;
            chopperRouter.ChopSyncChange += ChopSyncChanged;
            coreLogicTrunk.AddCallback(chopperRouter);
            coreLogicTrunk.EventRefresh(chopperRouter);

            var pulsedChangeRouter = new PulsedChangeRouter("PyrocamIIITriggerMethodUI");
            pulsedChangeRouter.LockinChange += LockinChanged;
            pulsedChangeRouter.LockinPeriodChange += LockinPeriodChanged;
            coreLogicTrunk.AddCallback(pulsedChangeRouter);
            coreLogicTrunk.EventRefresh(pulsedChangeRouter); //Refresh data from the trunk.

            var triggerRateRouter = new TriggerRateRouter("PyrocamIIICameraInfo");
            triggerRateRouter.TriggerRateChange += TriggerRateChanged;
            coreLogicTrunk.AddCallback(triggerRateRouter);
            coreLogicTrunk.EventRefresh(triggerRateRouter); //Refresh data from the trunk.
        }

        /// <summary>
        /// Exceptions while reading the rate are swallowed with no report. The label is formatted
        /// with the invariant culture to two decimals, so 25 shows as "25.00" in any locale.
        /// </summary>
        private void TriggerRateChanged(object sender)
        {
            if (_pyrocamIIIRawDataSource == null) return;
            rateLabel.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart) delegate
            {
                try
                {
                    this.rateLabel.Text = _pyrocamIIIRawDataSource.TriggerRate.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// When a drop-down opens, the item whose header matches the button's current header is
        /// checked and every other item is cleared. For example, with btnChopRate showing "48 Hz",
        /// only the "48 Hz" item is checked.
        /// </summary>
        private void btnPopupOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            var btn = sender as ButtonDropDown;
            foreach (ButtonDropDown item in btn.Items)
                item.IsChecked = (item.Header as string).Equals(btn.Header as string);
        }

        /// <summary>
        /// A pulsed header sets PULSE and then returns at the chopped check. A header matching
        /// neither resource string changes nothing.
        /// </summary>
        private void TriggerMethod_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_bTriggerMethodFiredFromServer) return;
            if (_pyrocamIIIRawDataSource == null) return;

            var item = sender as ButtonDropDown;
            var header = item.Header as string;

            try
            {
                if (header == Properties.Resources.pulsed)
                    _pyrocamIIIRawDataSource.TriggerMethod = PyrocamConsoleStructTriggerMethod.PULSE;

                if (header != Properties.Resources.chopped) return;

                // The whole panel is disabled before switching to CHOP and stays disabled until
                // ChopSyncChanged re-enables it. If the write throws, the catch re-enables it
                // instead.
                IsEnabled = false;
                _pyrocamIIIRawDataSource.TriggerMethod = PyrocamConsoleStructTriggerMethod.CHOP;
            }
            catch (Exception ex)
            {
                if (header == Properties.Resources.chopped) IsEnabled = true;
                _consumer.CoreErrorHandler(ex);
            }
        }

        /// <summary>
        /// The sender must be the raw data source, otherwise an ArgumentException is thrown. If
        /// reading the trigger method fails, the error goes to the consumer and the event stays
        /// unset, so InitializeDone waits out its timeout.
        /// </summary>
        private void TriggerMethodChanged(object sender)
        {
            if (!(sender is IPyrocamIIIRawDataSource))
                throw new ArgumentException("PyrocamIIITriggerMethodUI::TriggerMethodChanged() - IPyrocamIIIRawDataSource Expected!");

            var rawDataSource = sender as IPyrocamIIIRawDataSource;

            PyrocamConsoleStructTriggerMethod triggerMethod;
            try
            {
                triggerMethod = rawDataSource.TriggerMethod;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            btnTriggerMethod.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart)delegate
            {
                _bTriggerMethodFiredFromServer = true;
                // A value other than PULSE or CHOP leaves the header, image and panels unchanged,
                // but the event is still set.
                switch (triggerMethod)
                {
                    case PyrocamConsoleStructTriggerMethod.PULSE:
                        btnTriggerMethod.Header = Properties.Resources.pulsed;
                        (this.btnTriggerMethod.Image as System.Windows.Controls.Image).Source = (this.FindResource("Pulsed") as System.Windows.Controls.Image).Source;
                        PulsedPanel.Visibility = System.Windows.Visibility.Visible;
                        ChoppedPanel.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case PyrocamConsoleStructTriggerMethod.CHOP:
                        btnTriggerMethod.Header = Properties.Resources.chopped;
                        (this.btnTriggerMethod.Image as System.Windows.Controls.Image).Source = (this.FindResource("Chopped") as System.Windows.Controls.Image).Source;
                        PulsedPanel.Visibility = System.Windows.Visibility.Collapsed;
                        ChoppedPanel.Visibility = System.Windows.Visibility.Visible;
                        break;
                }
                _bTriggerMethodFiredFromServer = false;
                _triggerMethodEvent.Set();
            });
        }

        private void ChopRate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_bChopRateFiredFromServer) return;
            if (_pyrocamIIIRawDataSource == null) return;

            var item = sender as ButtonDropDown;
            var header = item.Header as string;

            try
            {
                // Only the exact header "24 Hz" selects CHOPRATE_24. Any other header, including
                // "48 Hz", selects CHOPRATE_48.
                _pyrocamIIIRawDataSource.ChopRate = ((header == "24 Hz") ? PyrocamConsoleStructChopRate.CHOPRATE_24 : PyrocamConsoleStructChopRate.CHOPRATE_48);
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        /// <summary>
        /// Follows the same pattern as TriggerMethodChanged: the rate is read on the calling thread
        /// and the header is set on the dispatcher under _bChopRateFiredFromServer. An unknown rate
        /// leaves the header as it was.
        /// </summary>
        private void ChopRateChanged(object sender)
        {
            if (!(sender is IPyrocamIIIRawDataSource))
                throw new ArgumentException("PyrocamIIITriggerMethodUI::TriggerMethodChanged() - IPyrocamIIIRawDataSource Expected!");

            var rawDataSource = sender as IPyrocamIIIRawDataSource;

            PyrocamConsoleStructChopRate chopRate;
            try
            {
                chopRate = rawDataSource.ChopRate;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            btnChopRate.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart)delegate
            {
                _bChopRateFiredFromServer = true;
                switch (chopRate)
                {
                    case PyrocamConsoleStructChopRate.CHOPRATE_24:
                        btnChopRate.Header = "24 Hz";
                        break;
                    case PyrocamConsoleStructChopRate.CHOPRATE_48:
                        btnChopRate.Header = "48 Hz";
                        break;
                }
                _bChopRateFiredFromServer = false;
                _chopRateEvent.Set();
            });
        }

        /// <summary>
        /// Completes the chopped switch started in TriggerMethod_Click by re-enabling the panel on
        /// the UI thread.
        /// </summary>
        private void ChopSyncChanged(object sender)
        {
            btnChopRate.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart) delegate
                                                                              {
                                                                                  IsEnabled = true;
                                                                                  _chopSyncEvent.Set();
                                                                              });
        }

        private void btnLockin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_bLockinFiredFromServer) return;
            if (_pyrocamIIIRawDataSource == null) return;

            var item = sender as ButtonDropDown;
            var header = item.Header as string;

            // True only for the lockin header. Any other header, such as auto, turns lock-in off.
            var bLockin = (header == Properties.Resources.lockin);

            try
            {
                _pyrocamIIIRawDataSource.SetPulseLockin(bLockin);
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        /// <summary>
        /// Reads PulseLockin from the field, not the sender, inside the dispatched delegate. In
        /// auto mode the rate spin edit is disabled, and it is enabled when locked in. On error the
        /// flag is still cleared and the event still set.
        /// </summary>
        private void LockinChanged(object sender)
        {
            btnLockin.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart) delegate
            {
                _bLockinFiredFromServer = true;
                try
                {
                    btnLockin.Header = (_pyrocamIIIRawDataSource.PulseLockin ? Properties.Resources.lockin : Properties.Resources.auto);

                    var bIsAuto = btnLockin.Header.ToString() == Properties.Resources.auto;
                    spinEditLockinRate.IsEnabled = !bIsAuto;
                    if (bIsAuto)
                    {
                       (this.btnLockin.Image as System.Windows.Controls.Image).Source = (this.FindResource("AutoPulsed") as System.Windows.Controls.Image).Source;
                    }
                    else
                    {
                        (this.btnLockin.Image as System.Windows.Controls.Image).Source = (this.FindResource("LockedInPulsed") as System.Windows.Controls.Image).Source;
                    }
                }
                catch (Exception ex)
                {
                    _consumer.CoreErrorHandler(ex);
                }
                _bLockinFiredFromServer = false;
                _lockinEvent.Set();
            });
        }

        private void LockinPeriodChanged(object sender)
        {
            spinEditLockinRate.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (ThreadStart)delegate
            {
                try
                {
                     // The rate shown is 1000000.0 divided by the period, so a period of 20000
                     // shows "50.00". A zero or negative period shows "0.00". The current culture
                     // is used, unlike the invariant rate label. On error the method returns
                     // before setting _lockinPeriodEvent.
                     spinEditLockinRate.Text = ((_pyrocamIIIRawDataSource.PulseLockinPeriod > 0) ? (1000000.0/_pyrocamIIIRawDataSource.PulseLockinPeriod).ToString("0.00") : "0.00");
                }
                catch (Exception ex)
                {
                    _consumer.CoreErrorHandler(ex);
                    return;
                }
                _lockinPeriodEvent.Set();
            });
        }

        public String UniqueKey { get; private set; }

        /// <summary>
        /// Waits up to 10000 ms on each of the four events in turn, so at most 40 seconds in all.
        /// Timeouts are ignored and the method returns anyway.
        /// </summary>
        public void InitializeDone()
        {
            _triggerMethodEvent.WaitOne(10000);
            _chopRateEvent.WaitOne(10000);
            _lockinEvent.WaitOne(10000);
            _lockinPeriodEvent.WaitOne(10000);
        }
    }
}
