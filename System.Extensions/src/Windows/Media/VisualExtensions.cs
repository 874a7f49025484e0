/*
 * Renders a WPF Visual into a bitmap at a chosen DPI. The visual is painted with a VisualBrush
 * onto a DrawingVisual, optionally over a solid background, and that drawing is rendered into a
 * RenderTargetBitmap. The RenderActualSize overloads take the size from an element's ActualWidth
 * and ActualHeight, and every overload ends in the Render overload that takes a background color.
 */
namespace System.Windows.Media
{
    public static class VisualExtensions
    {
        /// <summary>
        /// WPF's device-independent unit equals one pixel at 96 DPI, which is why this value maps
        /// units to pixels.
        /// </summary>
        private const double DEFAULT_DPI = 96;

        public static Imaging.BitmapSource Render(this Visual visual, int width, int height, Nullable<double> dpi = DEFAULT_DPI)
        {
            return Render(visual, width, height, Colors.Transparent, dpi);
        }

        public static Imaging.BitmapSource Render(this Visual visual, int width, int height, Color backgroundColor, Nullable<double> dpi = DEFAULT_DPI)
        {
            // A zero size returns null instead of an empty bitmap. This also covers an element
            // that has not been laid out yet, whose actual size is 0.
            if (width == 0 || height == 0)
            {
                return null;
            }

            double sourceDpiX = DEFAULT_DPI;
            double sourceDpiY = DEFAULT_DPI;

            var source = PresentationSource.FromVisual(visual);
            if (source?.CompositionTarget != null)
            {
                sourceDpiX = DEFAULT_DPI*source.CompositionTarget.TransformToDevice.M11;
                sourceDpiY = DEFAULT_DPI*source.CompositionTarget.TransformToDevice.M22;
            }

            // A null dpi means 96, which makes the pixel size equal the requested size.
            var targetDpi = dpi ?? DEFAULT_DPI;
            // For example, width 300 with target 144 DPI gives 300*144/96=450
            // pixels. The result is truncated by the later cast.
            var scaledWidth = width*targetDpi/DEFAULT_DPI;
            var scaledHeight = height*targetDpi/DEFAULT_DPI;

            var brush = new VisualBrush(visual);
            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                // With a transparent background, no rectangle is drawn, and pixels the visual does
                // not cover stay transparent.
                if (backgroundColor != Colors.Transparent)
                {
                    drawingContext.DrawRectangle(new SolidColorBrush(backgroundColor), null, new Rect(new Point(0, 0), new Point(width, height)));
                }

                // The VisualBrush stretches the visual's bounds over this width×height rectangle
                // in device-independent units.
                drawingContext.DrawRectangle(brush, null, new Rect(new Point(0, 0), new Point(width, height)));
            }

            // Rendering at targetDpi scales the width×height drawing to fill exactly the
            // scaledWidth×scaledHeight pixels.
            var bitmap = new Imaging.RenderTargetBitmap((int) scaledWidth, (int) scaledHeight, targetDpi, targetDpi, PixelFormats.Pbgra32);
            bitmap.Render(drawingVisual);
            return bitmap;
        }

        public static Imaging.BitmapSource RenderActualSize(this FrameworkElement element, Color backgroundColor, Nullable<double> dpi = DEFAULT_DPI)
        {
            // The actual size is truncated, so 100.7 renders at 100 units.
            return Render(element, (int) element.ActualWidth, (int) element.ActualHeight, backgroundColor, dpi);
        }

        public static Imaging.BitmapSource RenderActualSize(this FrameworkElement element, Nullable<double> dpi = DEFAULT_DPI)
        {
            return Render(element, (int) element.ActualWidth, (int) element.ActualHeight, dpi);
        }
    }
}
