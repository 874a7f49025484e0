using System.IO;
using System.Windows.Media.Imaging;

namespace Fenreria.UI.Client
{
    public static class BitmapSourceExtensions
    {
        /// <summary>
        /// Writes the bitmap to the file as a TIFF image.
        /// </summary>
        public static void SaveAsTiff(this BitmapSource bitmap, string filePath)
        {
            var encoder = new TiffBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(filePath))
            {
                encoder.Save(stream);
            }
        }
    }
}
