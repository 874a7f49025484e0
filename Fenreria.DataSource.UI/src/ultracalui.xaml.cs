/*
 * Builds a ribbon bar for ultracal that starts or cancels a calibration run, toggles ultracal
 * subtraction on the processor, and shows the rounded signal-to-noise ratio after a run. The
 * constructor registers several listeners with the trunk. These are a beam-detection dialog
 * handler, a router for ultracal status and failure, a frame-buffer router that enables the apply
 * checkbox, a processor router that mirrors the subtraction state, and a start/stop router that
 * disables the bar while printing. Each handler does its UI work through the dispatcher.
 * UltracalChange and the idle branch of StatusChanged set the events that InitializeDone waits on.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
using Fenreria.DataSource.UI.Properties;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared.UI;
using System.Windows.Threading;

namespace Fenreria.DataSource.UI
{
    /// <summary>
    /// Our ultracal user interface.
    /// WPF with XAML.
    /// Note that there is no formal model here... sorry
    /// </summary>
    public partial class UltracalUI : RibbonBar, IVisibilityPersistence, IInitialized
    {
        private readonly IUltracal _ultracal;
        private readonly IUltracalNotification _ultracalNotifier;
        private readonly ICoreLogicTrunk _trunk;
        private readonly EvsaLix.Application.IApplicationInfo _applicationInfo;
        /// <summary>
        /// Set once UltracalChange has pushed the processor's subtraction state into the checkbox
        /// and its tooltip.
        /// </summary>
        private readonly ManualResetEvent _changeInited = new ManualResetEvent(false);
        /// <summary>
        /// Set only in the not-in-process branch of StatusChanged, after the SNR label is updated.
        /// While a run is in progress, it stays unset.
        /// </summary>
        private readonly ManualResetEvent _statusPrintingUpdate = new ManualResetEvent(false);

        private readonly string _tipHeader = Properties.Resources.ultracalBtnHeaderBeamGage;
        private readonly string _tipText = Properties.Resources.ultracalTipText;
        private readonly string _cancelTipHeader = Properties.Resources.ultracalBtnHeaderCancel;
        private readonly string _cancelTipText = Properties.Resources.cancelCalibration;

        private readonly string _applyTipText = Properties.Resources.applyTipTextBG;
        private readonly string _cancelAppTipText = Properties.Resources.cancelTipTextBG;


        public UltracalUI(ICoreLogicTrunk trunk)
        {
            // The culture is taken from the globalization settings, so resource strings read after
            // this line are localized to it.
            Properties.Resources.Culture = Fenreria.Shared.SPGlobalization.GetGlobalization().GetCulture;
            InitializeComponent();

            _trunk = trunk;
            _ultracal = _trunk.GetInterfaceX(DataSourceInterfaces.ULTRACAL.ToString()) as IUltracal;

            // This handler is registered directly on IUltracal. When notified, it opens a
            // beam-blocking dialog if the beam is not blocked, or closes it once it is.
            UltracalBeamDetectionDlg ultracalBeam = new UltracalBeamDetectionDlg();
            // Register for beam blocking events
            if (!_ultracal.AddCallback(ultracalBeam))
                throw new InvalidOperationException("UltracalUI unable to register for beam detectionDlg");

            // Register for events comming out of the source
            UltracalSingleInstanceRouter router = new UltracalSingleInstanceRouter();
            router.UltracalFailure += UltracalFailure;
            router.StatusChanged += StatusChanged;
            _ultracalNotifier = trunk.GetInterfaceX(DataSourceInterfaces.ULTRACAL_CLIENT.ToString()) as IUltracalNotification;

            // Here EventRefresh is called before AddCallback, so the router receives the current
            // state before it is registered as a callback.
            _ultracalNotifier.EventRefresh(router);
            if (!_ultracalNotifier.AddCallback(router))
                throw new InvalidOperationException("UltracalUI unable to register for needed events");

            var routeFB = new FrameBufferRouter();
            // Only UltracalAvailable is handled, and it only enables the apply checkbox; nothing
            // in this class disables it again.
            routeFB.UltracalAvailable += FBRouter_UltracalAvailable;//ultracal enabled
            if (!_trunk.AddCallback(routeFB))
                throw new InvalidOperationException("No data source objects registered the callback for a FBRouter");
            (_trunk.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString()) as ISupportServerChange).EventRefresh(routeFB);

            var routePR = new ProcessorRouter();
            routePR.UltracalChange += UltracalChange;
            if (!_trunk.AddCallback(routePR))
                throw new InvalidOperationException("No data source objects registered the callback for a processorRouter");
            // The refresh delivers the current processor state, so the checkbox starts in sync and
            // _changeInited can be set.
            _trunk.EventRefresh(routePR);

            // Status
            ISourceStartStop _ss = _trunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
            if (_ss == null)
                throw new InvalidOperationException("UltracalUI unable access ISourceStartStop");

            SourceStartStopChangeRouter ssRouter = new SourceStartStopChangeRouter();
            ssRouter.SourceStatusChange += UpdateStatus;
            if (!_ss.AddCallback(ssRouter))
                throw new InvalidOperationException("UltracalUI unable to register for Source start/stop events");
            // Unlike the other registrations, this one has a null check first, because the
            // start/stop interface is used right away.
            _ss.EventRefresh(ssRouter);

            // DO UI init
            RibbonBar.Header = "  " + Properties.Resources.ultracalBtnHeaderBeamGage;

            _applicationInfo = trunk.GetInterface<EvsaLix.Application.IApplicationInfo>(Fenreria.Interfaces.Applications.ApplicationInterfaces.APPLICATION_INFO.ToString());

            CalibrationToolTip.Header = _tipHeader;
            CalibrationToolTipText.Text = _tipText;
            // The initial tooltip shows the cancel-subtraction text, and UltracalChange replaces
            // it once the processor state arrives.
            UpplyUltracalCheckToolTip.Content = _cancelAppTipText;
        }

        private void UltracalChange(Object sender)
        {
            IProcessor proc = sender as IProcessor;

            if (proc == null)
                throw new InvalidOperationException("Expected an IProcessor here");

            // The flag is read on the notifying thread, so the dispatched delegate only touches
            // controls.
            bool ultracalOn = proc.UltracalSubtractionOn;
            Dispatcher.BeginInvoke(DispatcherPriority.Send, (ThreadStart)delegate
            {
                ApplyUltracal.IsChecked = ultracalOn;

                // When subtraction is on, the tooltip offers to cancel it; when it is off, the
                // tooltip offers to apply it.
                if (ultracalOn)
                {
                    UpplyUltracalCheckToolTip.Header = Properties.Resources.ultracalBtnHeaderCancel;
                    UpplyUltracalCheckToolTip.Content = _cancelAppTipText;
                }
                else
                {
                    UpplyUltracalCheckToolTip.Header = Properties.Resources.applyTipHeader;
                    UpplyUltracalCheckToolTip.Content = _applyTipText;
                }

                _changeInited.Set();
            });
        }

        private void FBRouter_UltracalAvailable(Object sender)
        {
            // Send priority runs this ahead of pending Render-priority updates.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, (ThreadStart)delegate{ApplyUltracal.IsEnabled = true;});
        }

        /// <summary>
        /// Ultracal status is changing.
        /// </summary>
        private void StatusChanged(Object sender)
        {
            IUltracalNotification ultra = sender as IUltracalNotification;
            if (ultra == null)
            {
                throw new ArgumentException("expected an IUltracalNotification");
            }
            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
            {
                // The image and tooltip are reset to the idle state first, then overridden while a
                // run is in progress, so the end of a run restores them.
                UltracalBtn.Image = FindResource("UltracalImage");
                CalibrationToolTip.Header = _tipHeader;
                CalibrationToolTipText.Text = _tipText;
                if (ultra.UltracalInProcess)
                {
                    UltracalBtn.Image = FindResource("CancelUltracalImage");
                    CalibrationToolTip.Header = _cancelTipHeader;
                    CalibrationToolTipText.Text = _cancelTipText;
                }
                else
                {
                    // The SNR is read from the stored notifier when the delegate runs, not from
                    // the sender.
                    double snrvalue = _ultracalNotifier.SNR;
                    int snr = (int)snrvalue;
                    // The cast truncates toward zero, and one is added when the fraction is at
                    // least 0.5. For example, 23.6 gives 23 plus 1, which is 24; 23.4 stays 23;
                    // 0.4 becomes 0.
                    if ((snrvalue - snr) >= 0.5) snr++;
                    // A rounded SNR of zero hides the label, so no value appears until a run
                    // yields a non-zero ratio.
                    if (snr == 0)
                    {
                        SNR_value.Content = snr.ToString() + "00 dB";
                        SNR_value.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        SNR_value.Content = snr.ToString() + " dB";
                        SNR_value.Visibility = Visibility.Visible;
                    }
                    _statusPrintingUpdate.Set();
                }
            });
        }

        private void UltracalFailure(Object sender)
        {
            // The sender is ignored. Every failure shows the same camera-limits message as an
            // informational error.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
            {
                Exception ex = new UltracalException(FormattedString(Properties.Resources.ultracalExceptionCameraLimits));
                ErrorDisplay.DisplayError(ErrorCriticality.Information, ex, ErrorMessage.Ultracal);
            });
        }

        private string FormattedString(string msg)
        {
            // This turns literal backslash-n and backslash-t pairs from the resource text into
            // real newline and tab characters. For example, a backslash-n between "a" and "b"
            // becomes "a", a line break, then "b".
            string message = msg.Replace("\\n", "\n");
            return message.Replace("\\t", "\t");
        }

        private void Ultracal_Click(object sender, RoutedEventArgs e)
        {
            // The toggle runs on a separate, timestamp-named thread instead of the UI thread.
            Thread t = new Thread((ThreadStart)delegate
            {
                _ultracal.ToggleStart();
            });
            t.Name = "UltracalUI::Ultracal_Click() " + DateTime.Now.ToString("o");
            t.Start();
        }

        /// <summary>
        /// Callback routine for knowing when to update the source's status
        /// </summary>
        /// <param name="sender">Expect this to be an ISourceStartStop</param>
        public void UpdateStatus(Object sender)
        {
            // The sender is cast inside the dispatched delegate, and no event is set here, so
            // InitializeDone does not wait for the source status. Printing disables the whole
            // ribbon bar.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, (ThreadStart)delegate
            {
                //Sender is the camera source.
                ISourceStartStop info = sender as ISourceStartStop;
                DataSourceStatus _sourcestatus = info.Status;
                IsEnabled = (_sourcestatus == DataSourceStatus.Printing) ? false : true;
            }
            );
        }

        /// <summary>
        /// Gets the interface string that says how this item should be persisted
        /// </summary>
        public string VisibilityPersistenceString
        {
            get { return DataSourcePrivileges.ULTRACAL_PRIVILEGE.ToString(); }
        }


        void ApplyUltracal_Click(object sender, RoutedEventArgs e)
        {
            // This reads and writes the processor flag, and each access to Processor looks up the
            // interface again. IsChecked is also set by UltracalChange from the processor's value.
            Processor.UltracalSubtractionOn = !Processor.UltracalSubtractionOn;
        }

        private IProcessor Processor
        {
            // The interface is fetched from the trunk on every access rather than cached.
            get { return _trunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString()) as IProcessor; }
        }

        public void InitializeDone()
        {
            // Each wait is capped at 10000 ms, and the results are ignored, so initialization
            // continues even if a callback never fired.
            _changeInited.WaitOne(10000);
            _statusPrintingUpdate.WaitOne(10000);
        }

        void UpdateWhatsThisBookmark()
        {
            SetValue(Fenreria.Controls.AttachedProperties.WhatsThisBookmark, "SourceCalibrate");
        }
    }
}
