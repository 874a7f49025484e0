/*
 * A status indicator that shows either auto-X or ultracal state as an image and a tooltip, updated
 * from each frame it receives. Once the constructor registers it with the frame-computer manager
 * from the trunk, frames arrive through ReceiveFrame. That method picks one of two indicator
 * methods. Each one moves its UI work onto the main thread through UserInterfaceTask and reads
 * images from lazily loaded resources. No state is kept between frames beyond the current image
 * and tooltip.
 */
using EvsaLix.Extensions;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using FenreriaCaptureUI = Fenreria.Capture.UI.Properties.Resources;

namespace Fenreria.Capture.UI
{
    public partial class UltracalStatus : IServerChange, IUniqueKey, IFrameComputer
    {
        public string UniqueKey { get; } = Guid.NewGuid().ToString();
        private readonly ICoreLogicTrunk _trunk;
        /// <summary>
        /// Each image is looked up on first use rather than in the constructor. If the resource is
        /// missing or is not an Image, Value is null and the indicator shows no image.
        /// </summary>
        private readonly Lazy<ImageSource?> _autoXAdjustingImage;
        private readonly Lazy<ImageSource?> _autoXGoodImage;
        private readonly Lazy<ImageSource?> _ultracalDoneImage;
        private readonly Lazy<ImageSource?> _ultracalNotDoneImage;
        private readonly Lazy<ImageSource?> _ultracalOffImage;

        public UltracalStatus(ICoreLogicTrunk dataSourceTrunk)
        {
            InitializeComponent();
            _trunk = dataSourceTrunk;
            _ultracalDoneImage = new Lazy<ImageSource?>(() => (TryFindResource("Done") as Image)?.Source);
            _ultracalOffImage = new Lazy<ImageSource?>(() => (TryFindResource("Off") as Image)?.Source);
            _ultracalNotDoneImage = new Lazy<ImageSource?>(() => (TryFindResource("NotDone") as Image)?.Source);
            _autoXGoodImage = new Lazy<ImageSource?>(() => (TryFindResource("AutoXGood") as Image)?.Source);
            _autoXAdjustingImage = new Lazy<ImageSource?>(() => (TryFindResource("AutoXAdjusting") as Image)?.Source);
            // Registration runs last, after every field is assigned, because frames can arrive as
            // soon as the manager knows about this instance.
            RegisterAsFrameComputer();
        }

        public FrameComputingPriority ComputingPriority => FrameComputingPriority.DISPLAY;

        public void ReceiveFrame(IFrame frame)
        {
            // Auto-X takes precedence: the ultracal state is shown only while auto-X is NotOn, so
            // a frame with auto-X Done and ultracal Done shows the auto-X indicator.
            if (frame.AutoX == ProcessingStatus.NotOn)
            {
                DoUltracalIndicator(frame.Ultracaled);
            }
            else
            {
                DoAutoXIndicator(frame.AutoX);
            }
        }

        /// <summary>
        /// Required by IFrameComputer. All work for this indicator happens in ReceiveFrame.
        /// </summary>
        public void ComputeFrame()
        {
            // Nothing to do
        }

        private void DoAutoXIndicator(ProcessingStatus status)
        {
            // The frame may be delivered off the UI thread, so the image, tooltip and attached
            // property are set inside the main-thread delegate.
            UserInterfaceTask.OnMain.Invoke(() =>
            {
                // Points the context help at the auto-X topic, replacing any ultracal bookmark set
                // earlier by DoUltracalIndicator.
                SetValue(AttachedProperties.WhatsThisBookmark, "StatusAutoX");
                if (status == ProcessingStatus.Done)
                {
                    UltracalStatusImage.Source = _autoXGoodImage.Value;
                    UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipContentAutoXSuccess;
                }
                else
                {
                    // Every status other than Done shares the adjusting image. Only the tooltip
                    // text tells the NotDone causes apart, and any unlisted status falls to the
                    // generic adjusting text.
                    UltracalStatusImage.Source = _autoXAdjustingImage.Value;
                    switch (status)
                    {
                        case ProcessingStatus.NotDone:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDone;
                            break;
                        case ProcessingStatus.NotDoneSize:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneSize;
                            break;
                        case ProcessingStatus.NotDoneLocation:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneLocation;
                            break;
                        default:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipAdjusting;
                            break;
                    }
                }
            });
        }

        private void DoUltracalIndicator(ProcessingStatus status)
        {
            UserInterfaceTask.OnMain.Invoke(() => 
            {
                // Points the context help at the ultracal topic, replacing any auto-X bookmark set
                // earlier.
                SetValue(AttachedProperties.WhatsThisBookmark, "StatusUltracal");
                if (status == ProcessingStatus.NotOn)
                {
                    UltracalStatusImage.Source = _ultracalOffImage.Value;
                    UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotOn;
                }
                else if (status == ProcessingStatus.Done)
                {
                    UltracalStatusImage.Source = _ultracalDoneImage.Value;
                    UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipDone;
                }
                else
                {
                    // Any status that is neither NotOn nor Done gets the not-done image, and the
                    // switch then picks the tooltip for the specific cause.
                    UltracalStatusImage.Source = _ultracalNotDoneImage.Value;
                    // This switch has no default. A status not listed here, such as plain NotDone,
                    // changes the image but leaves the tooltip text from the previous frame in
                    // place.
                    switch (status)
                    {
                        case ProcessingStatus.NotDoneAutoX:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneAutoXFail;
                            break;
                        case ProcessingStatus.NotDoneBinning:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneBinningFail;
                            break;
                        case ProcessingStatus.NotDoneBitEncoding:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneBitEncodingFail;
                            break;
                        case ProcessingStatus.NotDoneBitsPerPixel:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneBitsPerPixelFail;
                            break;
                        case ProcessingStatus.NotDoneFrameRate:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneFrameRateFail;
                            break;
                        case ProcessingStatus.NotDoneBlackLevel:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneBlackLevelFail;
                            break;
                        case ProcessingStatus.NotDoneExposure:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneExposureFail;
                            break;
                        case ProcessingStatus.NotDoneGain:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneGainFail;
                            break;
                        case ProcessingStatus.NotDoneLocation:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneLocationFail;
                            break;
                        case ProcessingStatus.NotDoneSize:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneSizeFail;
                            break;
                        case ProcessingStatus.NotDoneLens:
                            UltracalStatusTip.Content = FenreriaCaptureUI.ultracalStatusTipNotDoneLenseFail;
                            break;
                    }
                }
            });
        }

        private void RegisterAsFrameComputer()
        {
            // The manager is looked up by the enum member's name as a string. If the trunk returns
            // nothing or an object that does not implement IManageFrameComputers, registration is
            // skipped without error, and this control never receives frames.
            if (_trunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) is IManageFrameComputers frameComputer)
            {
                frameComputer.AddFrameComputer(this);
            }
        }
    }
}
