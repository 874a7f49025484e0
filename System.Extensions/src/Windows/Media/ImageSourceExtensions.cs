/*
 * Converts a WPF ImageSource into a 32×32 System.Drawing icon. The image is laid out in an Image
 * element, rendered at 96 DPI into a premultiplied bitmap, and encoded as BMP in memory. The BMP
 * is then loaded as a GDI+ bitmap and turned into an HICON, and an owning copy of the icon is
 * returned.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;

namespace System.Windows.Media
{
    public static class ImageSourceExtensions
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);
        public static System.Drawing.Icon ToIcon(this ImageSource imageSource)
        {
            if (imageSource == null)
            {
                // A null input gives a null icon rather than an exception.
                return null;
            }

            Image image = new Image { Source = imageSource };
            // Arranging without a prior Measure forces a 32×32 layout box. The Image's default
            // Uniform stretch fits the source into that box while keeping its aspect ratio.
            image.Arrange(new Rect(0, 0, 32, 32));
            image.UpdateLayout();

            var renderTargetBitmap = new RenderTargetBitmap(32, 32, 96, 96, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(image);

            BmpBitmapEncoder bitmapEncoder = new BmpBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The BMP bytes are how the WPF pixels reach the GDI+ Bitmap constructor below.
                bitmapEncoder.Save(memoryStream);

                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(memoryStream))
                {
                    // FromHandle does not take ownership of the HICON, so an owning copy is returned
                    // and the original handle is destroyed here.
                    IntPtr hIcon = bitmap.GetHicon();
                    try
                    {
                        using (System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(hIcon))
                        {
                            return (System.Drawing.Icon)icon.Clone();
                        }
                    }
                    finally
                    {
                        // This runs after Clone has made the returned copy, so destroying the
                        // handle does not affect the caller's icon.
                        DestroyIcon(hIcon);
                    }
                }
            }
        }
    }
}
