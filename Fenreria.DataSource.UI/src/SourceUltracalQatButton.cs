/*
 * Provides a quick-access ribbon drop-down button that starts or cancels an ultracal run and is
 * disabled while the data source is printing. The constructor hooks two routers into the trunk's
 * interfaces: a start/stop router that feeds UpdateStatus, and an ultracal notification router
 * that feeds StatusChanged. It then calls EventRefresh on each so the current state is delivered
 * without waiting for a change. Both handlers apply their changes through the dispatcher and then
 * set a ManualResetEvent that InitializeDone waits on. A click runs ToggleStart on a new thread,
 * and Cleanup removes the ultracal notification callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;

using DevComponents.WpfRibbon;

using Fenreria.Interfaces;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;

namespace Fenreria.DataSource.UI
{
    /// <summary>
    /// A ButtonDropDown (image and togglebuton) but that
    /// only uses the image no matter the state
    /// </summary>
    public partial class SourceUltracalQatButton : ButtonDropDown, IVisibilityPersistence, IInitialized
    {
        private readonly IUltracal _ultracal;
        private readonly IUltracalNotification _ultracalNotifier;
        private readonly UltracalRouter _uRouter;
        private readonly string _toolTipName = "ultracalTip";
        /// <summary>
        /// Set inside the dispatched StatusChanged delegate, so it signals that the image and
        /// tooltip have actually been applied on the UI thread.
        /// </summary>
        private readonly ManualResetEvent _statusInited = new ManualResetEvent(false);
        /// <summary>
        /// Set by UpdateStatus once IsEnabled reflects the source status.
        /// </summary>
        private readonly ManualResetEvent _statusUpdateInited = new ManualResetEvent(false);

        public SourceUltracalQatButton(ISupportGetInterfaceX dataSourceTrunk)
        {
            InitializeComponent();

            _ultracal = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.ULTRACAL.ToString()) as IUltracal;

            // Load button parametrs
            // Status
            var appInfo = dataSourceTrunk.GetInterface<EvsaLix.Application.IApplicationInfo>(Fenreria.Interfaces.Applications.ApplicationInterfaces.APPLICATION_INFO.ToString());

            var _ss = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            SourceStartStopChangeRouter ssRouter = new SourceStartStopChangeRouter();
            ssRouter.SourceStatusChange += UpdateStatus;
            // A false return means the router was not registered, so construction fails rather
            // than leaving a button that never follows the source state.
            if (!_ss.AddCallback(ssRouter))
                throw new InvalidOperationException("SourceUltracalQatButton unable to register for Source start/stop events");
            _ss.EventRefresh(ssRouter);

            // Event
            _uRouter = new UltracalRouter();
            _uRouter.StatusChanged += StatusChanged;
            _ultracalNotifier = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.ULTRACAL_CLIENT.ToString()) as IUltracalNotification;
            if (!_ultracalNotifier.AddCallback(_uRouter))
                throw new InvalidOperationException("UltracalUI unable to register for needed events");
            _ultracalNotifier.EventRefresh(_uRouter);
        }

        public void Cleanup()
        {
            // Stop notification
            _ultracalNotifier.RemoveCallback(_uRouter);
        }

        private void StatusChanged(Object sender)
        {
            IUltracalNotification ultra = sender as IUltracalNotification;
            if (ultra == null)
            {
                throw new ArgumentException("expected an IUltracalNotification");
            }
            // The image and tooltip are first reset to the idle resources and then overridden only
            // while a run is in progress, so the idle look comes back once UltracalInProcess turns
            // false.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
            {
                UltracalButton.Image = base.FindResource("ultracalImage");
                this.ToolTip = base.FindResource(_toolTipName);
                if (ultra.UltracalInProcess)
                {
                    UltracalButton.Image = base.FindResource("CancelUltracalImage");
                    this.ToolTip = base.FindResource("cancelTip");
                }
                _statusInited.Set();
            });
        }

        private void Ultracal_Click(object sender, RoutedEventArgs e)
        {
            // ToggleStart runs on its own thread rather than on the UI thread. The thread name
            // carries a round-trip timestamp, so each click's thread has a distinct name.
            Thread t = new Thread((ThreadStart)delegate
            {
                _ultracal.ToggleStart();
            });
            t.Name = "SourceUltracalQatButton's Ultracal_Click() " + DateTime.Now.ToString("o");
            t.Start();
        }

        /// <summary>
        /// Callback routine for knowing when to update the source's status
        /// </summary>
        /// <param name="sender">Expect this to be an ISourceStartStop</param>
        public void UpdateStatus(Object sender)
        {
            //Sender is the camera source.
            DataSourceStatus _sourcestatus = (sender as ISourceStartStop).Status;
            // The status is read on the notifying thread before dispatch. Send priority queues
            // this update ahead of Render-priority work. Printing disables the whole button, and
            // every other status enables it.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, (ThreadStart)delegate
            {
                this.IsEnabled = _sourcestatus == DataSourceStatus.Printing ? false : true;
                _statusUpdateInited.Set();
            });
        }

        /// <summary>
        /// Gets the interface string that says how this item should be persisted
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return DataSourcePrivileges.ULTRACAL_PRIVILEGE.ToString(); }
        }

        public void InitializeDone()
        {
            // Each wait is capped at 10000 ms, so InitializeDone returns within about 20 seconds
            // at most. The results are ignored, so it returns even if no callback arrived.
            _statusInited.WaitOne(10000);
            _statusUpdateInited.WaitOne(10000);
        }
    }
}
