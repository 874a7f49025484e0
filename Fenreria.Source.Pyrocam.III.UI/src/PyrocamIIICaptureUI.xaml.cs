/*
 * Binds a lens checkbox and a gamma spinner to the raw data source in both directions. The
 * constructor gets the trunk and the consumer, subscribes lens and gamma routers to the trunk, and
 * asks for a refresh of each. Router callbacks read the new value from the sender, push it onto
 * the UI thread and set a reset event that InitializeDone waits on. Control handlers write user
 * changes through the lazily fetched RawDataSource property, and guard flags stop server-driven
 * updates from being written back. Read and write errors go to the consumer's error handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared.UI;

namespace Fenreria.Source.Pyrocam.III.UI
{
    public partial class PyrocamIIICaptureUI : IVisibilityPersistence, IInitialized
    {
        #region Member Variables
        private readonly ICoreLogicTrunk _pyrocamIIICoreLogicTrunk;
        private IRawDataSource _rawDataSource;
        private readonly IConsumer _consumer;
        private readonly LensRouter _lensRouter = new LensRouter("PyrocamIIICaptureUI");
        private readonly GammaRouter _gammaRouter = new GammaRouter("PyrocamIIICaptureUI");
        /// <summary>
        /// Set once the first lens or gamma value has been applied to its control, and never reset
        /// afterwards.
        /// </summary>
        private readonly ManualResetEvent _lensEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _gammaEvent = new ManualResetEvent(false);
        #endregion

        #region Constructor / Destructor

        public PyrocamIIICaptureUI(ISupportGetInterfaceX trunk)
        {
            InitializeComponent();

            // A direct cast, so a trunk entry of another type throws here.
            _pyrocamIIICoreLogicTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

            _consumer = _pyrocamIIICoreLogicTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            _lensRouter.LensChange += _lensRouter_LensChanged;
            _pyrocamIIICoreLogicTrunk.AddCallback(_lensRouter);

            _gammaRouter.GammaChange += _gammaRouter_GammaChanged;
            _pyrocamIIICoreLogicTrunk.AddCallback(_gammaRouter);

            // Both routers are registered before either refresh is requested.
            _pyrocamIIICoreLogicTrunk.EventRefresh(_lensRouter);
            _pyrocamIIICoreLogicTrunk.EventRefresh(_gammaRouter);
       }
       
        #endregion


        /// <summary>
        /// True only while _lensRouter_LensChanged assigns the checkbox, so Control_LensChanged
        /// does not write that value back.
        /// </summary>
        private bool _bLensFiredFromServer;
        private void Control_LensChanged(object sender, RoutedEventArgs args)
        {
            if (_bLensFiredFromServer)
            {
                return;
            }
            if (_pyrocamIIICoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                // IsChecked is a nullable bool. An indeterminate (null) state is not written, so
                // only true or false reaches Lens.
                if (Lens.IsChecked != null)
                {
                    RawDataSource.Lens = (bool)Lens.IsChecked;
                }
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void _lensRouter_LensChanged(object sender)
        {
            // The sender must be the raw data source itself. Anything else throws instead of
            // reading a value.
            if (!(sender is IRawDataSource rawDataSource)) throw new ArgumentException("IRawDataSource Expected");
            bool lens;
            // The value is read on the notifying thread before dispatch. On a failed read, neither
            // the checkbox nor _lensEvent is updated, so InitializeDone waits its full timeout for
            // lens.
            try
            {
                lens = rawDataSource.Lens;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            // Queued with BeginInvoke at Send, the dispatcher's highest priority, and not awaited.
            Lens.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _bLensFiredFromServer = true;
                Lens.IsChecked = lens;
                _bLensFiredFromServer = false;
                _lensEvent.Set();
            }));
        }

        private bool _bGammaFiredFromServer;
        private void Control_spinGammaChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_bGammaFiredFromServer)
            {
                return;
            }
            if (_pyrocamIIICoreLogicTrunk == null)
            {
                return;
            }

            try
            {
                // The spinner's decimal is converted to double, for example 1.5m becomes 1.5.
                RawDataSource.Gamma = (double)spinGamma.Value;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void _gammaRouter_GammaChanged(object sender)
        {
            if (!(sender is IRawDataSource rawDataSource)) throw new ArgumentException("IRawDataSource Expected");
            double gamma;
            try
            {
                // As with lens, a failed read leaves both spinGamma and _gammaEvent untouched.
                gamma = rawDataSource.Gamma;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            spinGamma.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _bGammaFiredFromServer = true;
                // This explicit conversion runs in the dispatched callback, outside the try block.
                // A double that decimal cannot hold, such as NaN, makes the cast throw there.
                spinGamma.Value = (decimal)gamma;
                _bGammaFiredFromServer = false;
                _gammaEvent.Set();
            }));
        }

        #region IVisibilityPersistence
        public string VisibilityPersistenceString => PyrocamIIIPrivileges.CAPTURE_PRIVILEGE.ToString();

        public void InitializeDone()
        {
            // Two waits of at most 10000 ms each, so this returns within about 20 s even if
            // neither value ever arrives.
            _lensEvent.WaitOne(10000);
            _gammaEvent.WaitOne(10000);
        }
        #endregion

        #region Convenience Properties

        /// <summary>
        /// Fetched from the trunk on first use and then cached. If the trunk has no IRawDataSource
        /// it throws InvalidOperationException, which the control handlers' catch blocks pass to
        /// the consumer.
        /// </summary>
        private IRawDataSource RawDataSource
        {
            get
            {
                if (_rawDataSource == null)
                {
                    _rawDataSource = _pyrocamIIICoreLogicTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
                    if (_rawDataSource == null)
                    {
                        throw new InvalidOperationException("Can't get the rawDataSource");
                    }
                }
                return _rawDataSource;
            }
        }
        #endregion
    }
}
