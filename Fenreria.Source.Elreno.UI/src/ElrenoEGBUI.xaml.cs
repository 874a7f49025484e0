/*
 * Keeps the black level, gain and exposure controls in step with the camera's IEGB interface in
 * both directions. The constructor first fills each control's range, step, units and current value
 * from the camera. It then registers for frame rate and binning changes, both of which rebuild the
 * exposure control. Finally it registers _egbRouter for black level, gain and exposure changes and
 * requests a refresh. Server changes are read on the notifying thread and applied on the
 * dispatcher under a FiredByServer flag. User edits in the spin editors reach IEGB only when
 * neither that flag nor _constructing is set.
 */
using System;
using System.Threading;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Elreno.UI
{
    public partial class ElrenoEGBUI : IVisibilityPersistence, IInitialized
    {
        private readonly EGBRouter _egbRouter = new EGBRouter("ElrenoEGBUI");
        /// <summary>
        /// Each event is set when a server update for its value has been applied. InitializeDone
        /// waits on the black level and gain events.
        /// </summary>
        private readonly ManualResetEvent _blacklevelEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _gainEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _exposureEvent = new ManualResetEvent(false);

        private readonly ICoreLogicTrunk _elrenoTrunk;
        private readonly IConsumer _consumer;

        /// <summary>
        /// Each flag is set while code writes a camera value into its controls, so the matching
        /// ValueChanged handler skips the write-back to the camera.
        /// </summary>
        private bool _blacklevelFiredByServer;
        private bool _gainFiredByServer;
        private bool _exposureFiredByServer = false;

        /// <summary>
        /// Stays true until the constructor finishes. During that time the spin editor handlers
        /// ignore every change, so the setup of ranges and initial values sends nothing to the
        /// camera.
        /// </summary>
        private bool _constructing = true;

        public ElrenoEGBUI(ISupportGetInterfaceX trunk)
        {
            InitializeComponent();

            _elrenoTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            if (_elrenoTrunk == null)
            {
                throw new InvalidOperationException("No Raw Data Source Trunk found");
            }
            _consumer = _elrenoTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            if (_consumer == null)
            {
                throw new InvalidOperationException("Unable to find the consumer");
            }

            // Each control's range and value are set before its ValueChanged handler is attached,
            // so these setup writes cannot reach the camera.
            InitBlackLevelControl();
            spinEditBlacklevel.ValueChanged += Control_BlacklevelChanged;

            InitGainControl();
            spinEditGain.ValueChanged += spinEditGain_ValueChanged;

            // A frame rate change reruns InitExposureControl, which re-reads the exposure range,
            // step, units and value.
            var router = new FrameRateRouter("ElrenoEGBUI");
            router.FrameRateChange += rateRouter_FrameRateChange;
            var frameRateNotifier = (ISupportServerChange) _elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString());
            if (frameRateNotifier == null)
            {
                throw new InvalidOperationException("ElrenoEGBUI needs to register for FrameRate changes");
            }
            if (!frameRateNotifier.AddCallback(router))
            {
                throw new InvalidOperationException("ElrenoEGBUI failed to register for FrameRate changes");
            }

            var binningRouter = new BinningRouter("ElrenoEGBUI");
            // Binning changes use the same handler, so they also rebuild the exposure control.
            binningRouter.BinningChange += rateRouter_FrameRateChange;
            var binningNotifier = (ISupportServerChange)_elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString());
            if (binningNotifier == null)
            {
                throw new InvalidOperationException("ElrenoEGB UI needs to register for binning changes");
            }
            if (!binningNotifier.AddCallback(binningRouter))
            {
                throw new InvalidOperationException("ElrenoEGB UI failed to register for binning changes");
            }

            InitExposureControl();
            spinEditExposure.ValueChanged += spinEditExposure_ValueChanged;

            // EGB looks up and caches the IEGB, throwing InvalidOperationException if the trunk
            // lacks it. This cast also requires that object to be an ISupportServerChange.
            var egbNotifier = (ISupportServerChange)EGB;
            _egbRouter.BlacklevelChange += BlacklevelChange;
            _egbRouter.GainChange += GainChange;
            _egbRouter.ExposureChange += ExposureChange;
            // A throw from AddCallback or EventRefresh is reported to the consumer first. If add
            // is still false, the constructor then throws. If only EventRefresh failed, the panel
            // is kept without the initial refresh.
            var add = false;
            try
            {
                add = egbNotifier.AddCallback(_egbRouter);
                egbNotifier.EventRefresh(_egbRouter);
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
            if (!add)
            {
                throw new InvalidOperationException("Falied to add the callback");
            }

            _constructing = false;
        }

        /// <summary>
        /// Reached from both the frame rate and binning routers, possibly off the UI thread, so the
        /// rebuild is queued on the slider's dispatcher.
        /// </summary>
        private void rateRouter_FrameRateChange(object sender)
        {
            exposureSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,new ThreadStart(InitExposureControl));
        }

        #region IInitialized Members

        /// <summary>
        /// Waits up to ten seconds each for the first black level and gain updates. The timeout
        /// result is not checked, so startup continues either way.
        /// </summary>
        public void InitializeDone()
        {
            _blacklevelEvent.WaitOne(10000);
            _gainEvent.WaitOne(10000);
        }

        #endregion

        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString => PleoraPrivileges.EGB.ToString();

        #endregion

        #region Black Level Control

        /// <summary>
        /// On any read failure this reports to the consumer and leaves the control unchanged. The
        /// black level range gives only integer bounds, with no step or units, so the step is fixed
        /// at 1 and the units label is cleared.
        /// </summary>
        private void InitBlackLevelControl()
        {
            int min, max;
            int blacklevel;
            try
            {
                EGB.GetBlacklevelRange(out min, out max);
                blacklevel = EGB.Blacklevel;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex); 
                return;
            }
            _blacklevelFiredByServer = true;
            spinEditBlacklevel.Minimum = min;
            spinEditBlacklevel.Maximum = max;
            spinEditBlacklevel.Change = 1;
            blacklevelSlider.Value = blacklevel;
            blacklevelUnits.Text = string.Empty;
            _blacklevelFiredByServer = false;
        }

        /// <summary>
        /// Callback from _egbRouter. It reads Blacklevel on the notifying thread and reports a read
        /// error, dropping the update. Otherwise it queues the control write at Send priority. A
        /// sender that is not an IEGB causes a plain Exception to be thrown back to the notifier.
        /// </summary>
        private void BlacklevelChange(object sender)
        {
            // ReSharper disable SuspiciousTypeConversion.Global
            var egb = sender as IEGB;
            // ReSharper restore SuspiciousTypeConversion.Global
            if (egb == null)
            {
                throw new Exception("IEGB expected");
            }
            int blacklevel;
            try
            {
                blacklevel = egb.Blacklevel;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            blacklevelSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    _blacklevelFiredByServer = true;
                    // The value goes through the spin editor first, and the slider then copies the
                    // editor's value, so the slider shows whatever the editor accepted.
                    spinEditBlacklevel.Value = blacklevel;
                    blacklevelSlider.Value = (double) spinEditBlacklevel.Value;
                    _blacklevelFiredByServer = false;
                    _blacklevelEvent.Set();
                }));

            
        }

        /// <summary>
        /// User edit path for black level. The flag checks keep setup writes and server updates
        /// from being echoed back to the camera.
        /// </summary>
        public void Control_BlacklevelChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_constructing) return; // no call to the camera when the program starts.
            if (_blacklevelFiredByServer) return;
            if (_elrenoTrunk == null) return;
            
            // The int cast truncates toward zero, so 12.7 becomes 12 before it is sent.
            var value = (int) e.NewValue;
            try
            {
                EGB.Blacklevel = value;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }
        #endregion

        #region Gain Control

        /// <summary>
        /// Unlike black level, the gain range also returns a step and units. For example, a min of
        /// 0, max of 24 and delta of 0.1 become the editor's Minimum, Maximum and Change as
        /// decimals.
        /// </summary>
        private void InitGainControl()
        {
            double min, max, delta;
            string units;
            double gain;
            try
            {
                EGB.GetGainRange(out min, out max, out delta, out units);
                gain = EGB.Gain;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            _gainFiredByServer = true;
            spinEditGain.Minimum = (decimal) min;
            spinEditGain.Maximum = (decimal) max;
            spinEditGain.Change = (decimal) delta;
            gainSlider.Value = gain;
            gainUnits.Text = units;
            _gainFiredByServer = false;
        }

        /// <summary>
        /// Same flow as BlacklevelChange, for Gain. The double passes through the editor as
        /// decimal, and the slider receives the editor's value converted back to double.
        /// </summary>
        private void GainChange(object sender)
        {
            // ReSharper disable SuspiciousTypeConversion.Global
            var egb = sender as IEGB;
            // ReSharper restore SuspiciousTypeConversion.Global
            if (egb == null)
            {
                throw new Exception("IEGB expected");
            }
            double gain;
            try
            {
                gain = egb.Gain;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            gainSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    _gainFiredByServer = true;
                    spinEditGain.Value = (decimal) gain;
                    gainSlider.Value = (double) spinEditGain.Value;
                    _gainFiredByServer = false;
                    _gainEvent.Set();
                }));
        }

        /// <summary>
        /// Sends the user's gain to the camera. A failure is only reported, and the control keeps
        /// the new value.
        /// </summary>
        private void spinEditGain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_constructing) return; // no call to the camera when the program starts.
            if (_gainFiredByServer) return;
            if (_elrenoTrunk == null) return;
            
            var fval = (double) e.NewValue;
            try
            {
                EGB.Gain = fval;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }
        #endregion

        #region Exposure Control

        /// <summary>
        /// Runs at construction and again on every frame rate or binning change. It re-reads range,
        /// step, units and current value, so new limits take effect in the editor. On a read
        /// failure the control stays as it was.
        /// </summary>
        private void InitExposureControl()
        {
            double min, max, delta;
            string units;
            double exposure;
            try
            {
                EGB.GetExposureRange(out min, out max, out delta, out units);
                exposure = EGB.Exposure;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            _exposureFiredByServer = true;
            spinEditExposure.Minimum = (decimal) min;
            spinEditExposure.Maximum = (decimal) max;
            spinEditExposure.Change = (decimal) delta;
            exposureSlider.Value = exposure;
            exposureUnits.Text = units;
            _exposureFiredByServer = false;
        }

        /// <summary>
        /// Same flow as GainChange, for Exposure. It signals _exposureEvent once the value has been
        /// applied.
        /// </summary>
        private void ExposureChange(object sender)
        {
            // ReSharper disable SuspiciousTypeConversion.Global
            var egb = sender as IEGB;
            // ReSharper restore SuspiciousTypeConversion.Global
            if (egb == null)
            {
                throw new Exception("IEGB expected");
            }
            double exposure;
            try
            {
                exposure = egb.Exposure;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            gainSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    _exposureFiredByServer = true;
                    spinEditExposure.Value = (decimal) exposure;
                    exposureSlider.Value = (double) spinEditExposure.Value;
                    _exposureFiredByServer = false;
                    _exposureEvent.Set();
                }));
        }

        /// <summary>
        /// Uses the same guards as the other editors. The exposure is sent as a double without
        /// rounding, and failures go to the consumer.
        /// </summary>
        private void spinEditExposure_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_constructing) return; // no call to the camera when the program starts.
            if (_exposureFiredByServer) return;
            if (_elrenoTrunk == null) return;
            
            var fval = (double) e.NewValue;
            try
            {
                EGB.Exposure = fval;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }
        #endregion

        #region EGB

        /// <summary>
        /// Cache for the EGB property. It stays null until a lookup succeeds.
        /// </summary>
        private IEGB _egb;
        /// <summary>
        /// The first read fetches the IEGB from the raw data source trunk and keeps it. A failed
        /// lookup throws, and because nothing was cached, the next read tries again.
        /// </summary>
        private IEGB EGB
        {
            get
            {
                if (_egb != null) return _egb;
                _egb = _elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
                if (_egb == null)
                {
                    throw new InvalidOperationException("Can't get the IEGB from the trunk");
                }
                return _egb;
            }
        }
        #endregion
    }
}
