/*
 * Ribbon panel that shows and edits the camera lens flag and gamma, and whose visibility mirrors
 * the remote capture-on setting. Three routers registered on the raw-data-source trunk deliver
 * server changes. These are applied to the controls on the dispatcher while a flag is raised, so
 * the controls' own change handlers do not send the value straight back. User edits go the other
 * way: the control handlers write Lens and Gamma to the raw data source, and a visibility change
 * sets CaptureOn on a background thread. Each first server value sets a reset event that
 * InitializeDone waits on.
 */
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.SP;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Fenreria.Source.SPCamera.UI
{
    public partial class SPCaptureUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        private readonly LensRouter _lensRouter = new LensRouter("SPCaptureUI");

        private readonly SPAccessRouter _accessRouter = new SPAccessRouter("SPCaptureUI");

        private readonly GammaRouter _gammaRouter = new GammaRouter(typeof(SPCaptureUI).Name);

        /// <summary>
        /// Set once the first lens value from the server has been applied to the checkbox. It is
        /// never reset, so later waits return at once.
        /// </summary>
        private readonly ManualResetEvent _lensEvent = new ManualResetEvent(initialState: false);

        private readonly ManualResetEvent _gammaEvent = new ManualResetEvent(initialState: false);

        private readonly ManualResetEvent _captureOnEvent = new ManualResetEvent(initialState: false);

        private readonly ICoreLogicTrunk _spTrunk;

        private readonly Fenreria.Interfaces.DataServer.IConsumer _consumer;

        private bool _bLensFiredFromServer;

        private bool _bGammaFiredFromServer;

        private bool _visibilityFiredByServer;

        public string VisibilityPersistenceString => SPVisibility.CaptureUI.ToString();

        public SPCaptureUI(ISupportGetInterfaceX trunk)
        {
            InitializeComponent();
            _spTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());
            _consumer = (_spTrunk.GetInterfaceX(Interfaces.DataSource.DataSourceInterfaces.CONSUMER.ToString()) as Interfaces.DataServer.IConsumer);
            base.IsVisibleChanged += SPCaptureUI_IsVisibleChanged;
            _lensRouter.LensChange += LensChanged;
            _spTrunk.AddCallback(_lensRouter);
            _gammaRouter.GammaChange += GammaChanged;
            _spTrunk.AddCallback(_gammaRouter);
            _accessRouter.CaptureOnChange += _accessRouter_CaptureOnChange;
            _spTrunk.AddCallback(_accessRouter);
            // Requested after all callbacks are in place, so the current values can arrive through
            // the same handlers that set the reset events.
            _spTrunk.EventRefresh(_lensRouter);
            _spTrunk.EventRefresh(_gammaRouter);
            _spTrunk.EventRefresh(_accessRouter);
        }

        private void SPCaptureUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility set by _accessRouter_CaptureOnChange reflects the server's value and must
            // not be written back.
            if (_visibilityFiredByServer)
            {
                return;
            }
            if (_spTrunk == null)
            {
                return;
            }
            // Read on the UI thread before the worker starts: Visible means capture on, while
            // Hidden or Collapsed means off.
            bool captureOn = (base.Visibility == Visibility.Visible);
            new Thread((ThreadStart)delegate
            {
                // Remoting and socket errors are ignored silently; any other error goes to the
                // consumer's error handler.
                try
                {
                    ISPAccess spAccess = (ISPAccess)_spTrunk.GetInterfaceX(Interfaces.SP.SPCameraInterfaces.SP_ACCESS.ToString());
                    spAccess.CaptureOn = captureOn;
                }
                catch (RemotingException)
                {
                }
                catch (SocketException)
                {
                }
                catch (Exception ex)
                {
                    _consumer.CoreErrorHandler(ex);
                }
            })
            {
                Name = "SPCaptureUI_IsVisibleChanged() " + DateTime.Now.ToString("o")
            }.Start();
        }

        private void _accessRouter_CaptureOnChange(object sender)
        {
            ISPAccess spAccess = sender as ISPAccess;
            // A sender that is not ISPAccess is thrown as an argument error. Read failures are
            // instead reported to the consumer and leave the panel unchanged.
            if (spAccess == null)
            {
                throw new ArgumentException("ISPAccess Expected!");
            }
            bool lValue;
            try
            {
                lValue = spAccess.CaptureOn;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(delegate
            {
                // Brackets the assignment so SPCaptureUI_IsVisibleChanged, if raised during it,
                // does not send the server's own value back.
                _visibilityFiredByServer = true;
                base.Visibility = (lValue ? Visibility.Visible : Visibility.Collapsed);
                _visibilityFiredByServer = false;
                _captureOnEvent.Set();
            }));
        }

        private void Control_LensChanged(object sender, RoutedEventArgs args)
        {
            if (_bLensFiredFromServer)
            {
                return;
            }
            if (_spTrunk == null)
            {
                return;
            }
            try
            {
                // IsChecked is a nullable bool, so an indeterminate checkbox sends nothing.
                if (Lens.IsChecked.HasValue)
                {
                    Interfaces.RawDataSource.IRawDataSource rawDataSource = _spTrunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.IRawDataSource.ToString()) as Interfaces.RawDataSource.IRawDataSource;
                    if (rawDataSource != null)
                    {
                        rawDataSource.Lens = Lens.IsChecked.Value;
                    }
                }
            }
            catch (Exception e)
            {
                _consumer.CoreErrorHandler(e);
            }
        }

        private void LensChanged(object sender)
        {
            Interfaces.RawDataSource.IRawDataSource rawDataSource = sender as Interfaces.RawDataSource.IRawDataSource;
            if (rawDataSource == null)
            {
                throw new ArgumentException("IRawDataSource Expected");
            }
            bool value;
            try
            {
                value = rawDataSource.Lens;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            Lens.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate
            {
                // Same guard as for visibility: Control_LensChanged sees the flag and skips
                // writing the value back.
                _bLensFiredFromServer = true;
                Lens.IsChecked = value;
                _bLensFiredFromServer = false;
                _lensEvent.Set();
            });
        }

        private void Control_spinGammaChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            if (_bGammaFiredFromServer)
            {
                return;
            }
            if (_spTrunk == null)
            {
                return;
            }
            try
            {
                Interfaces.RawDataSource.IRawDataSource rawDataSource = _spTrunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.IRawDataSource.ToString()) as Interfaces.RawDataSource.IRawDataSource;
                if (rawDataSource != null)
                {
                    // The spinner holds a decimal and the data source a double, so the value is
                    // converted here and converted back in GammaChanged.
                    rawDataSource.Gamma = (double)spinGamma.Value;
                }
            }
            catch (Exception e2)
            {
                _consumer.CoreErrorHandler(e2);
            }
        }

        private void GammaChanged(object sender)
        {
            Interfaces.RawDataSource.IRawDataSource rawDataSource = sender as Interfaces.RawDataSource.IRawDataSource;
            if (rawDataSource == null)
            {
                throw new ArgumentException("IRawDataSource Expected");
            }
            double value;
            try
            {
                value = rawDataSource.Gamma;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            // Send is the highest dispatcher priority, so lens and gamma updates run ahead of
            // queued rendering work.
            spinGamma.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate
            {
                _bGammaFiredFromServer = true;
                spinGamma.Value = (decimal)value;
                _bGammaFiredFromServer = false;
                _gammaEvent.Set();
            });
        }

        public void InitializeDone()
        {
            // Each wait lasts up to 10000 ms, so a silent server delays this call by at most 30 s.
            // The results are ignored, so a timeout does not stop initialization.
            _lensEvent.WaitOne(10000);
            _gammaEvent.WaitOne(10000);
            _captureOnEvent.WaitOne(10000);
        }
    }
}
