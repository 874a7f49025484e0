/*
 * Shows an icon and tooltip telling whether blooming correction was applied to the frames passing
 * through. The control registers itself with the frame computer manager so that ReceiveFrame is
 * called for frames; it reads the BloomingCorrected metadata and swaps the icon and tip text on
 * the UI thread. Separately, a source-select callback re-checks on the dispatcher whether the
 * point spread coordinator supports blooming correction, and collapses or shows the icon to match.
 * The constructor needs the source-select interface and throws without it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using System.Windows;
using EvsaLix.Extensions;

namespace Fenreria.Capture.UI
{
    /// <summary>
    /// Interaction logic for BloomingCorrectionStatus.xaml
    /// </summary>
    public partial class BloomingCorrectionStatus : IFrameComputer, IUniqueKey
    {
        /// <summary>
        /// Per-instance GUID string returned by UniqueKey, so each control has its own key.
        /// </summary>
        string _uniqueID = Guid.NewGuid().ToString();

        readonly ICoreLogicTrunk _trunk;
        IPointSpreadCoordinator _psCoordinator;

        /// <summary>
        /// Icons are looked up in resources on first use, not in the constructor; if the resource
        /// is missing or is not an Image, Value is null and the image shows nothing.
        /// </summary>
        readonly Lazy<ImageSource> _doneImage;
        readonly Lazy<ImageSource> _offImage;

        #region factory
        public BloomingCorrectionStatus(ICoreLogicTrunk dataSourceTrunk)
        {
            InitializeComponent();
            _trunk = dataSourceTrunk;

            // Local members
            _psCoordinator = dataSourceTrunk.GetInterface<IPointSpreadCoordinator>(DataSourceInterfaces.POINT_SPREAD_COORDINATOR.ToString());

            _doneImage = new Lazy<ImageSource>(() => (TryFindResource("Done") as Image)?.Source);
            _offImage = new Lazy<ImageSource>(() => (TryFindResource("Off") as Image)?.Source);

            // Local Events
            _ssc = dataSourceTrunk.GetInterface<ISourceSelectConnect>(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString());
            // Construction stops here when the interface is missing, because the change router
            // below is registered on it.
            if (_ssc == null)
            {
                throw new Exception("Unable to load SourceSelectConnect");
            }

            _dsChangeRouter = new DataSourceChangeRouter();
            _dsChangeRouter.DSChanged += DataSourceChanged;
            _ssc.AddCallback(_dsChangeRouter);

            // Initialize
            BloomingCorrectionSupported();

            // Register as a frame computer
            RegisterAsFrameComputer();
        }
        #endregion factory

        #region IFrameComputer Members
        public FrameComputingPriority ComputingPriority { get; } = FrameComputingPriority.DISPLAY;

        public void ReceiveFrame(IFrame frame)
        {
            // Frames without metadata are ignored and leave the icon as it was.
            if (!(frame is IFrameMetadata imageFrame))
                return;

            ProcessingStatus bloomingCorrection = imageFrame.GetMetadata<ProcessingStatus>(FrameMetadataKeys.BloomingCorrected);
            
            // WPF controls can only be touched on the UI thread, so the update is marshalled
            // there.
            UserInterfaceTask.OnMain.Invoke(() =>
            {
                // ReceiveFrame only ever makes the icon visible; hiding it is left to
                // BloomingCorrectionSupported.
                if (bloomingCorrection == ProcessingStatus.Done)
                    BloomingCorrectionStatusImage.Visibility = Visibility.Visible;

                if (bloomingCorrection == ProcessingStatus.Done)
                {
                    BloomingCorrectionStatusImage.Source = _doneImage.Value;
                    BloomingCorrectionStatusTip.Content = Properties.Resources.bloomingCorrectionStatusTipDone;
                }
                else
                {
                    BloomingCorrectionStatusImage.Source = _offImage.Value;
                    BloomingCorrectionStatusTip.Content = Properties.Resources.bloomingCorrectionStatusTipNotDone;
                }
            });
        }

        public void ComputeFrame()
        {
            // not required
        }
        #endregion IFrameComputer Members

        #region helpers

        private void RegisterAsFrameComputer()
        {
            // If no frame computer manager is available, the control stays unregistered and
            // receives no frames.
            if (!(_trunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) is IManageFrameComputers manageIFC))
            {
                return;
            }

            manageIFC.AddFrameComputer(this);
        }

        #endregion helpers

        // DataSource Change Interest, Router, Event, and Callback
        private DataSourceChangeRouter _dsChangeRouter;
        private ISourceSelectConnect _ssc;

        #region DataSource changes
        private void DataSourceChanged(object sender)
        {
            if (!(sender is ISourceSelectConnect))
                return;

            // The support check touches a control, so it is queued on this control's dispatcher
            // instead of running on the caller's thread.
            Dispatcher.BeginInvoke(BloomingCorrectionSupported);
        }


        void BloomingCorrectionSupported()
        {
            BloomingCorrectionStatusImage.Visibility = !_psCoordinator.BloomingCorrectionIsSupported ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion DataSource changes

        public string UniqueKey => _uniqueID;
    }
}
