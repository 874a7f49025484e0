using System;
using System.Windows.Media.Imaging;
using System.Linq;

namespace Fenreria.Shared.UI
{
    /// <summary>
    /// Helper class for extracting images from .ico files
    /// </summary>
    public static class IconExtractor
    {
        /// <summary>
        /// Select the icon from an .ico file based on desired width
        /// </summary>
        /// <param name="imageSource">URI to .ico resource</param>
        /// <param name="width">Width of the icon to load</param>
        public static BitmapFrame GetIconBySize(Uri imageSource, int width)
        {
            if (imageSource == null)
            {
                return null;
            }

            var decoder = BitmapDecoder.Create(imageSource,
                                               BitmapCreateOptions.DelayCreation,
                                               BitmapCacheOption.Default);

            // Prefers a frame whose width equals the requested width exactly.
            BitmapFrame icon = decoder.Frames.FirstOrDefault(f => Math.Abs(f.Width - width) < Double.Epsilon);
            if (icon == null)
            {
                // If no frame matches, falls back to the narrowest frame. An icon with no frames
                // makes First throw.
                icon = decoder.Frames.OrderBy(f => f.Width).First();
            }

            return icon;
        }
    }
}
