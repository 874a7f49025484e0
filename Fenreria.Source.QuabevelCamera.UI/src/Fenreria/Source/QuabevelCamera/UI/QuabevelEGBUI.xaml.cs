/*
 * Binds the exposure, gain and black-level spin editors and sliders, and this control's own
 * visibility, to values held behind an ICoreLogicTrunk. User edits go from each spin editor's
 * ValueChanged through a 300 ms Rx throttle into a setter on an IEGB object. Server-side changes
 * arrive through the two router objects, whose handlers read the new value and queue the control
 * update on the dispatcher. While a handler writes a control it raises a *FiredByServer flag, and
 * the matching user-side method returns early while that flag is set. Each handler then sets a
 * ManualResetEvent that InitializeDone waits on.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.QuabevelCamera.UI
{
    public partial class QuabevelEGBUI : IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Both routers are handed to the trunk through AddCallback in the constructor, and their
        /// events are wired to the handlers in this class; the string passed in is this control's
        /// name.
        /// </summary>
        private readonly EGBRouter _egbRouter = new EGBRouter("QuabevelEGBUI");
        private readonly QuabevelAccessRouter _accessRouter = new QuabevelAccessRouter("QuabevelEGBUI");

        private readonly ICoreLogicTrunk _lucamTrunk;
        private readonly IConsumer _consumer;
        
        /// <summary>
        /// Each event starts unset and is set by the matching server handler after its controls are
        /// written; being manual-reset, it stays set, so later waits in InitializeDone return at
        /// once.
        /// </summary>
        private readonly ManualResetEvent _exposureEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _gainEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _blackLevelEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _egbOnEvent = new ManualResetEvent(false);

        /// <summary>
        /// Raised only inside dispatcher callbacks while a server value is written into the
        /// controls; ExposureChanged, GainChanged and BlackLevelChanged return without calling the
        /// setter when their flag is true at the moment they run.
        /// </summary>
        private bool _exposureFiredByServer;
        private bool _gainFiredByServer;
        private bool _blackLevelFiredByServer;

        /// <summary>
        /// Set while _accessRouter_EGBOnChange changes Visibility, so
        /// QuabevelEGBUI_IsVisibleChanged does not send that same change back to the server.
        /// </summary>
        private bool _visibilityFiredByServer;
        
        /// <summary>
        /// Cache behind the Egb property; null until first requested.
        /// </summary>
        private IEGB _egb;

        public QuabevelEGBUI(ISupportGetInterfaceX dsTrunk)
        {
            InitializeComponent();

            // Explicit casts: a result of the wrong type throws InvalidCastException here, while a
            // null result passes through and is caught later by the _lucamTrunk == null checks in
            // the user-side handlers.
            _lucamTrunk = (ICoreLogicTrunk) dsTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            
            _consumer = (IConsumer) dsTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString());

            IsVisibleChanged += QuabevelEGBUI_IsVisibleChanged;
            
            // Each Observable.Create attaches a ValueChanged handler when subscribed, and the
            // returned action detaches it on disposal, turning the spin editor event into a stream
            // of new decimal values.
            var exposureEventFromIndividualSlider = Observable.Create<decimal>(obs =>
            {
                RoutedPropertyChangedEventHandler<decimal> handler =
                    (sender, e) => obs.OnNext(e.NewValue);

                spinEditExposure.ValueChanged += handler;
                return () => spinEditExposure.ValueChanged -= handler;
            });

            var gainEventFromIndividualSlider = Observable.Create<decimal>(obs =>
            {
                RoutedPropertyChangedEventHandler<decimal> handler =
                    (sender, e) => obs.OnNext(e.NewValue);

                spinEditGain.ValueChanged += handler;
                return () => spinEditGain.ValueChanged -= handler;
            });

            var blackLevelEventFromIndividualSlider = Observable.Create<decimal>(obs =>
            {
                RoutedPropertyChangedEventHandler<decimal> handler =
                    (sender, e) => obs.OnNext(e.NewValue);

                spinEditBlacklevel.ValueChanged += handler;
                return () => spinEditBlacklevel.ValueChanged -= handler;
            });

            // Listen for these changes
            exposureEventFromIndividualSlider.Throttle(TimeSpan.FromMilliseconds(300))
                .Subscribe((x) => ExposureChanged(x));
            // Throttle forwards a value only after 300 ms pass without a newer one, so dragging
            // through 10, 11 and 12 within that window sends just 12; by default Rx emits on a
            // timer thread, so the setters run off the UI thread.
            gainEventFromIndividualSlider.Throttle(TimeSpan.FromMilliseconds(300))
                .Subscribe((x) => GainChanged(x));
            blackLevelEventFromIndividualSlider.Throttle(TimeSpan.FromMilliseconds(300))
                .Subscribe((x) => BlackLevelChanged(x));

            // Handlers are attached before the AddCallback and EventRefresh calls below, so
            // notifications raised from those calls find them in place.
            _accessRouter.EGBOnChange += _accessRouter_EGBOnChange;
            _egbRouter.ExposureChange += _egbRouter_ExposureChange;
            _egbRouter.GainChange += _egbRouter_GainChange;
            _egbRouter.BlacklevelChange += _egbRouter_BlacklevelChange;
            _egbRouter.ExposureRangeChange += _egbRouter_ExposureRangeChange;

            // The gain and black-level ranges are read once here; the exposure range arrives only
            // through ExposureRangeChange.
            InitGainControl();
            InitBlackLevelControl();

            try
            {
                // A failure while registering either router goes to the consumer's error handler
                // instead of failing construction, leaving the controls with whatever the Init
                // methods set.
                _lucamTrunk.AddCallback(_accessRouter);
                _lucamTrunk.EventRefresh(_accessRouter);

                _lucamTrunk.AddCallback(_egbRouter);
                _lucamTrunk.EventRefresh(_egbRouter);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        private void QuabevelEGBUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Push visibility state to server
            if (_visibilityFiredByServer)
                return;

            if (_lucamTrunk == null)
                return;

            var visible = Visibility == Visibility.Visible;
            // The server write runs on a separate thread so a slow or unreachable server does not
            // block the UI thread; remoting and socket errors are dropped silently, and any other
            // error goes to CoreErrorHandler.
            var t = new Thread(() =>
            {
                try
                {
                    var lucamAccess = (IQuabevelAccess) _lucamTrunk.GetInterfaceX(QuabevelInterfaces.QUABEVEL_ACCESS.ToString());
                    // Visibility was read on the UI thread, so it gives the state at the time of
                    // the event.
                    lucamAccess.EGBOn = visible;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
                catch (Exception exception)
                {
                    _consumer.CoreErrorHandler(exception);
                }
            }) {Name = "QuabevelEGBUI_IsVisibleChanged() " + DateTime.Now.ToString("o")};
            t.Start();
        }

        private void _accessRouter_EGBOnChange(object sender)
        {
            // A sender that is not IQuabevelAccess throws; a failed read of EGBOn is reported and
            // leaves Visibility unchanged and _egbOnEvent unset.
            var lucamAccess = sender as IQuabevelAccess;
            if (lucamAccess == null)
                throw new ArgumentException("IQuabevelAccess Expected here");

            bool isVisible;
            
            try
            {
                isVisible = lucamAccess.EGBOn;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // WPF elements may only be changed on their dispatcher thread, so the value read above
            // is applied there; off maps to Collapsed, not Hidden.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                _visibilityFiredByServer = true;
                Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                _visibilityFiredByServer = false;

                _egbOnEvent.Set();
            }));
        }

        #region Exposure
        private void ExposureChanged(decimal value)
        {
            if (_exposureFiredByServer)
                return;

            if (_lucamTrunk == null)
                return;

            var exposure = (double)value;

            // Errors from Egb, including its InvalidOperationException when no IEGB is available,
            // are reported through CoreErrorHandler rather than thrown into the Rx pipeline.
            try
            {
                Egb.Exposure = exposure;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        private void _egbRouter_ExposureChange(object sender)
        {
            var egb = sender as IEGB;
            if (egb == null)
                throw new ArgumentException("IEGB Expected here");

            double exposure;
            
            try
            {
                exposure = egb.Exposure;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // The control write is queued on the dispatcher; the spin editor gets the value
            // rounded to two places (12.3456 becomes 12.35), and the slider copies the spin editor
            // so both show the same number.
            exposureSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                _exposureFiredByServer = true;
                spinEditExposure.Value = (decimal)Math.Round(exposure, 2);
                exposureSlider.Value = (double)spinEditExposure.Value;
                _exposureFiredByServer = false;

                // Set only after the controls are written, so a wait in InitializeDone ends once a
                // server value is actually displayed.
                _exposureEvent.Set();
            }));
        }

        private void _egbRouter_ExposureRangeChange(object sender)
        {
            var egb = sender as IEGB;
            if (egb == null)
                throw new ArgumentException("Expected an IEGB here");

            double max, min, increment;
            string units;

            try
            {
                egb.GetExposureRange(out min, out max, out increment, out units);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }
        
            // Send priority puts this ahead of queued Render-priority updates, so new bounds are
            // in place before a pending value update runs; max and min are rounded to two places
            // like the value, while the step is converted without rounding.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
            {
                _exposureFiredByServer = true;
                spinEditExposure.Maximum = (decimal) Math.Round(max, 2);
                spinEditExposure.Minimum = (decimal) Math.Round(min, 2);
                spinEditExposure.Change = (decimal)increment;
                exposureUnits.Text = units;
                _exposureFiredByServer = false;
            }));
        }
        #endregion

        #region Gain
        private void GainChanged(decimal value)
        {
            if (_gainFiredByServer)
                return;

            if (_lucamTrunk == null)
                return;

            var gain = (double)value;
            
            try
            {
                // Unlike the exposure and black-level setters, this fetches the IEGB from the
                // trunk on each call instead of using the cached Egb; a non-IEGB result throws
                // InvalidCastException, which is reported like any other error.
                var gainAccess = (IEGB) _lucamTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString());
                gainAccess.Gain = gain;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        private void _egbRouter_GainChange(object sender)
        {
            var egb = sender as IEGB;
            if (egb == null)
                throw new ArgumentException("IEGB Expected here");

            double gain;
            
            try
            {
                gain = egb.Gain;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // Same sequence as the exposure handler: round to two places, copy the spin editor
            // value to the slider, then release _gainEvent.
            gainSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                _gainFiredByServer = true;
                spinEditGain.Value = (decimal)Math.Round(gain, 2);
                gainSlider.Value = (double)spinEditGain.Value;
                _gainFiredByServer = false;

                _gainEvent.Set();
            }));
        }

        /// <summary>
        /// Runs on the constructing thread before any router is registered and reads the range
        /// through Egb; on failure the error is reported and the spin editor keeps its existing
        /// bounds and units.
        /// </summary>
        private void InitGainControl()
        {
            double min;
            double max;
            double increment;
            string units;
            
            try
            {
                Egb.GetGainRange(out min, out max, out increment, out units);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            _gainFiredByServer = true;
            spinEditGain.Maximum = (decimal)Math.Round(max, 2);
            spinEditGain.Minimum = (decimal)Math.Round(min, 2);
            spinEditGain.Change = (decimal)increment;
            gainUnits.Text = units;
            _gainFiredByServer = false;
        }
        #endregion

        #region BlackLevel
        private void BlackLevelChanged(decimal value)
        {
            if (_blackLevelFiredByServer)
                return;

            if (_lucamTrunk == null)
                return;

            // Explicit decimal-to-int conversion truncates toward zero, so 4.7 becomes 4 before it
            // is sent.
            var blackLevel = (int)value;
            
            try
            {
                Egb.Blacklevel = blackLevel;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        private void _egbRouter_BlacklevelChange(object sender)
        {
            var egb = sender as IEGB;
            if (egb == null)
                throw new ArgumentException("IEGB Expected here");

            int blackLevel;
            
            try
            {
                blackLevel = egb.Blacklevel;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // Black level is an int, so it is shown without rounding; the slider again copies the
            // spin editor.
            blacklevelSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                _blackLevelFiredByServer = true;
                spinEditBlacklevel.Value = (decimal)blackLevel;
                blacklevelSlider.Value = (double)spinEditBlacklevel.Value;
                _blackLevelFiredByServer = false;

                _blackLevelEvent.Set();
            }));
        }

        /// <summary>
        /// Fetches the IEGB directly rather than through Egb and throws if the trunk returns null,
        /// so a missing object fails construction; only the range read itself is guarded.
        /// </summary>
        private void InitBlackLevelControl()
        {
            int min;
            int max;

            var egb = (IEGB)_lucamTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString());
            if (egb == null)
                throw new InvalidOperationException("QuabevelEGBUI unable to initialize blacklevel control");
            
            try
            {
                egb.GetBlacklevelRange(out min, out max);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            _blackLevelFiredByServer = true;
            spinEditBlacklevel.Maximum = max;
            spinEditBlacklevel.Minimum = min;
            // Steps are whole numbers and no unit label is shown, matching the int black level.
            spinEditBlacklevel.Change = 1;
            blacklevelUnits.Text = string.Empty;
            _blackLevelFiredByServer = false;
        }
        #endregion

        /// <summary>
        /// Identifies this control to IVisibilityPersistence by the EGB privilege name.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return QuabevelPrivileges.EGB_PRIVILEGE.ToString(); }
        }

        /// <summary>
        /// The waits run one after another, each capped at 10 s, and their results are ignored, so
        /// this returns after at most 40 s even if some values never arrive.
        /// </summary>
        public void InitializeDone()
        {
            _exposureEvent.WaitOne(10000);              // do not proceed until initialization - have reply from server
            _gainEvent.WaitOne(10000);              // do not proceed until initialization - have reply from server
            _blackLevelEvent.WaitOne(10000);              // do not proceed until initialization - have reply from server
            _egbOnEvent.WaitOne(10000);
        }

        /// <summary>
        /// Looks up the IEGB on first use and caches it; 'as' turns a wrong type into null, which
        /// throws InvalidOperationException, and nothing is cached then, so the next access tries
        /// again.
        /// </summary>
        private IEGB Egb
        {
            get
            {
                if (_egb != null)
                    return _egb;

                _egb = _lucamTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
                if (_egb == null)
                    throw new InvalidOperationException("Need to be able to get the EGB object");
                return _egb;
            }
        }
    }
}
