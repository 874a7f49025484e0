/*
 * Status icon and tooltip that show whether reference subtraction was applied to each frame this
 * control receives. The constructor resolves its three images lazily from resources and registers
 * itself with the trunk's frame computer manager at display priority. Each ReceiveFrame call then
 * moves to the main thread and picks an image and tooltip text from the frame's
 * ReferenceSubtracted status. ComputeFrame does nothing, so all the work happens in ReceiveFrame.
 */
using EvsaLix.Extensions;

using DevComponents.WpfRibbon;

using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

using System;
using System.Windows.Controls;

namespace Fenreria.Capture.UI
{
    public partial class ReferenceStatus : UserControl, IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey
    {
        /// <summary>
        /// Used only to find the frame computer manager when the control registers itself.
        /// </summary>
        private readonly ICoreLogicTrunk _trunk;

        /// <summary>
        /// Lazy so that each resource lookup happens on first use, after InitializeComponent. If
        /// the resource is missing or is not an Image, Value is null and the icon is cleared.
        /// </summary>
        private readonly Lazy<System.Windows.Media.ImageSource> _doneImage;
        private readonly Lazy<System.Windows.Media.ImageSource> _notDoneImage;
        private readonly Lazy<System.Windows.Media.ImageSource> _offImage;

        /// <summary>
        /// A new GUID for each instance, so every control has a distinct key.
        /// </summary>
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public ReferenceStatus(ICoreLogicTrunk dataSourceTrunk)
        {
            InitializeComponent();

            _trunk = dataSourceTrunk;

            _doneImage = new Lazy<System.Windows.Media.ImageSource>(() => { return (TryFindResource("Done") as System.Windows.Controls.Image)?.Source; });
            _offImage = new Lazy<System.Windows.Media.ImageSource>(() => { return (TryFindResource("Off") as System.Windows.Controls.Image)?.Source; });
            _notDoneImage = new Lazy<System.Windows.Media.ImageSource>(() => { return (TryFindResource("NotDone") as System.Windows.Controls.Image)?.Source; });

            // If the trunk returns no IManageFrameComputers, the null-conditional call does
            // nothing and this control never receives frames.
            RegisterAsFrameComputer();
        }

        /// <summary>
        /// Tells the frame computer manager that this consumer is for display.
        /// </summary>
        public FrameComputingPriority ComputingPriority { get { return FrameComputingPriority.DISPLAY; } }

        /// <summary>
        /// The frame's status is read inside the main-thread delegate. NotOn shows the off image
        /// and Done shows the done image, and both return early. Every other status shows the
        /// not-done image, with a tooltip chosen by its reason. A status not listed in the switch
        /// keeps the previous tooltip text.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            UserInterfaceTask.OnMain.Invoke(() =>
            {
                var referenceStatus = frame.ReferenceSubtracted;
                if (referenceStatus == ProcessingStatus.NotOn)
                {
                    ReferenceStatusImage.Source = _offImage.Value;
                    ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentNotOn;
                    return;
                }
                if (referenceStatus == ProcessingStatus.Done)
                {
                    ReferenceStatusImage.Source = _doneImage.Value;
                    ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentDone;
                    return;
                }
                ReferenceStatusImage.Source = _notDoneImage.Value;
                switch (referenceStatus)
                {
                    case ProcessingStatus.NotDoneAutoX:
                        ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentNotDoneAutoX;
                        break;
                    case ProcessingStatus.NotDoneBinning:
                        ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentNotDoneBinning;
                        break;
                    case ProcessingStatus.NotDoneBitEncoding:
                        ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentNotDoneBitEncoding;
                        break;
                    case ProcessingStatus.NotDoneBitsPerPixel:
                        ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentNotDoneBitsPerPixel;
                        break;
                    case ProcessingStatus.NotDoneBlackLevel:
                        ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentNotDoneBlackLevel;
                        break;
                    case ProcessingStatus.NotDoneExposure:
                        ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentNotDoneExposure;
                        break;
                    case ProcessingStatus.NotDoneGain:
                        ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentNotDoneGain;
                        break;
                    case ProcessingStatus.NotDoneLocation:
                        ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentNotDoneLocation;
                        break;
                    case ProcessingStatus.NotDoneSize:
                        ReferenceStatusTip.Content = Properties.Resources.referenceStatusTipContentNotDoneSize;
                        break;
                }
            });
        }

        /// <summary>
        /// Left empty because this control only reacts to frames pushed to ReceiveFrame.
        /// </summary>
        public void ComputeFrame()
        {
        }

        private void RegisterAsFrameComputer()
        {
            (_trunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers)?.AddFrameComputer(this);
        }
    }
}
