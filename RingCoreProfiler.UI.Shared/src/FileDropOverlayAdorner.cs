using System.Globalization;
using System.Windows;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;

namespace RingCoreProfiler.UI.Shared
{
    /// <summary>
    /// Shown over the window while a file that can be opened is dragged over it: the window dimmed, with a note.
    /// </summary>
    public class FileDropOverlayAdorner : DropTargetAdorner
    {
        public FileDropOverlayAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var bounds = new Rect(AdornedElement.RenderSize);
            drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF)), new Pen(Brushes.Gray, 2), bounds);
            var text = new FormattedText("Drop the file to open it", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 20, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            drawingContext.DrawText(text, new Point((bounds.Width - text.Width) / 2, (bounds.Height - text.Height) / 2));
        }
    }
}
