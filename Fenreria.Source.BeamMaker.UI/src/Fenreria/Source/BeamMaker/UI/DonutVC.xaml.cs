using System.Threading;
using System.Windows.Threading;
using DevComponents.WpfRibbon;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Shared.BeamMaker;
using Fenreria.TreePattern.Interfaces;
using BMVisibility = Fenreria.Interfaces.BeamMaker.BeamMakerVisibility;

namespace Fenreria.Source.BeamMaker.UI
{
    /// <summary>
    /// Interaction logic for DonutVC.xaml
    /// </summary>
    public partial class DonutVC : RibbonBar, IVisibilityPersistence
    {
        /// <summary>
        /// Forwards the donut's thin notifications to this bar through ThinChange once the router
        /// has been registered with the trunk.
        /// </summary>
        private BMDonutRouter _donutRouter = new BMDonutRouter("DonutVC");

        private ICoreLogicTrunk _bmTrunk;
        private IConsumer _consumer;
        private IDonut _donut;

        /// <summary>
        /// Set while the spin control is being written from server data, so that
        /// spinEditNth_ValueChanged does not send the same value back to the donut.
        /// </summary>
        private bool _thinFiredByServer;

        /// <summary>
        /// Starts unsignaled and is set only after a server thin value has reached the spin
        /// control. Once set it is never reset, so InitializeDone waits only until the first such
        /// update.
        /// </summary>
        private ManualResetEvent _nthEvent = new ManualResetEvent(false);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="trunk">the Core Logic Trunk of BeamMaker</param>
        public DonutVC(ICoreLogicTrunk trunk)
        {
            this.InitializeComponent();

            if (trunk == null)
            {
                throw new System.ArgumentException("Valid trunk object required to create DonutVC");
            }

            _bmTrunk = trunk;
            // The "as" cast leaves _consumer null if the trunk returns another type. The error
            // handlers below would then throw instead of reporting the error.
            _consumer = _bmTrunk.GetInterfaceX(DataSourceInterfaces.CONSUMER.ToString()) as IConsumer;

            _donutRouter.ThinChange += _donutRouter_ThinChanged;

            // Get Min/Max/Current for the Thin Percent Control
            _donut = _bmTrunk.GetInterfaceX(BeamMakerInterfaces.DONUT.ToString()) as IDonut;
            double min, max, current;
            _donut.GetThinRange(out min, out max, out current);
            // The flag is raised around the range and value assignments because each of them can
            // raise ValueChanged. Without it, the initial setup would write the current value
            // straight back to the donut.
            _thinFiredByServer = true;
            spinEditNth.Minimum = (decimal) min;
            spinEditNth.Maximum = (decimal) max;
            spinEditNth.Value = (decimal) current;
            // The spin step is fixed at 0.1 percentage points whatever range the donut reports.
            spinEditNth.Change = (decimal) 0.1; // use 0.1% increments by default
            _thinFiredByServer = false;

            // The handler is attached and the spin control filled before registration. This means
            // a refresh that fires during EventRefresh finds a ready control.
            _bmTrunk.AddCallback(_donutRouter);
            _bmTrunk.EventRefresh(_donutRouter);
        }

        #region Callbacks

        #region View Callback Handlers

        /// <summary>
        /// Handles Thin percentage value changes registered in the SpinButton
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void spinEditNth_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<decimal> e)
        {
            // Server-driven updates set the flag on the dispatcher thread that raises this event,
            // so checking it here is enough to break the echo.
            if (_thinFiredByServer)
            {
                // If we're currently servicing a server request, don't initiate a new "View" request
                // until we're done to avoid a feedback loop.
                return;
            }

            if (_bmTrunk == null)
            {
                return;
            }

            try
            {
                // the new value is always a positive value, except the control's initial value
                // we need to ignore the initial value event
                double newValue = (double) e.NewValue;
                // A value of -1 is treated as the control's initial placeholder and is never sent
                // to the donut. This relies on a real thin value never being exactly -1.
                if (newValue != -1) // this is the code for ignoring the initial value
                {
                    _donut.Thin = newValue;
                }
            }
            catch (System.Exception ex)
            {
                _consumer.CoreErrorHandler(ex);
            }
        }

        #endregion View Callback Handlers

        #region Donut Router Server Callback Handlers

        /// <summary>
        /// Handles Donut Thin Range Changing notification from the server
        /// </summary>
        /// <param name="sender">should be Object of Type IDonut</param>
        public void _donutRouter_ThinChanged(object sender)
        {
            // Anything that is not an IDonut throws on the router's calling thread, not on the UI
            // thread.
            if (!(sender is IDonut))
            {
                throw new System.ArgumentException("IDonut Expected!");
            }

            // The value is read on the calling thread, and only the local copy is handed to the
            // dispatcher. The spin control is updated only on the UI thread.
            double theNewThin;
            try
            {
                IDonut donut = sender as IDonut;

                // get new value for Thin Percent
                theNewThin = donut.Thin;
            }
            catch (System.Exception e)
            {
                _consumer.CoreErrorHandler(e);
                return;
            }

            // BeginInvoke returns without waiting, so the control update and _nthEvent.Set happen
            // some time after this handler returns.
            spinEditNth.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                (ThreadStart) delegate
                {
                    _thinFiredByServer = true;
                    spinEditNth.Value = (decimal) theNewThin;
                    _thinFiredByServer = false;

                    // to ensure that the Thin Percent is up to date when there's a Trigger
                    _nthEvent.Set();
                });
        }

        #endregion Donut Router Server Callback Handlers

        #endregion Callbacks

        /// <summary>
        /// This string is the key under which the bar's visibility is persisted.
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return BMVisibility.DONUTVC.ToString(); }
        }

        #region PatternWizard Interface

        /// <summary>
        /// For PatternWizard to know when the user fully initialized the ROI parameters
        /// </summary>
        public void InitializeDone()
        {
            // Wait until thin percent is back from the server after a Trigger
            _nthEvent.WaitOne(10000); // 10 seconds should be enough time to get a response
        }

        #endregion
    }
}
