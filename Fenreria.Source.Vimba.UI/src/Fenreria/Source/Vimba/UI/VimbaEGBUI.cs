/*
 * Drives an exposure, gain and black-level panel against an IEGB taken from the trunk. The
 * constructor reads each setting's range and current value once, hooks the spinners' ValueChanged
 * handlers, and registers an EGBRouter. Source-side changes then arrive in ExposureChange,
 * GainChange and BlacklevelChange. Those handlers read the new value from the sender and apply it
 * on the UI dispatcher, with a per-setting flag raised so the spinner handlers do not write it
 * back. User edits write straight to EGB. _constructing suppresses writes until construction ends,
 * and each applied source update sets a ManualResetEvent that InitializeDone waits on.
 */
using System.Threading;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Vimba;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Vimba.UI
{
    public partial class VimbaEGBUI : IVisibilityPersistence, IInitialized
    {
        private readonly ISupportGetInterfaceX _vimbaCoreLogicTrunk;
        private readonly EGBRouter _egbRouter = new EGBRouter("VimbaEGBUI");
        private readonly IConsumer _consumer;

        /// <summary>
        /// True from the start of the constructor until the callback is registered; while it is
        /// set, all three ValueChanged handlers ignore changes.
        /// </summary>
        private bool _constructing;
        /// <summary>
        /// These are per-setting echo guards, raised only while a value read from the IEGB is being
        /// pushed into that setting's controls.
        /// </summary>
        private bool _exposureFiredByServer;
        private bool _gainFiredByServer;
        private bool _blacklevelFiredByServer;
        /// <summary>
        /// Each event is set by the first update of its setting applied from the source and is
        /// never reset.
        /// </summary>
        private readonly ManualResetEvent _exposureEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _gainEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _blacklevelEvent = new ManualResetEvent(false);

        public VimbaEGBUI(ISupportGetInterfaceX vimbaCoreLogicTrunk)
        {
            // This is set before InitializeComponent so that any value change raised while the
            // XAML loads does not write to the IEGB.
            _constructing = true;
            InitializeComponent();

            // A null trunk is reported with InvalidOperationException, not ArgumentNullException.
            _vimbaCoreLogicTrunk = vimbaCoreLogicTrunk ??
                                   throw new System.InvalidOperationException("vimbaCoreLogicTrunk");

            _consumer = _vimbaCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            if (_consumer == null)
            {
                throw new System.InvalidOperationException("vimbaCoreLogicTrunk missing CONSUMER");
            }

            // Each Init runs before its ValueChanged subscription, so the initial range and value
            // assignments cannot call back into the write path.
            InitExposureControl();
            spinEditExposure.ValueChanged += spinEditExposure_ValueChanged;

            InitGainControl();
            spinEditGain.ValueChanged += spinEditGain_ValueChanged;

            InitBlacklevelControl();
            spinEditBlacklevel.ValueChanged += spinEditBlacklevel_ValueChanged;

            // The first use of EGB fetches and caches the interface. The direct cast throws
            // InvalidCastException, outside the try block, if that object does not implement
            // ISupportServerChange.
            var cb = (ISupportServerChange)EGB;

            _egbRouter.ExposureChange += ExposureChange;
            _egbRouter.GainChange += GainChange;
            _egbRouter.BlacklevelChange += BlacklevelChange;

            // If AddCallback throws, the error is reported and added stays false, so the
            // constructor then throws. If only EventRefresh fails, the error is just reported.
            bool added = false;

            try
            {
                added = cb.AddCallback(_egbRouter);
                cb.EventRefresh(_egbRouter);
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }

            if (!added)
            {
                throw new System.InvalidOperationException("VimbaEGBUI failed to add the callback");
            }

            _constructing = false;
        }

        private IEGB _egb;

        /// <summary>
        /// The getter caches the first non-null result. When the trunk returns null, nothing is
        /// cached, the getter throws, and the lookup is retried on the next access.
        /// </summary>
        private IEGB EGB => _egb ?? (_egb =
                                _vimbaCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB) ??
                            throw new System.InvalidOperationException("Can't get the IEGB from the trunk");

        #region Exposure Control

        private void InitExposureControl()
        {
            double min, max, change;
            string units;
            double exposure;

            try
            {
                // If reading the range or value fails, the error is reported and the controls keep
                // their XAML defaults.
                EGB.GetExposureRange(out min, out max, out change, out units);
                exposure = EGB.Exposure;
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // The flag guards any ValueChanged raised while the limits and value are set, so
            // startup values are not written back.
            _exposureFiredByServer = true;

            spinEditExposure.Minimum = (decimal)min;
            spinEditExposure.Maximum = (decimal)max;
            spinEditExposure.Change = (decimal)change;
            // Only the slider gets the current exposure here; the spinner's Value is assigned in
            // ExposureChange.
            exposureSlider.Value = exposure;
            exposureUnits.Text = units;

            _exposureFiredByServer = false;
        }

        private void ExposureChange(object sender)
        {
            if (!(sender is IEGB iegb)) throw new System.Exception("IEGB expected");

            double exposure;
            try
            {
                exposure = iegb.Exposure;
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // The spinner is set first and its resulting Value is copied to the slider, so both
            // show the number the spinner holds.
            exposureSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                (ThreadStart)(() =>
                {
                    _exposureFiredByServer = true;
                    spinEditExposure.Value = (decimal)exposure;
                    exposureSlider.Value = (double)spinEditExposure.Value;
                    _exposureFiredByServer = false;
                    _exposureEvent.Set();
                }));
        }

        private void spinEditExposure_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_constructing || _exposureFiredByServer || _vimbaCoreLogicTrunk == null) return;

            // The spinner's decimal is converted to double before being written to EGB.Exposure.
            var exposure = (double)e.NewValue;

            try
            {
                EGB.Exposure = exposure;
            }
            catch (System.Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        #endregion

        #region Gain Control

        private void InitGainControl()
        {
            var source = _vimbaCoreLogicTrunk.GetInterfaceX(
                RawDataSourceInterfaces.RawDataSource.ToString()) as IRawDataSource;

            // For a data source whose info reports IsSP504S, the gain controls are hidden and gain
            // is never read. This check is skipped when DataSourceInfo is null.
            if (source.DataSourceInfo != null && source.DataSourceInfo.IsSP504S())
            {
                RemoveGainControl();
                return;
            }

            double min, max, change;
            string units;
            double gain;

            try
            {
                EGB.GetGainRange(out min, out max, out change, out units);

                gain = EGB.Gain;
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            _gainFiredByServer = true;

            spinEditGain.Minimum = (decimal)min;
            spinEditGain.Maximum = (decimal)max;
            spinEditGain.Change = (decimal)change;
            gainSlider.Value = gain;
            gainUnits.Text = units;

            _gainFiredByServer = false;
        }

        /// <summary>
        /// Disables and collapses all gain widgets and retitles the panel with the
        /// exposure/black-level resource string; the spinner's ValueChanged handler stays
        /// subscribed.
        /// </summary>
        private void RemoveGainControl()
        {
            gainSlider.IsEnabled = false;
            spinEditGain.IsEnabled = false;
            gainUnits.Visibility = Visibility.Collapsed;
            gainSlider.Visibility = Visibility.Collapsed;
            spinEditGain.Visibility = Visibility.Collapsed;
            GainImage.Visibility = Visibility.Collapsed;
            Header = Properties.Resources.ExposureBlackLevel;
        }

        private void GainChange(object sender)
        {
            if (!(sender is IEGB IEGB)) throw new System.Exception("IEGB expected");

            double gain;
            try
            {
                gain = IEGB.Gain;
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // Gain updates are queued on exposureSlider's dispatcher, the same UI thread that owns
            // the gain controls created by InitializeComponent.
            exposureSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                (ThreadStart)(() =>
                {
                    _gainFiredByServer = true;
                    spinEditGain.Value = (decimal)gain;
                    gainSlider.Value = (double)spinEditGain.Value;
                    _gainFiredByServer = false;
                    _gainEvent.Set();
                }));
        }

        private void spinEditGain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_constructing || _gainFiredByServer || _vimbaCoreLogicTrunk == null) return;

            var gain = (double)e.NewValue;

            try
            {
                EGB.Gain = gain;
            }
            catch (System.Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        #endregion

        #region Blacklevel Control

        private void InitBlacklevelControl()
        {
            // Black level is an integer with only a min/max range, so there is no step size or
            // units to read.
            int min, max, blacklevel;

            try
            {
                EGB.GetBlacklevelRange(out min, out max);

                blacklevel = EGB.Blacklevel;
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            _blacklevelFiredByServer = true;

            spinEditBlacklevel.Value = blacklevel;
            spinEditBlacklevel.Minimum = min;
            spinEditBlacklevel.Maximum = max;
            blacklevelSlider.Value = blacklevel;
            // There are no units for black level, so the label is cleared.
            blacklevelUnits.Text = "";

            _blacklevelFiredByServer = false;
        }

        private void BlacklevelChange(object sender)
        {
            if (!(sender is IEGB IEGB)) throw new System.Exception("IEGB expected");

            int blacklevel;
            try
            {
                blacklevel = IEGB.Blacklevel;
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            exposureSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                (ThreadStart)(() =>
                {
                    _blacklevelFiredByServer = true;
                    spinEditBlacklevel.Value = blacklevel;
                    blacklevelSlider.Value = (double)spinEditBlacklevel.Value;
                    _blacklevelFiredByServer = false;
                    _blacklevelEvent.Set();
                }));
        }

        private void spinEditBlacklevel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_constructing || _blacklevelFiredByServer || _vimbaCoreLogicTrunk == null) return;

            // The cast truncates toward zero, so a spinner value of 12.9 is written as 12.
            var blacklevel = (int)e.NewValue;

            try
            {
                EGB.Blacklevel = blacklevel;
            }
            catch (System.Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        #endregion

        #region IInitialized Members

        public void InitializeDone()
        {
            // These are three sequential waits of up to 10 s each, about 30 s at most, and their
            // results are ignored.
            _exposureEvent.WaitOne(10000);
            _gainEvent.WaitOne(10000);
            _blacklevelEvent.WaitOne(10000);
        }

        #endregion

        #region IVisibilityPersistence Members

        /// <summary>
        /// The panel's visibility key comes from PleoraPrivileges, not VimbaVisibility.
        /// </summary>
        public string VisibilityPersistenceString => PleoraPrivileges.EGB.ToString();

        #endregion
    }
}
