/*
 * Links the capture panel's lens checkbox and gamma spinner to the camera's raw data source in
 * both directions. Server changes arrive through the LensRouter and GammaRouter callbacks and are
 * read on the notifying thread. They are then written into the controls on the dispatcher while a
 * FiredFromServer flag is set, so the control handlers do not send the value straight back. User
 * edits travel the other way through Control_LensChanged and Control_SpinGammaChanged. Each
 * applied server update also signals a ManualResetEvent, and InitializeDone blocks on these
 * events.
 */
using System;
using System.Threading;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Elreno.UI
{
    public partial class ElrenoCaptureUI : IVisibilityPersistence, IInitialized
    {
        /// <summary>
        /// Both routers are registered with the raw data source. Their events drive LensChanged and
        /// GammaChanged.
        /// </summary>
        private readonly LensRouter _lensRouter = new LensRouter("ElrenoCaptureUI");
        private readonly GammaRouter _gammaRouter = new GammaRouter("ElrenoCaptureUI");
        /// <summary>
        /// These start unsignalled and are set by each server update of lens or gamma. They are
        /// never reset, so once the first update has arrived, later waits return at once.
        /// </summary>
        private readonly ManualResetEvent _lensEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _gammaEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _captureOnEvent = new ManualResetEvent(false);

        private readonly ICoreLogicTrunk _elrenoTrunk;
        private readonly IConsumer _consumer;

        /// <summary>
        /// Each flag is true only while a server value is being written into its control on the
        /// dispatcher. Control_LensChanged and Control_SpinGammaChanged return early while it is
        /// set.
        /// </summary>
        private bool _lensFiredFromServer;
        private bool _gammaFiredFromServer;

        public ElrenoCaptureUI(ISupportGetInterfaceX trunk)
        {
            InitializeComponent();

            // This is a direct cast. An entry of the wrong type throws InvalidCastException, while
            // a missing entry gives null and is caught by the check below.
            _elrenoTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            if (_elrenoTrunk == null)
            {
                throw new ArgumentException("Unable to find Raw Data Source Trunk in the trunk for ElrenoCaptureUI");
            }
            _consumer = (IConsumer)_elrenoTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString());
            if (_consumer == null)
            {
                throw new ArgumentException("Unable to find Consumer in trunk for ElrenoCaptureUI");
            }

            _lensRouter.LensChange += LensChanged;
            var rawDataSource = (ISupportServerChange)_elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
            // AddCallback returning false aborts construction. The lens and gamma routers are
            // registered with the same raw data source object.
            if (!rawDataSource.AddCallback(_lensRouter))
            {
                throw new InvalidOperationException("Unable to register for lens change events for ElrenoCaptureUI");
            }
            _gammaRouter.GammaChange += GammaChanged;
            if (!rawDataSource.AddCallback(_gammaRouter))
            {
                throw new InvalidOperationException("Unable to register for gamma change events for ElrenoCaptureUI");
            }

            // Asks the trunk to fire the current lens and gamma values, so the controls start with
            // the camera's state and the wait events get signalled.
            _elrenoTrunk.EventRefresh(_lensRouter);
            _elrenoTrunk.EventRefresh(_gammaRouter);
        }

        /// <summary>
        /// Reads Lens on the notifying thread. A read failure is reported to the consumer and the
        /// update is dropped. Otherwise the control update is queued at Send, the highest
        /// dispatcher priority.
        /// </summary>
        private void LensChanged(object sender)
        {
            // ReSharper disable SuspiciousTypeConversion.Global
            var irds = sender as IRawDataSource;
            // ReSharper restore SuspiciousTypeConversion.Global
            if (irds == null)
            {
                throw new ArgumentException("Expected an IRawDataSource here");
            }

            bool lens;
            try
            {
                lens = irds.Lens;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            // BeginInvoke does not wait for the delegate. The flag is set and cleared on the UI
            // thread around the IsChecked assignment, so the control handler raised during that
            // assignment sees it set.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    _lensFiredFromServer = true;
                    _lens.IsChecked = lens;
                    _lensFiredFromServer = false;
                    _lensEvent.Set();
                }));
        }

        /// <summary>
        /// Handles user changes of the lens control by writing the new state to the raw data
        /// source. The indeterminate state (IsChecked null) is skipped, and errors go to the
        /// consumer.
        /// </summary>
        private void Control_LensChanged(object sender, RoutedEventArgs e)
        {
            if (_lensFiredFromServer) return;
            if (_elrenoTrunk == null) return;

            try
            {
                var rawDataSource = (IRawDataSource)_elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
                if (_lens.IsChecked != null)
                {
                    rawDataSource.Lens = (bool)_lens.IsChecked;
                }
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void GammaChanged(object sender)
        {
            // ReSharper disable SuspiciousTypeConversion.Global
            var irds = sender as IRawDataSource;
            // ReSharper restore SuspiciousTypeConversion.Global
            if (irds == null)
            {
                throw new ArgumentException("Expecting and IRawDataSource here");
            }

            double gamma;
            try
            {
                gamma = irds.Gamma;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    _gammaFiredFromServer = true;
                    _spinGamma.Value = (decimal)gamma; 
                    _gammaFiredFromServer = false;
                    _gammaEvent.Set();
                }));
        }

        /// <summary>
        /// Writes the spinner value, then reads Gamma back. An unchanged reading is taken to mean
        /// the camera refused the value, so the spinner is reset. Example: the camera is at 1.0 and
        /// the user enters 5.0; Gamma still reads 1.0, so the spinner returns to 1.0.
        /// </summary>
        private void Control_SpinGammaChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_gammaFiredFromServer) return;
            if (_elrenoTrunk == null) return;

            try
            {
                var rawDataSource = (IRawDataSource)_elrenoTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
                var oldVal = rawDataSource.Gamma;
                rawDataSource.Gamma = (double)_spinGamma.Value;
                if (oldVal == rawDataSource.Gamma)
                {
                    _spinGamma.Value = (decimal)oldVal; // if it didn't work, try resetting things
                }
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        #region IVisibilityPersistence Members

        public string VisibilityPersistenceString => PleoraPrivileges.CAPTURE.ToString();

        #endregion

        #region IInitialized Members

        /// <summary>
        /// WaitOne returns false after 10000 ms without throwing, so initialization continues even
        /// if a value never arrived. The three sequential waits take at most thirty seconds.
        /// </summary>
        public void InitializeDone()
        {
            _lensEvent.WaitOne(10000);
            _gammaEvent.WaitOne(10000);
            _captureOnEvent.WaitOne(10000);
        }

        #endregion
    }
}
