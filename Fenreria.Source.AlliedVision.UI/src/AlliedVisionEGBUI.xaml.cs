/*
 * Builds a ribbon bar with an exposure spin edit and slider and a Low/High gain drop-down for a
 * camera's EGB interface, and keeps these controls in step with it in both directions. The
 * constructor fetches the consumer and the IEGB from the trunk, fills the controls, and then
 * registers an EGBRouter whose ExposureChange and GainChange events carry camera notifications to
 * the UI thread. User edits write to the IEGB. The _...FiredByServer and _constructing flags stop
 * the control writes made by this code from being sent back as user edits. The wait handles let
 * InitializeDone block until the first values have reached the controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Source.AlliedVision.UI.Properties;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataServer;

namespace Fenreria.Source.AlliedVision.UI
{
    public partial class AlliedVisionEGBUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Receives the camera's change notifications once it is passed to AddCallback in the
        /// constructor, and raises GainChange and ExposureChange on whatever thread notifies it.
        /// </summary>
        private readonly EGBRouter _egbRouter = new EGBRouter("AlliedVisionEGBUI");

        private readonly ISupportGetInterfaceX _alliedVisionCoreLogicTrunk;
        private readonly IConsumer _consumer;
        /// <summary>
        /// Both start unset and are set only inside the dispatcher callbacks of ExposureChange and
        /// GainChange, so they mean that a first value has reached the controls.
        /// </summary>
        private readonly ManualResetEvent _exposureEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _gainEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _blacklevelEvent = new ManualResetEvent(true);
        /// <summary>
        /// Stays true for the whole constructor, so the value-changed and click handlers ignore
        /// anything the setup code does to the controls.
        /// </summary>
        private bool _constructing;
        /// <summary>
        /// True only while GainChange's dispatcher callback rewrites the drop-down, so GainClicked
        /// and spinEditGain_ValueChanged skip those changes.
        /// </summary>
        private bool _gainFiredByServer;
        private IEGB _egb;

        /// <summary>
        /// Item order sets the drop-down order; "Low" maps to gain 0 and "High" to gain 1 in both
        /// GainChange and GainClicked.
        /// </summary>
        private List<string> gainList = new List<string> { "Low", "High" };
        private bool _exposureFiredByServer;

        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        public AlliedVisionEGBUI(ISupportGetInterfaceX alliedVisionCoreLogicTrunk)
        {
            // Cleared only on the last line, so it stays set if any step below throws.
            _constructing = true;
            InitializeComponent();
            _alliedVisionCoreLogicTrunk = alliedVisionCoreLogicTrunk ?? throw new InvalidOperationException("alliedVisionCoreLogicTrunk");

            _consumer = _alliedVisionCoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            if (_consumer == null)
                throw new InvalidOperationException(@"alliedVisionCoreLogicTrunk missing CONSUMER");

            InitExposureControl();
            spinEditExposure.ValueChanged += spinEditExposure_ValueChanged;
            InitGainControl();

            // A direct cast, so an IEGB that is not also an ISupportServerChange fails here with
            // InvalidCastException.
            var egbNotifier = (ISupportServerChange)EGB;

            _egbRouter.GainChange += GainChange;
            _egbRouter.ExposureChange += ExposureChange;
            bool success = false;

            try
            {
                // If AddCallback throws, success stays false, the error goes to the consumer and
                // the check below still throws. If only EventRefresh throws, the error is reported
                // and construction goes on.
                success = egbNotifier.AddCallback(_egbRouter);
                egbNotifier.EventRefresh(_egbRouter);
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }

            if (!success)
                throw new InvalidOperationException("AlliedVisionEGBUI failed to add the callback");

            _constructing = false;
        }


        /// <summary>
        /// Fetched from the trunk on first use and cached, so later reads reuse one instance; a
        /// trunk without an IEGB makes every use throw InvalidOperationException.
        /// </summary>
        private IEGB EGB
        {
            get
            {
                if (_egb != null)
                    return _egb;

                _egb = _alliedVisionCoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
                if (_egb == null)
                    throw new InvalidOperationException("Can't get the IEGB from the trunk");

                return _egb;
            }
        }


        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        [SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
        private void InitExposureControl()
        {
            double exposureMin;
            double exposureMax;
            double exposureChange;
            string exposureUnitsText;
            double exposure;
            try
            {
                // Range and current value are read before any control is touched, so a failure
                // here leaves the controls at their XAML defaults.
                EGB.GetExposureRange(out exposureMin, out exposureMax, out exposureChange, out exposureUnitsText);
                exposure = EGB.Exposure;
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }
            // Suppresses spinEditExposure_ValueChanged for the writes below, so loading the range
            // and value does not set the exposure back on the camera.
            _exposureFiredByServer = true;
            spinEditExposure.Minimum = (decimal)exposureMin;
            spinEditExposure.Maximum = (decimal)exposureMax;
            spinEditExposure.Change = (decimal)exposureChange;
            exposureSlider.Value = exposure;
            exposureUnits.Text = exposureUnitsText;
            _exposureFiredByServer = false;
        }

        private void ExposureChange(object sender)
        {
            var egb = sender as IEGB;
            if (egb == null)
                throw new Exception("IEGB expected");

            double exposure;
            try
            {
                // Read on the notifying thread; only the plain double is captured for the UI
                // thread.
                exposure = egb.Exposure;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            // Queued at Send, the highest dispatcher priority, and the handler returns without
            // waiting for it.
            exposureSlider.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
            {
                _exposureFiredByServer = true;
                spinEditExposure.Value = (decimal)exposure;
                // The slider takes the spin edit's value rather than the raw exposure, so both
                // controls show the same number.
                exposureSlider.Value = (double)spinEditExposure.Value;
                _exposureFiredByServer = false;
                _exposureEvent.Set();
            }));
        }

        private void spinEditExposure_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Returns early for constructor setup and for values written by ExposureChange or
            // InitExposureControl, so only user edits reach the camera.
            if (_constructing
                || _exposureFiredByServer
                || _alliedVisionCoreLogicTrunk == null)
                return;

            var val = (double)e.NewValue;
            try
            {
                // Runs on the UI thread; an exception from the setter is reported, not rethrown.
                EGB.Exposure = val;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        [SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
        private void InitGainControl()
        {
            foreach (var s in gainList)
            {
                var buttonDropDown = new ButtonDropDown
                {
                    Role = eButtonRole.Checkable,
                    Header = s,
                };

                gainDropDown.Items.Add(buttonDropDown);
                // Every item shares one handler, which reads the item's Header to learn which gain
                // was chosen.
                buttonDropDown.Click += GainClicked;
            }
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void GainChange(object sender)
        {
            var egb = sender as IEGB;
            if (egb == null)
                throw new Exception("IEGB expected");

            string gainString;
            try
            {
                // The cast truncates, so a gain of 0.7 becomes 0 and shows "Low", while 1.0 or 2.5
                // shows "High".
                gainString = (int)egb.Gain == 0 ? "Low" : "High";
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            gainDropDown.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
            {
                _gainFiredByServer = true;
                gainDropDown.Header = gainString;
                foreach (ButtonDropDown button in gainDropDown.Items)
                    button.IsChecked = button.Header.ToString().Contains(gainString);
                _gainFiredByServer = false;

                _gainEvent.Set();
            }));

        }

        [SuppressMessage("ReSharper", "ImplicitlyCapturedClosure")]
        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        private void GainClicked(object sender, EventArgs e)
        {
            // Returns early for constructor setup and for checks set by GainChange, so only user
            // clicks write the gain.
            if (_constructing
                || _gainFiredByServer
                || _alliedVisionCoreLogicTrunk == null)
                return;

            var gainDropDownButton = sender as ButtonDropDown;
            if (gainDropDownButton == null)
                throw new Exception("ButtonDropDown expected");

            var gain = gainDropDownButton.Header.ToString();
            // The setter runs on a new thread, so the UI thread does not wait on the camera. The
            // thread name adds a round-trip ("o") timestamp.
            new Thread(() =>
                {
                    try
                    {
                        // "Low" sends 0 and any other header sends 1.
                        EGB.Gain = gain == "Low" ? 0 : 1;
                    }
                    catch (Exception ex)
                    {
                        _consumer.CoreErrorHandler(ex);
                    }
                })
            { Name = "AlliedVisionEGBUI GainClicked() " + DateTime.Now.ToString("o") }.Start();
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        private void spinEditGain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Uses the same guards as GainClicked but writes the gain on the UI thread as a raw
            // value.
            if (_constructing || _gainFiredByServer || _alliedVisionCoreLogicTrunk == null)
                return;

            var val = (double)e.NewValue;
            try
            {
                EGB.Gain = val;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        #region IInitialized Members

        /// <summary>
        /// Waits up to 10 s per handle, so up to 20 s in all (the black-level handle starts set, as
        /// this bar has no black-level control), and returns whether or not they were signalled.
        /// The other handles are set from dispatcher callbacks, so a wait made on the UI thread
        /// cannot be satisfied by them.
        /// </summary>
        public void InitializeDone()
        {
            _exposureEvent.WaitOne(10000);
            _blacklevelEvent.WaitOne(10000);
            _gainEvent.WaitOne(10000);
        }

        #endregion

        public string VisibilityPersistenceString =>
            PleoraPrivileges.EGB.ToString();
    }
}
