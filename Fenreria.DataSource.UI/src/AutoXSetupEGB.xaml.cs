/*
 * Ribbon bar with two toggle buttons, AutoX and SetupEGB, that start or stop those operations
 * through interfaces fetched from the trunk and show their state. The constructor registers
 * routers for source start/stop, SetupEGB and AutoX events, and throws if a registration fails;
 * the source and AutoX routers are also asked to replay the current state at once. Every callback
 * queues its control update on the UI dispatcher, and two of them signal the events that
 * InitializeDone waits on. Clicks run ToggleStart on a new thread, and the buttons' checked state
 * comes from the notifications that follow.
 */
using System;
using System.Threading;
using System.Windows;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource.UI
{
    ///<summary>
    /// Interaction logic for AutoXSetupEGB.xaml
    ///</summary>
    public partial class AutoXSetupEGB : RibbonBar, IVisibilityPersistence, IInitialized
    {
        private readonly ISetupEGB _setupEGB;
        private ISetupEGBNotification _setupEGBNotifier;
        private readonly IAutoX _autoX;
        /// <summary>
        /// Signalled once the first source status has been applied to IsEnabled; it is never reset,
        /// so later waits return at once.
        /// </summary>
        ManualResetEvent _statusInited = new ManualResetEvent(false);
        /// <summary>
        /// Signalled once the first AutoX in-process state has been applied to the button's
        /// IsChecked.
        /// </summary>
        ManualResetEvent _autoXInited = new ManualResetEvent(false);

        public AutoXSetupEGB(ICoreLogicTrunk trunk)
        {
            InitializeComponent();

            // SSC router object
            SourceStartStopChangeRouter sourceCallback = new SourceStartStopChangeRouter();
            sourceCallback.SourceStatusChange += UpdateStatus;

            ISourceStartStop startStop = trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            if (!startStop.AddCallback(sourceCallback))
                throw new InvalidOperationException("AutoXSetupEGB is unable to register for Source Start/Stop events");
            // Replays the current source status, so the bar's enabled state is set without waiting
            // for a status change.
            startStop.EventRefresh(sourceCallback);


            _setupEGB = trunk.GetInterfaceX(DataSourceInterfaces.SETUP_EGB.ToString()) as ISetupEGB;
            SetupEGBRouter setupEgbRouter = new SetupEGBRouter();
            setupEgbRouter.SetupEGBStatusChanged += SetupEgbStatusChanged;
            _setupEGBNotifier = trunk.GetInterfaceX(DataSourceInterfaces.SETUP_EGB_CLIENT.ToString()) as ISetupEGBNotification;
            // Registration goes through ISupportServerChange on the notifier, and this router is
            // not refreshed, so SetupEGB's checked state is set only by later change events.
            if (!(_setupEGBNotifier as ISupportServerChange).AddCallback(setupEgbRouter))
            {
                throw new Exception("SetupEGBUI unable to register for needed events");
            }

            _autoX = trunk.GetInterfaceX(DataSourceInterfaces.AUTOX.ToString()) as IAutoX;
            AutoXRouter autoXRouter = new AutoXRouter();
            autoXRouter.AutoXChanged += autoXRouter_AutoXChanged;
            autoXRouter.AutoXEnableChanged += autoXRouter_AutoXEnableChanged;

            IAutoXNotification autoXNotifier = trunk.GetInterfaceX(DataSourceInterfaces.AUTOX_CLIENT.ToString()) as IAutoXNotification;
            if (!autoXNotifier.AddCallback(autoXRouter))
            {
                throw new Exception("AutoXUI unable to register for needed events");
            }
            autoXNotifier.EventRefresh(autoXRouter);

            IPrivilege privilegeInterface = trunk.GetInterfaceX(PrivilegeInterfaces.IPRIVILEGE.ToString()) as IPrivilege;
            // With no privilege interface, both buttons keep their default visibility.
            if (privilegeInterface == null) return;
            bool enabled = privilegeInterface.GetEnabled(DataSourcePrivileges.AUTOSETUP_PRIVILEGE.ToString());
            SetupEGB.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
            enabled = privilegeInterface.GetEnabled(DataSourcePrivileges.AUTOX_PRIVILEGE.ToString());
            AutoX.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The toggle runs on its own thread so the click handler returns at once; the checked
        /// state then follows autoXRouter_AutoXChanged.
        /// </summary>
        private void AutoX_Click(object sender, RoutedEventArgs e)
        {
            //Toggles the progress of AutoX
            Thread newThread = new Thread(() => _autoX.ToggleStart())
            {
                Name = ("AutoXSetupEGB's AutoX_Click() " + DateTime.Now.ToString("o"))
            };
            newThread.Start();
        }

        private void autoXRouter_AutoXChanged(object sender)
        {
            // The router may call in off the UI thread, so the update is queued on the dispatcher
            // at Render priority; sender is read as the AutoX notifier.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                AutoX.IsChecked = (sender as IAutoXNotification).AutoXInProcess;
                _autoXInited.Set();
            }));
        }

        private void autoXRouter_AutoXEnableChanged(object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                AutoX.IsEnabled = (sender as IAutoXNotification).AutoXEnabled;
            }));
        }

        /// <summary>
        /// Same pattern as AutoX_Click; the checked state follows SetupEgbStatusChanged.
        /// </summary>
        private void SetupEGB_Click(object sender, RoutedEventArgs e)
        {
            Thread newThread = new Thread(() => _setupEGB.ToggleStart())
            {
                Name = ("AutoXSetupEGB's SetupEGB_Click() " + DateTime.Now.ToString("o"))
            };
            newThread.Start();
        }

        private void SetupEgbStatusChanged(object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                SetupEGB.IsChecked = (sender as ISetupEGBNotification).SetupEGBInProcess;
            }));
        }

        public void UpdateStatus(object sender)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                // The whole bar is disabled while the source is Running and enabled in any other
                // status.
                this.IsEnabled = ((sender as ISourceStartStop).Status != DataSourceStatus.Running);
                _statusInited.Set();
            }));
        }

        public string VisibilityPersistenceString
        {
            get
            {
                // Visibility is persisted under this privilege's name.
                return DataSourcePrivileges.AUTOEXPOSURE_RIBBONBAR_PRIVILEGE.ToString();
            }
        }

        public void InitializeDone()
        {
            // Each wait is capped at 10000 ms and its result is ignored, so this returns within
            // about 20 s whether or not the first callbacks have run.
            _statusInited.WaitOne(10000);
            _autoXInited.WaitOne(10000);
        }
    }
}
