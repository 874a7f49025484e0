/*
 * Ribbon bar that mirrors the raw data source's lens flag and gamma value in two controls and
 * writes user edits back to the source. The constructor registers a lens router and a gamma router
 * as callbacks on the raw data source and then refreshes both, so LensChange and GammaChange read
 * the current value on the calling thread and apply it through the control's dispatcher. While a
 * server value is being applied, a flag makes the matching control handler ignore the change
 * instead of writing the same value back. Each applied update signals a reset event, and
 * InitializeDone blocks on both.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using DevComponents.WpfRibbon;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.Swir.UI
{
    public partial class SwirCaptureUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        #region Fields (5)

        /// <summary>
        /// Required: the constructor throws if the trunk's RAW_DATA_SOURCE is missing or is not a
        /// RawDataSourceBase.
        /// </summary>
        private readonly RawDataSourceBase _rawDataSourceBase;
        /// <summary>
        /// Receives every exception raised while reading or writing lens and gamma.
        /// </summary>
        private readonly IConsumer _consumer;
        private readonly LensRouter _lensRouter = new LensRouter("CaptureUI");
        private readonly GammaRouter _gammaRouter = new GammaRouter("CaptureUI");
        /// <summary>
        /// Set by the first lens update applied on the UI thread and never reset here, so later
        /// waits return at once.
        /// </summary>
        private readonly ManualResetEvent _lensEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _gammaEvent = new ManualResetEvent(false);

        /// <summary>
        /// True only inside the dispatcher call that writes a server value, letting
        /// Control_LensChanged tell that write apart from a user click.
        /// </summary>
        private bool _bLensFiredFromServer;
        private bool _bGammaFiredFromServer;

        #endregion Fields 

        #region Constructors (1) 

        public SwirCaptureUI(ICoreLogicTrunk swirCoreLogicTrunk)
        {
            InitializeComponent();

            _rawDataSourceBase = swirCoreLogicTrunk.GetInterfaceX("RAW_DATA_SOURCE") as RawDataSourceBase ?? throw new ArgumentNullException("SwirCoreLogicTrunk missing RawDataSourceBase");
            _consumer = swirCoreLogicTrunk.GetInterfaceX("CONSUMER") as IConsumer;

            _lensRouter.LensChange += LensChange;
            _rawDataSourceBase.AddCallback(_lensRouter);

            _gammaRouter.GammaChange += GammaChange;
            _rawDataSourceBase.AddCallback(_gammaRouter);

            // manually refresh
            _rawDataSourceBase.EventRefresh(_lensRouter);
            // Refreshing after both AddCallback calls pushes the current values through the
            // routers, so the controls start in sync and the two reset events get their first
            // signal.
            _rawDataSourceBase.EventRefresh(_gammaRouter);
        }

        #endregion Constructors 

        #region EventHandlers (2)

        private void Control_LensChanged(object sender, RoutedEventArgs args)
        {
            // Skip changes caused by LensChange writing the server value into the checkbox;
            // otherwise each server update would be echoed back as a write.
            if (_bLensFiredFromServer)
            {
                return;
            }

            if (_rawDataSourceBase == null)
            {
                return;
            }

            try
            {
                // IsChecked is a nullable bool, so an indeterminate checkbox state is not
                // forwarded.
                if (Lens.IsChecked != null)
                {
                    _rawDataSourceBase.Lens = (bool) Lens.IsChecked;
                }
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        private void Control_spinGammaChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Same echo guard as for the lens, for values written by GammaChange.
            if (_bGammaFiredFromServer)
            {
                return;
            }

            if (_rawDataSourceBase == null)
            {
                return;
            }

            try
            {
                // The spin control holds a decimal and the source takes a double.
                _rawDataSourceBase.Gamma = (double)spinGamma.Value;
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
            }
        }

        private void GammaChange(object sender)
        {
            // Routers pass the source that raised the change as sender; any other sender is
            // rejected.
            IRawDataSource rawDataSource = sender as IRawDataSource;
            if (rawDataSource == null)
            {
                throw new ArgumentException("IRawDataSource Expected");
            }

            double gamma;
            try
            {
                // Read here rather than inside the dispatcher call, so only the plain value
                // crosses to the UI thread and read failures are reported without touching the
                // control.
                gamma = rawDataSource.Gamma;
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
                return;
            }

            // Send priority runs ahead of pending render and input work; the flag is raised and
            // cleared inside the same call, so a change handler raised during the assignment sees
            // it set.
            spinGamma.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _bGammaFiredFromServer = true;
                spinGamma.Value = (decimal)gamma;
                _bGammaFiredFromServer = false;
                _gammaEvent.Set();
            }));
        }

        private void LensChange(object sender)
        {
            IRawDataSource rawDataSource = sender as IRawDataSource;
            if (rawDataSource == null)
            {
                throw new ArgumentException("IRawDataSource Expected");
            }

            bool lens;
            try
            {
                lens = rawDataSource.Lens;
            }
            catch (Exception exception)
            {
                _consumer.CoreErrorHandler(exception);
                return;
            }

            // Same pattern as GammaChange: set the flag, write the checkbox, clear it, then signal
            // the lens event.
            Lens.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _bLensFiredFromServer = true;
                Lens.IsChecked = lens;
                _bLensFiredFromServer = false;
                _lensEvent.Set();
            }));
        }
        #endregion EventHandlers 

        #region Properties (1)

        /// <summary>
        /// Key under which this panel's visibility is persisted.
        /// </summary>
        public string VisibilityPersistenceString => "CAPTURE";

        #endregion Properties 

        #region Methods (1)

        // Public Methods (1) 

        public void InitializeDone()
        {
            // Each wait is capped at 10,000 ms, so at worst about 20 seconds in total; the results
            // are ignored, so a timeout just lets initialisation continue.
            _lensEvent.WaitOne(10000);
            _gammaEvent.WaitOne(10000);
        }

        #endregion Methods 
    }
}
