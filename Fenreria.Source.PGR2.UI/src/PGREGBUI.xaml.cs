/*
 * Shows and edits the camera's exposure, gain and black level through three spin editors, each
 * paired with a slider and a units label. Construction reads each range and current value directly
 * from the EGB interface, then registers a router whose events report later changes from the
 * source. Each router event reads the new value on the calling thread and applies it to the
 * controls on the UI dispatcher under a per-value flag. That flag, together with the construction
 * flag, keeps the control handlers from writing values back. The exposure range can also change at
 * run time, and InitializeDone waits for the first value of each setting.
 */
using System;
using System.Threading;

using System.Windows;
using System.Windows.Threading;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.PGR2.UI
{
    /// <summary>
    /// This is the EGB (exposure, gain, black level) UI for the PGR camera.
    /// </summary>
    public partial class PGREGBUI : IVisibilityPersistence, IInitialized
    {
        readonly ICoreLogicTrunk _pgrTrunk;
        readonly IConsumer _consumer;
        readonly EGBRouter _egbRouter = new EGBRouter("PGREGBUI");
        readonly ManualResetEvent _gainEvent = new ManualResetEvent(false);
        readonly ManualResetEvent _exposureEvent = new ManualResetEvent(false);
        readonly ManualResetEvent _blacklevelEvent = new ManualResetEvent(false);

        bool _exposureFiredByServer;
        bool _gainFiredByServer;
        bool _blacklevelFiredByServer;

        /// <summary>
        /// True only inside the constructor, so ValueChanged events raised while the controls are
        /// being set up are not sent to the camera.
        /// </summary>
        private readonly bool _constructing;
        /// <summary>
        /// Cache for the EGB property, filled on the first successful lookup.
        /// </summary>
        private IEGB _egb = null;


        public PGREGBUI(ISupportGetInterfaceX dsTrunk)
        {
            _constructing = true;
            
            InitializeComponent();

            _pgrTrunk =
                (ICoreLogicTrunk) dsTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            // Nothing in this panel can work without the raw trunk, so construction stops at once.
            if (_pgrTrunk == null)
                throw new InvalidOperationException("No Raw Data Source Trunk found");
            _consumer = _pgrTrunk.GetInterfaceX(Fenreria.Interfaces.DataSource.DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            // define event handlers
            spinEditExposure.ValueChanged += Control_ExposureChanged;
            spinEditGain.ValueChanged += Control_GainChanged;
            spinEditBlacklevel.ValueChanged += Control_BlacklevelChanged;

            _egbRouter.GainChange += GainChanged;
            _egbRouter.ExposureChange += ExposureChanged;
            _egbRouter.BlacklevelChange += BlacklevelChanged;
            _egbRouter.ExposureRangeChange += ExposureRangeChange;

            // Each Init method reads its range and value synchronously. If the read throws, the
            // error is reported and that control keeps its XAML defaults.
            InitExposureControl();
            InitGainControl();
            InitBlackLevelControl();

            try
            {
                // The router is registered only after the controls are initialised, so its first
                // events update controls that are already configured. A failure here is reported
                // and construction still completes.
                _pgrTrunk.AddCallback(_egbRouter);
                _pgrTrunk.EventRefresh(_egbRouter);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
            _constructing = false;
        }

        private void InitBlackLevelControl()
        {
            int min, max, val;

            try
            {
                // Black level is an integer, so the range is used as is, the step is fixed at 1
                // and there are no units.
                EGB.GetBlacklevelRange(out min, out max);
                val = EGB.Blacklevel;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            _blacklevelFiredByServer = true;

            spinEditBlacklevel.Minimum = min;
            spinEditBlacklevel.Maximum = max;
            spinEditBlacklevel.Change = 1.0M;
            // Only the slider receives the current value; the spin editor is not assigned here.
            blacklevelSlider.Value = val;
            blacklevelUnits.Text = string.Empty;

            _blacklevelFiredByServer = false;
        }

        private void InitGainControl()
        {
            double min, max, step, val;
            string units;

            try
            {
                EGB.GetGainRange(out min, out max, out step, out units);
                val = EGB.Gain;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            _gainFiredByServer = true;

            // Limits are rounded to two decimal places to match the rounded values that the change
            // handlers display, so a maximum of 23.9998 becomes 24.00. The step is used unrounded.
            spinEditGain.Minimum = (decimal) Math.Round(min, 2);
            spinEditGain.Maximum = (decimal) Math.Round(max, 2);
            spinEditGain.Change = (decimal) step;
            gainSlider.Value = val;
            gainUnits.Text = units;

            _gainFiredByServer = false;
        }

        private void InitExposureControl()
        {
            double min, max, step, val;
            string units;

            try
            {
                EGB.GetExposureRange(out min, out max, out step, out units);
                val = EGB.Exposure;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            _exposureFiredByServer = true;

            spinEditExposure.Minimum = (decimal) Math.Round(min, 2);
            spinEditExposure.Maximum = (decimal) Math.Round(max, 2);
            spinEditExposure.Change = (decimal) step;
            exposureSlider.Value = val;
            exposureUnits.Text = units;

            _exposureFiredByServer = false;
        }

        private void ExposureRangeChange(Object sender)
        {
            // Range changes are expected from an IPGREGB, a narrower type than the IEGB that the
            // other router events use.
            var egb = sender as IPGREGB;
            if (egb == null)
                throw new InvalidOperationException("Expected an IEGB here");

            double max = 0.0;
            double min = 0.0;
            string units = string.Empty;

            try
            {
                double step;

                egb.GetExposureRange(out min, out max, out step, out units);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }

            // Applied on the UI dispatcher under the exposure flag, so any value change caused by
            // the new limits is not written back to the camera. Unlike InitExposureControl, these
            // limits are not rounded and the increment is fixed at 1.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _exposureFiredByServer = true;
                spinEditExposure.Maximum = (decimal) max;
                spinEditExposure.Minimum = (decimal) min;
                spinEditExposure.Change = 1.0M;
                exposureUnits.Text = units;
                _exposureFiredByServer = false;
            }));
        }

        public void Control_ExposureChanged(Object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // There are three early outs: during construction, during a source-driven update, and
            // when there is no raw trunk.
            if (_constructing) return;
            if (_exposureFiredByServer) return; //early out if we triggered the coming event
            if (_pgrTrunk == null) return; //early out: we don't have an attached camera

            // The decimal editor value is converted to double for the camera. If the write throws,
            // the error is reported and the editor keeps the user's value.
            var exposure = (double) e.NewValue;
            try
            {
                EGB.Exposure = exposure;
            } catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void ExposureChanged(Object sender)
        {
            // The event sender is the EGB object that changed; any other sender is an error.
            var egb = sender as IEGB;
            if (egb == null)
            {
                throw new Exception("IEGB expected");
            }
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
           
            // Uses Render priority, while the gain and black level updates use Send, so exposure
            // updates wait behind higher-priority dispatcher work.
            exposureSlider.Dispatcher.BeginInvoke(DispatcherPriority.Render,
                                                  new ThreadStart(() =>
                                                                  {
                                                                      _exposureFiredByServer = true;
                                                                      // The value is rounded to two places and the slider
                                                                      // is set from the editor's value, so both show the
                                                                      // same number: 16.6667 appears as 16.67 in each.
                                                                      spinEditExposure.Value = (decimal) Math.Round(exposure, 2);
                                                                      exposureSlider.Value = (double) spinEditExposure.Value;
                                                                      _exposureFiredByServer = false;
                                                                      _exposureEvent.Set();
                                                                  }));

        }

        public void Control_GainChanged(Object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_constructing) return;
            if (_gainFiredByServer) return; //early out if we triggered the coming event
            if (_pgrTrunk == null) return; //early out: we don't have an attached camera

            var gain = (double) e.NewValue;
            try
            {
                // Any failure in the EGB lookup or in the write ends up in the consumer.
                EGB.Gain = gain;
            } catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void GainChanged(Object sender)
        {
            var egb = sender as IEGB;
            if (egb == null)
            {
                throw new Exception("IEGB expected");
            }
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
            gainSlider.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                              new ThreadStart(() =>
                                              {
                                                  _gainFiredByServer = true;
                                                  // Uses the same two-decimal rounding as exposure, so
                                                  // a gain of 6.0206 becomes 6.02.
                                                  spinEditGain.Value = (decimal) Math.Round(gain, 2);
                                                  gainSlider.Value = (double) spinEditGain.Value;
                                                  _gainFiredByServer = false;
                                                  _gainEvent.Set();
                                              }));
        }

        public void Control_BlacklevelChanged(Object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_constructing) return;
            if (_blacklevelFiredByServer) return; //early out if we triggered the coming event
            if (_pgrTrunk == null) return; //early out: we don't have an attached camera

            // The decimal-to-int cast truncates toward zero, so an editor value of 3.7 sends 3.
            var blacklevel = (int) e.NewValue;
            try
            {
                EGB.Blacklevel = blacklevel;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void BlacklevelChanged(Object sender)
        {
            var egb = sender as IEGB;
            if (egb == null)
            {
                throw new Exception("IEGB expected");
            }
            int blacklevel;
            try
            {
                blacklevel = egb.Blacklevel;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }
            blacklevelSlider.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                  new ThreadStart(() =>
                                                                  {
                                                                      _blacklevelFiredByServer = true;
                                                                      // An int fits the decimal editor exactly, so no
                                                                      // rounding is needed before the slider copies the
                                                                      // value.
                                                                      spinEditBlacklevel.Value = blacklevel;
                                                                      blacklevelSlider.Value =
                                                                          (double) spinEditBlacklevel.Value;
                                                                      _blacklevelFiredByServer = false;
                                                                      _blacklevelEvent.Set();
                                                                  }));
        }

        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString
        {
            get { return PGRPrivileges.EGB_PRIVILEGE.ToString(); }
        }

        #endregion

        public void InitializeDone()
        {
            // Waits up to 10 seconds for each of the three first values, so the caller can block
            // for up to 30 seconds. Timeouts are ignored.
            _gainEvent.WaitOne(10000);
            _exposureEvent.WaitOne(10000);
            _blacklevelEvent.WaitOne(10000);
        }

        private IEGB EGB
        {
            get
            {
                // Once a lookup has succeeded, the cached object is returned. A failed lookup is
                // not cached, so each access retries it and throws again.
                if (_egb != null) return _egb;

                _egb = _pgrTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;

                // Every use of EGB in this class sits inside a try block, so this exception ends
                // up in the consumer's error handler.
                if (_egb == null)
                    throw new InvalidOperationException("Unable to find the EGB object");

                return _egb;
            }
            
        }
    }
}
