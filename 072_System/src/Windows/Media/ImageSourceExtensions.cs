using System.IO;
using System.Windows.Media.Imaging;
using Image = System.Windows.Controls.Image;

namespace System.Windows.Media
{
    public static class ImageSourceExtensions
    {
        public static System.Drawing.Icon ToIcon(this ImageSource imageSource)
        {
            if (imageSource == null)
            {
                return null;
            }

            Image image = new Image { Source = imageSource };
            // A detached Image must be arranged and laid out before it can render.
            image.Arrange(new Rect(0, 0, 32, 32));
            image.UpdateLayout();

            // The output is fixed at 32x32 at 96 DPI, whatever the source size is.
            var renderTargetBitmap = new RenderTargetBitmap(32, 32, 96, 96, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(image);

            BmpBitmapEncoder bitmapEncoder = new BmpBitmapEncoder();
            bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            MemoryStream memoryStream = new MemoryStream();
            bitmapEncoder.Save(memoryStream);

            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(memoryStream);
            // FromHandle does not take ownership of the HICON, and the bitmap and stream are never
            // disposed here.
            return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
        }
    }
}
