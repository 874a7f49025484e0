/*
 * Ribbon bar for the camera's exposure setting, kept in step with the IEGB object obtained from
 * the trunk. The constructor reads the exposure range, step, unit and current value to configure
 * the spin editor and slider, then registers an exposure router as a server-change callback and
 * forces a refresh; if registering the callback does not succeed, construction throws. Server
 * exposure changes are read on the calling thread and applied on the dispatcher under a flag that
 * stops the spin editor's handler from writing them back, while user edits go straight to the
 * IEGB. InitializeDone waits for the first server exposure value.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Swir.UI
{
    public partial class SwirEGBUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        #region Fields (5)

        private readonly ISupportGetInterfaceX _swirCLT;
        private readonly IConsumer _consumer;
        private readonly EGBRouter _egbRouter = new EGBRouter("SwirEGBUI");
        /// <summary>
        /// Filled lazily by the EGB property and cached once found.
        /// </summary>
        private IEGB _egb;
        /// <summary>
        /// True for the whole constructor, so value changes raised while the controls are
        /// configured are not sent to the camera.
        /// </summary>
        private bool _constructing;
        private bool _exposureFiredByServer;
        private readonly System.Threading.ManualResetEvent _exposureEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Created already signalled and set nowhere in this class, so the gain wait in
        /// InitializeDone returns at once.
        /// </summary>
        private readonly System.Threading.ManualResetEvent _gainEvent = new System.Threading.ManualResetEvent(true);

        #endregion Fields 

        #region Constructors (1)

        public SwirEGBUI(ISupportGetInterfaceX swirCLT)
        {
            // Raised before InitializeComponent so that change events during setup are ignored.
            _constructing = true;
            InitializeComponent();
            _swirCLT = swirCLT ?? throw new InvalidOperationException("swirCLT");
            // A missing CONSUMER is fatal here because every error path in this class reports
            // through it.
            _consumer = _swirCLT.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            if (_consumer == null)
            {
                throw new InvalidOperationException("swirCoreLogicTrunk missing CONSUMER");
            }
            // Runs before the ValueChanged subscription below, so configuring the range and
            // initial value cannot trigger a write to the camera.
            InitExposureControl();

            spinEditExposure.ValueChanged += spinEditExposure_ValueChanged;

            // If the IEGB does not implement ISupportServerChange, the call inside the try fails,
            // supported stays false and the constructor throws below.
            var supportServerChange = EGB as ISupportServerChange;
            _egbRouter.ExposureChange += ExposureChange;
            var supported = false;
            try
            {
                // supported holds AddCallback's return value; an exception from AddCallback leaves
                // it false, while one from EventRefresh after a successful AddCallback leaves it
                // true.
                supported = supportServerChange.AddCallback(_egbRouter);
                supportServerChange.EventRefresh(_egbRouter);
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
            if (!supported)
            {
                throw new InvalidOperationException("SwirEGBUI failed to add the callback");
            }
            _constructing = false;
        }
        #endregion Constructors 

        #region event handlers

        #region Methods (3)

        // Private Methods (3) 

        private void InitExposureControl()
        {
            double min;
            double max;
            double change;
            string unit;
            double exposureValue;
            try
            {
                // On failure the error is reported and the controls keep their XAML defaults;
                // construction still continues.
                EGB.GetExposureRange(out min, out max, out change, out unit);
                exposureValue = EGB.Exposure;
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
                return;
            }

            // The flag is raised around the control writes so any change they raise is treated as
            // server-driven.
            _exposureFiredByServer = true;
            spinEditExposure.Minimum = (decimal) min;
            spinEditExposure.Maximum = (decimal) max;
            spinEditExposure.Change = (decimal)change;
            // The initial value goes only to the slider; the spin editor's value is written only
            // by ExposureChange.
            exposureSlider.Value = exposureValue;
            exposureUnits.Text = unit;
            _exposureFiredByServer = false;
        }

        private void ExposureChange(object sender)
        {
            var egb = sender as IEGB;
            if (egb == null)
            {
                throw new Exception("IEGB expected");
            }
            double exposure;
            try
            {
                // Read before marshalling, so read failures are reported without touching the
                // controls.
                exposure = egb.Exposure;
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
                return;
            }

            exposureSlider.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                          new ThreadStart(() =>
                                          {
                                              _exposureFiredByServer = true;
                                              spinEditExposure.Value = (decimal) exposure;
                                              // The slider takes the editor's value after
                                              // assignment rather than the raw exposure, so both
                                              // controls show the same number even if the editor
                                              // adjusted it.
                                              exposureSlider.Value = (double)spinEditExposure.Value;
                                              _exposureFiredByServer = false;
                                              _exposureEvent.Set();
                                          }));
        }

        private void spinEditExposure_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Skip writes during construction, while a server value is being applied, or without a
            // trunk.
            if (_constructing || _exposureFiredByServer || _swirCLT == null)
            {
                return;
            }
            var value = (double)e.NewValue;
            try
            {
                // Goes through the EGB getter, so a missing IEGB surfaces as an exception reported
                // like a failed write.
                EGB.Exposure = value;
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        }
        #endregion Methods 
        #endregion event handlers
        #region Properties (2)

        // Public Methods (2) 

        public void InitializeDone()
        {
            // Each wait is capped at 10,000 ms; the gain wait returns immediately because its
            // event starts signalled.
            _exposureEvent.WaitOne(10000);
            _gainEvent.WaitOne(10000);
        }

        /// <summary>
        /// Persistence key taken from the EGB privilege name.
        /// </summary>
        public string VisibilityPersistenceString => PleoraPrivileges.EGB.ToString();

        // Private Methods (2) 

        IEGB EGB
        {
            get
            {
                // The trunk is queried again on each access until a lookup succeeds; after that
                // the cached object is returned and the trunk is not asked again.
                if (_egb == null)
                {

                    _egb = _swirCLT.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;


                }
                if (_egb != null)
                {
                    return _egb;
                }
                // Thrown on every access while the trunk has no IEGB.
                throw new InvalidOperationException("Can't get the IEGB from the trunk");
            }
        }
    }
    #endregion Properties 
}
