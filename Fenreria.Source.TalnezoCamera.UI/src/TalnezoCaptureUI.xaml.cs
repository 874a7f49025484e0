/*
 * Drives the capture panel: a lens checkbox, a gamma spinner and the panel's own visibility, each
 * kept in step with the camera in both directions. Server-side changes arrive through three
 * routers registered on the raw-data trunk. Each handler reads the new value on the notifying
 * thread, then sets the control on the dispatcher while a flag tells the matching UI handler to
 * ignore the echo. User changes go the other way, writing Lens, Gamma or CaptureOn back to the
 * camera. Each server update also sets a ManualResetEvent that InitializeDone waits on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using System.Windows.Threading;
using System.Threading;

namespace Fenreria.Source.TalnezoCamera.UI
{
    /// <summary>
    /// Interaction logic for TalnezoCaptureUI.xaml
    /// </summary>
    public partial class TalnezoCaptureUI : IVisibilityPersistence, IInitialized
    {        
        #region Members
        private readonly ICoreLogicTrunk _xenTrunk;
        private readonly IConsumer _consumer;

        private readonly LensRouter _lensRouter = new LensRouter("TalnezoCaptureUI");
        private readonly TalnezoAccessRouter _accessRouter = new TalnezoAccessRouter("TalnezoCaptureUI");
        private readonly GammaRouter _gammaRouter = new GammaRouter("TalnezoCaptureUI");
        /// <summary>
        /// These flags are set and cleared only inside dispatcher callbacks, so they are true just
        /// for the synchronous control update they guard.
        /// </summary>
        bool _bLensFiredFromServer = false;
        bool _bGammaFiredFromServer = false;

        bool _visibilityFiredByServer = false;

        /// <summary>
        /// Each event is set by a server update of its value and is never reset here, so once all
        /// three have fired InitializeDone returns at once.
        /// </summary>
        ManualResetEvent _lensEvent = new ManualResetEvent(false);
        ManualResetEvent _gammaEvent = new ManualResetEvent(false);
        ManualResetEvent _captureOnEvent = new ManualResetEvent(false);
        #endregion

        #region Constructor
        public TalnezoCaptureUI(ICoreLogicTrunk trunk)
            : base()
        {
            InitializeComponent();

            // Save the core logic trunk
            _xenTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

            _consumer = _xenTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            IsVisibleChanged += TalnezoCaptureUI_IsVisibleChanged;

            _lensRouter.LensChange += _lensRouter_LensChanged;
            _xenTrunk.AddCallback(_lensRouter);

            _gammaRouter.GammaChange += _gammaRouter_GammaChanged;
            _xenTrunk.AddCallback(_gammaRouter);

            _accessRouter.CaptureOnChange += _accessRouter_CaptureOnChange;
            _xenTrunk.AddCallback(_accessRouter);
            // The refreshes come after all three routers are registered and their handlers
            // attached. They ask the trunk to push current values, which fill the controls and set
            // the three events without any polling.
            _xenTrunk.EventRefresh(_lensRouter);
            _xenTrunk.EventRefresh(_gammaRouter);
            _xenTrunk.EventRefresh(_accessRouter);
        }
        #endregion

        #region Callback functions
        private void TalnezoCaptureUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility applied from a CaptureOn notification must not be written back to the
            // camera, or the change would bounce between UI and server.
            if (_visibilityFiredByServer)
                return;

            if (null == _xenTrunk)
                return;

            var visible = Visibility == Visibility.Visible;
            // The CaptureOn write runs on a new thread, one per visibility change, keeping the
            // call off the UI thread.
            new Thread(() =>
            {
                try
                {
                    ITalnezoAccess xenAccess = (ITalnezoAccess)_xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_ACCESS.ToString());

                    // Visibility was read on the UI thread, before this worker started.
                    xenAccess.CaptureOn = visible;
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                }
                catch (System.Net.Sockets.SocketException)
                {
                    /// Seemed like while closing the window it will have signaled this a few times after shutting down.
                    /// Suspect it's just queued actions that happened to run during the close.
                }
                catch (Exception ex)
                {
                    // Failures other than the remoting and socket exceptions swallowed above are
                    // reported from this worker thread.
                    _consumer.CoreErrorHandler(ex);
                }
            }) { Name = "TalnezoCaptureUI_IsVisibleChanged() " + DateTime.Now.ToString("o") }.Start();
        }

        private void _accessRouter_CaptureOnChange(object sender)
        {
            ITalnezoAccess s = sender as ITalnezoAccess;
            if (null == s)
            {
                // Anything other than ITalnezoAccess as sender is treated as a wiring error, not
                // reported through the consumer.
                throw new ArgumentException("ITalnezoAccess Expected!");
            }

            bool val;
            try
            {
                // The value is read on the notifying thread, so only the plain bool is carried
                // over to the dispatcher.
                val = s.CaptureOn;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(() =>
            {
                // The flag brackets the assignment so that TalnezoCaptureUI_IsVisibleChanged, if
                // raised by it, can tell the change came from the server.
                _visibilityFiredByServer = true;
                Visibility = (true == val) ? Visibility.Visible : Visibility.Collapsed;
                _visibilityFiredByServer = false;
                _captureOnEvent.Set();
            }));
        }

        private void Control_LensChanged(object sender, RoutedEventArgs args)
        {
            if (_bLensFiredFromServer)
                return;

            if (null == _xenTrunk)
                return;

            try
            {
                IRawDataSource dataSource = _xenTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
                // A null IsChecked, the indeterminate state of a three-state checkbox, sends
                // nothing.
                if (Lens.IsChecked.HasValue)
                    dataSource.Lens = Lens.IsChecked.Value;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void _lensRouter_LensChanged(object sender)
        {
            IRawDataSource rds = sender as IRawDataSource;

            if (null == rds)
            {
                throw new ArgumentException("IRawDataSource Expected");
            }
            bool val;

            try
            {
                val = rds.Lens;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            // Change Controls to show appropriate values.
            Lens.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    // The flag makes Control_LensChanged return early if this assignment raises
                    // it, so the server's value is not written straight back.
                    _bLensFiredFromServer = true;
                    Lens.IsChecked = val;
                    _bLensFiredFromServer = false;
                    _lensEvent.Set();
                }));
        }

        private void Control_spinGammaChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if(_bGammaFiredFromServer)
                return;
            
            if (null == _xenTrunk)
                return;

            try
            {
                IRawDataSource rds = _xenTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IRawDataSource;
                // The spinner's decimal value is converted to double for the data source, e.g.
                // 1.8m becomes 1.8.
                rds.Gamma = (double)spinGamma.Value;
            }
            catch(Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }
        
        private void _gammaRouter_GammaChanged(object sender)
        {
            IRawDataSource rds = sender as IRawDataSource;

            if (null == rds)
            {
                throw new ArgumentException("IRawDataSource Expected");
            }
            double val;

            try
            {
                val = rds.Gamma;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            // Change Controls to show appropriate values.
            spinGamma.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    _bGammaFiredFromServer = true;
                    // The same echo guard as the lens: Control_spinGammaChanged returns early
                    // while the flag is set.
                    spinGamma.Value = (decimal)val;
                    _bGammaFiredFromServer = false;
                    _gammaEvent.Set();
                }));
        }
        #endregion

        #region IVisibilityPersistence
        /// <summary>
        /// Returns the name of the Capture member of TalnezoVisibility as this panel's key.
        /// </summary>
        public string VisibilityPersistenceString { get { return TalnezoVisibility.Capture.ToString(); } }
        #endregion

        #region IInitialized
        /// <summary>
        /// Implements the IInitialized interface.  Allows other interested members to
        /// see if our member variables are finished loading.
        /// </summary>
        public void InitializeDone()
        {
            // The waits run one after another, each capped at 10 seconds, so the call can take up
            // to 30 seconds. A timeout is not reported; the method just returns.
            _lensEvent.WaitOne(10000);
            _gammaEvent.WaitOne(10000);
            _captureOnEvent.WaitOne(10000);
            return;
        }
        #endregion
    }
}
