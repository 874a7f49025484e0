/*
 * Shows an icon and tooltip for the processor's current compression axis. The constructor sets up
 * two lazily resolved image resources, looks up the processor through the trunk, and registers a
 * router whose compression-axis and offset-angle events both go to one handler, then calls
 * EventRefresh on that router. The handler reads the axis from the sender and queues the image,
 * tooltip and visibility update on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Extensions;
namespace Fenreria.Capture.UI
{
    /// <summary>
    /// Interaction logic for CompressionAxisStatus.xaml
    /// </summary>
    public partial class CompressionAxisStatus : UserControl
    {
        private readonly Lazy<ImageSource> _xAxisImage;
        private readonly Lazy<ImageSource> _yAxisImage;

        public CompressionAxisStatus(ICoreLogicTrunk dataSourceTrunk)
        {
            InitializeComponent();

            // TryFindResource returns null for a missing key and the cast then gives null, so
            // Value yields a null Source instead of throwing; the lookup is deferred until an axis
            // first needs it.
            _xAxisImage = new Lazy<ImageSource>(() => (TryFindResource("XAxis") as Image)?.Source);
            _yAxisImage = new Lazy<ImageSource>(() => (TryFindResource("YAxis") as Image)?.Source);

            var proc =  (ISupportServerChange)dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.PROCESSOR.ToString());
            if (proc == null) { throw new InvalidOperationException("Unable to get the processor for axis change events"); }
#pragma warning disable 618
            var evtRouter = new ProcessorRouter();
            evtRouter.CompressionAxisChange += CompressionAxisChange;
            // Offset-angle changes rerun the same handler, which simply rereads the axis.
            evtRouter.OffsetAngleChange += CompressionAxisChange;

            if (!proc.AddCallback(evtRouter))
            {
                throw new InvalidOperationException("Unable to register for axis change events");
            }
            proc.EventRefresh(evtRouter);
        }

        void CompressionAxisChange(Object sender)
        {
            var processor = sender as IProcessor;
            // Events whose sender is not an IProcessor are ignored.
            if (processor == null) { return; }

            // The axis is read on the event's thread before marshalling, so the UI update works
            // from this snapshot.
            var axis = processor.CompressAxis;

            UserInterfaceTask.OnMain.Invoke(() =>
            {
                switch (axis)
                {
                    case CompressionAxis.X:
                        AxisImage.Source = _xAxisImage.Value;
                        CompressionAxisTip.Content = Properties.Resources.xAxisCompressed;
                        AxisImage.Visibility = Visibility.Visible;
                        break;
                    case CompressionAxis.Y:
                        AxisImage.Source = _yAxisImage.Value;
                        CompressionAxisTip.Content = Properties.Resources.yAxisCompressed;
                        AxisImage.Visibility = Visibility.Visible;
                        break;
                    // Any axis other than X or Y hides the image, and the tooltip keeps its last
                    // text.
                    default:
                        AxisImage.Visibility = Visibility.Collapsed;
                        break;
                }
            });
        }
    }
}
