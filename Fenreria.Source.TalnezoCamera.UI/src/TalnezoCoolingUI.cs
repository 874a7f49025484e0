/*
 * Drives the cooling ribbon bar. It mirrors the camera's cooling target and current sensor
 * temperature into two text controls, and maps the cooling-on flag to the bar's visibility,
 * writing user visibility changes back. Handlers are attached to both routers first, and then the
 * extended-control interface is probed. After that, each router is added to the trunk and
 * refreshed so current values arrive at once. Server handlers read values on the notifying thread
 * and update controls on the dispatcher, setting ManualResetEvents that InitializeDone waits on.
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
using Fenreria.Shared.UI;
using Fenreria.Shared;
using DevComponents.WpfRibbon;
using System.Windows.Threading;
using System.Threading;

namespace Fenreria.Source.TalnezoCamera.UI
{
    /// <summary>
    /// Interaction logic for TalnezoCoolingUI.xaml
    /// </summary>
    public partial class TalnezoCoolingUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        #region Members
        private readonly ICoreLogicTrunk _xenTrunk;
        private readonly IConsumer _consumer;

        /// <summary>
        /// The TalnezoExControlRouter delivers the target cooling temperature and the current sensor
        /// temperature.
        /// </summary>
        private readonly TalnezoExControlRouter _exRouter = new TalnezoExControlRouter("TalnezoCoolingUI");
        private readonly TalnezoAccessRouter _accessRouter = new TalnezoAccessRouter("TalnezoCoolingUI");

        bool _visibilityFiredByServer = false;

        readonly ManualResetEvent _coolingTempEvent = new ManualResetEvent(false);
        readonly ManualResetEvent _currentTempEvent = new ManualResetEvent(false);
        readonly ManualResetEvent _tempBiasEvent = new ManualResetEvent(false);
        readonly ManualResetEvent _exOnEvent = new ManualResetEvent(false);
        #endregion

        #region Constructor
        public TalnezoCoolingUI(ISupportGetInterfaceX trunk)
        {
            InitializeComponent();
            _xenTrunk = (ICoreLogicTrunk)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE_TRUNK.ToString());

            _consumer = _xenTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;
            IsVisibleChanged += TalnezoCoolingUI_IsVisibleChanged;

            _accessRouter.TalnezoCoolingOnChange += TalnezoCoolingOnChange;

            _exRouter.CoolingTempChange += CoolingTempChange;
            _exRouter.TemperatureChange += TemperatureChange;

            // Runs before callbacks are registered; it throws if the TalnezoExControl interface is
            // missing, so the panel is never built without it.
            InitCoolingTempControl();

            // Registration failures go to the consumer rather than aborting the constructor. In
            // that case the bar is built without server updates, and InitializeDone waits out its
            // timeouts.
            try
            {
                _xenTrunk.AddCallback(_accessRouter);
                _xenTrunk.EventRefresh(_accessRouter);

                _xenTrunk.AddCallback(_exRouter);
                _xenTrunk.EventRefresh(_exRouter);

            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }
        #endregion

        #region Callback functions
        private void TalnezoCoolingUI_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility applied from a TalnezoCoolingOn notification is skipped here so it is not
            // written back to the camera.
            if (_visibilityFiredByServer)
                return;

            if (null == _xenTrunk)
                return;

            var visible = Visibility == Visibility.Visible;
            // The TalnezoCoolingOn write runs on its own thread. Remoting and socket exceptions
            // are swallowed, and any other failure is reported to the consumer.
            new Thread(() =>
            {
                try
                {
                    ITalnezoAccess xenAccess = (ITalnezoAccess)_xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_ACCESS.ToString());
                    xenAccess.TalnezoCoolingOn = visible;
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
                    _consumer.CoreErrorHandler(ex);
                }
            }) { Name = "TalnezoExControlUI_IsVisibleChanged() " + DateTime.Now.ToString("o") }.Start();
        }

        private void TalnezoCoolingOnChange(object sender)
        {
            ITalnezoAccess xenAccess = sender as ITalnezoAccess;
            if (null == xenAccess)
            {
                throw new ArgumentException("ITalnezoAccess Expected!");
            }
            bool val;

            try
            {
                val = xenAccess.TalnezoCoolingOn;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(
               delegate
               {
                   _visibilityFiredByServer = true;
                   // true maps to Visible and false to Collapsed, which also removes the bar from
                   // layout rather than just hiding it.
                   Visibility = (true == val) ? Visibility.Visible : Visibility.Collapsed;
                   _visibilityFiredByServer = false;
                   _exOnEvent.Set();
               }));
        }

        private void InitCoolingTempControl()
        {
            // The cast throws InvalidCastException for an object of another type; only a null
            // result reaches the TalnezoCameraException below.
            ITalnezoExControl xenExControl = (ITalnezoExControl)_xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString());
            if (null == xenExControl)
            {
                throw new TalnezoCameraException("TalnezoCoolingUI is unable to initilize the Cooling Temp control");
            }

            try
            {
                int min, max;
                // A failing range query is reported to the consumer without stopping construction;
                // only a missing interface is fatal.
                xenExControl.GetCoolingTempRange(out min, out max);
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        private void CoolingTempChange(object sender)
        {
            ITalnezoExControl s = sender as ITalnezoExControl;
            if (null == s)
            {
                // A wrong sender raises a plain Exception here, where the access handler raises
                // ArgumentException.
                throw new Exception("ITalnezoExControl expected");
            }
            int val;
            try
            {
                val = s.CoolingTemp;
            }
            catch (Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
                return;
            }
            // The target temperature is shown as integer text, e.g. 25 becomes "25", at Render
            // priority.
            spinCoolingTemp.Dispatcher.BeginInvoke(DispatcherPriority.Render, new ThreadStart(
                delegate
                {
                    spinCoolingTemp.Text = val.ToString();
                    _coolingTempEvent.Set();
                }));
        }

        private void TemperatureChange(object sender)
        {
            ITalnezoExControl s = sender as ITalnezoExControl;
            if (null == s)
            {
                throw new Exception("ITalnezoExControl expected");
            }
            int val;
            try
            {
                val = s.Temperature;
            }
            catch
            {
                return;
            }
            // The live temperature uses Send priority, ahead of the Render priority used for the
            // target temperature.
            currentTempBox.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(
                delegate
                {
                    currentTempBox.Text = val.ToString();
                    _currentTempEvent.Set();
                }));
        }
        #endregion

        #region IVisibilityPersistence
        public string VisibilityPersistenceString { get { return TalnezoVisibility.Cooling.ToString(); } }
        #endregion

        #region IInitialized
        /// <summary>
        /// Implements the IInitialized interface.  Allows other interested members to
        /// see if our member variables are finished loading.
        /// </summary>
        public void InitializeDone()
        {
            // Four waits run one after another, each capped at 10 seconds, so the call can last up
            // to 40 seconds, and timeouts are ignored.
            _coolingTempEvent.WaitOne(10000);
            _currentTempEvent.WaitOne(10000);
            _tempBiasEvent.WaitOne(10000);
            _exOnEvent.WaitOne(10000);
            return;
        }
        #endregion
    }
}
