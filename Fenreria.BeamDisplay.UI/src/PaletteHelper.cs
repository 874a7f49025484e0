using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace Fenreria.BeamDisplay.UI
{
    internal static class PaletteHelper
    {
        public static DrawingImage GetPaletteImage(Color[] pal, PaletteLayout layout, bool includeTopAndBottom)
        {
            DrawingGroup dGroup = new DrawingGroup();
            // i starts at 1 and is advanced for skipped entries too, so each colour keeps a fixed
            // position in the strip whether or not the end colours are drawn.
            int i = 1;
            foreach (Color color in pal)
            {
                if (!includeTopAndBottom)
                {
                    // When the ends are excluded, the first and last palette entries are skipped.
                    if (i == 1 || //Leave out 'No Color' (index 0)
                        i == pal.Length) //Leave out 'Every Color Unique' (7FFF)
                    {
                        i++;
                        continue;
                    }
                }

                // Alpha is forced to 255, so palette transparency never shows in the strip.
                Color tempColor = new Color();
                tempColor.A = 255;
                tempColor.R = color.R;
                tempColor.G = color.G;
                tempColor.B = color.B;

                Brush b = new SolidColorBrush(tempColor);
                // Each colour is drawn as a 16-unit line 1 unit thick. Horizontal strips use x =
                // i, and vertical strips use y = i - 1; for example, the third entry is drawn at y
                // = 2.
                Geometry g = Geometry.Parse(layout == PaletteLayout.Horizontal ? "M " + i + ",0 " + i + ",16" : "M 0," + (i - 1) + " 16," + (i - 1));
                GeometryDrawing gd = new GeometryDrawing(b, new Pen(b, 1), g);
                i++;
                dGroup.Children.Add(gd);
            }

            DrawingImage i2 = new DrawingImage(dGroup);
            // Freezing makes the image usable from threads other than the one that built it.
            i2.Freeze();

            return i2;
        }

        public static Task<DrawingImage> GetPaletteImageAsync(Color[] pal, PaletteLayout layout, bool includeTopAndBottom)
        {
            return DispatcherTaskScheduler.Run(() => GetPaletteImage(pal, layout, includeTopAndBottom));
        }

        /// <summary>
        /// Gets the color from a given DrawingImage object based on the percentage of the image that should correspond to that color
        /// </summary>
        /// <param name="img">The image</param>
        /// <param name="percentOfColorRange">The percent (0.00% - 100.00%) that denotes the color currently over the image measured from top to bottom.</param>
        /// <returns>The color of the image relative to the percent.</returns>
        public static Color GetColorFromDrawingImage(DrawingImage img, double percentOfColorRange)
        {
            Color retVal = new Color();
            DrawingGroup dGroup = img.Drawing as DrawingGroup;
            if (dGroup != null)
            {
                // The percentage is treated as a 0–1 fraction of the number of drawn lines. For
                // example, 0.5 with 254 children gives y = 127. At x = 1, only vertical-layout
                // lines are hit.
                Point testPt = new Point(1, (int)(percentOfColorRange * dGroup.Children.Count));
                foreach (GeometryDrawing gd in dGroup.Children.OfType<GeometryDrawing>())
                {
                    if (gd.Geometry.Bounds.Contains(testPt))
                    {
                        retVal = (Color)gd.Pen.Brush.GetValue(SolidColorBrush.ColorProperty);
                        break;
                    }
                }
            }
            // If nothing is hit, or the drawing is not a DrawingGroup, the default Color, with all
            // channels zero, is returned.
            return retVal;
        }
    }

}
