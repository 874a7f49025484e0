/*
 * Provides image operations on WPF BitmapSource: pixel-format conversion, flip, rotate, resize,
 * overlay and stitching, plus saving in BMP, GIF, JPEG, PNG and TIFF and reading one TIFF frame.
 * Flip, rotate, resize, overlay and stitch work on WriteableBitmap copies and freeze what they
 * return. Frozen results can be shared across threads, and the inputs are left unchanged. Every
 * save funnels into one of the two generic SaveWithEncoder helpers, one for file paths and one for
 * streams. The WithFormat variants call ConvertToFormat first and then the plain save.
 */
using System.IO;
using Color = System.Windows.Media.Color;
using PixelFormat = System.Windows.Media.PixelFormat;

namespace System.Windows.Media.Imaging
{
    public static class BitmapSourceExtensions
    {
        public static BitmapSource ConvertToFormat(this BitmapSource source, PixelFormat pixelFormat)
        {
            FormatConvertedBitmap convertedBitmap = new FormatConvertedBitmap();
            // Source and DestinationFormat must be set between BeginInit and EndInit, because they
            // cannot change after initialization. Unlike the other transforms here, the result is
            // not frozen.
            convertedBitmap.BeginInit();
            convertedBitmap.Source = source;
            convertedBitmap.DestinationFormat = pixelFormat;
            convertedBitmap.EndInit();

            return convertedBitmap;
        }

        public static BitmapSource FlipHorizontal(this BitmapSource source)
        {
            var bitmap = new WriteableBitmap(source).Flip(WriteableBitmapExtensions.FlipMode.Horizontal);
            bitmap.Freeze();
            return bitmap;
        }

        public static BitmapSource FlipVertical(this BitmapSource source)
        {
            var bitmap = new WriteableBitmap(source).Flip(WriteableBitmapExtensions.FlipMode.Vertical);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// overlayArea is the destination rectangle in source pixels. The whole overlay is blitted
        /// into it with alpha blending and stretched if the sizes differ. For example, a 50×50
        /// overlay into Rect(10,10,100,100) covers 100×100 pixels starting at (10,10).
        /// </summary>
        public static BitmapSource OverlayWith(this BitmapSource source, BitmapSource overlay, Rect overlayArea)
        {
            // These copies are what get drawn on and drawn from, so neither input is modified.
            var source2 = new WriteableBitmap(source);
            var overlay2 = new WriteableBitmap(overlay);
            // Blit takes sizes in pixels, so PixelWidth and PixelHeight are used rather than the
            // device-independent Width and Height.
            source2.Blit(overlayArea, overlay2, new Rect(new Size(overlay.PixelWidth, overlay.PixelHeight)));
            source2.Freeze();
            return source2;
        }

        /// <summary>
        /// frame is a zero-based index into the TIFF's frames, and an index past the last frame
        /// throws. The caller keeps ownership of the stream, which is not closed here.
        /// </summary>
        public static BitmapSource ReadTiffFrame(this Stream stream, int frame)
        {
            var decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            var result = decoder.Frames[frame];
            result.Freeze();
            return result;
        }

        public static BitmapSource Resize(this BitmapSource source, Size size)
        {
            // Both sizes are truncated to whole pixels, so 99.9 becomes 99. The aspect ratio is
            // not preserved unless size preserves it.
            var bitmap = new WriteableBitmap(source).Resize((int) size.Width, (int) size.Height, WriteableBitmapExtensions.Interpolation.Bilinear);
            bitmap.Freeze();
            return bitmap;
        }

        public static BitmapSource Rotate(this BitmapSource source, int angle)
        {
            var bitmap = new WriteableBitmap(source).Rotate(angle);
            bitmap.Freeze();
            return bitmap;
        }

        public static void SaveAsBmp(this BitmapSource source, string filePath)
        {
            // The cast gives the null callback a type, so the compiler can infer T as
            // BmpBitmapEncoder and select the file-path overload.
            SaveWithEncoder(source, filePath, (Action<BmpBitmapEncoder>) null);
        }

        public static void SaveAsBmpWithFormat(this BitmapSource source, PixelFormat pixelFormat, string filePath)
        {
            source.ConvertToFormat(pixelFormat)
                .SaveAsBmp(filePath);
        }

        public static void SaveAsGif(this BitmapSource source, string filePath)
        {
            SaveWithEncoder(source, filePath, (Action<GifBitmapEncoder>) null);
        }

        public static void SaveAsGifWithFormat(this BitmapSource source, PixelFormat pixelFormat, string filePath)
        {
            source.ConvertToFormat(pixelFormat)
                .SaveAsGif(filePath);
        }

        public static void SaveAsJpeg(this BitmapSource source, string filePath)
        {
            SaveWithEncoder(source, filePath, (Action<JpegBitmapEncoder>) null);
        }

        public static void SaveAsJpegWithFormat(this BitmapSource source, PixelFormat pixelFormat, string filePath)
        {
            source.ConvertToFormat(pixelFormat)
                .SaveAsJpeg(filePath);
        }

        public static void SaveAsPng(this BitmapSource source, string filePath)
        {
            SaveWithEncoder(source, filePath, (Action<PngBitmapEncoder>) null);
        }

        public static void SaveAsPngWithFormat(this BitmapSource source, PixelFormat pixelFormat, string filePath)
        {
            source.ConvertToFormat(pixelFormat)
                .SaveAsPng(filePath);
        }

        public static void SaveAsTiff(this BitmapSource source, string filePath)
        {
            SaveWithEncoder(source, filePath, (Action<TiffBitmapEncoder>) null);
        }

        public static void SaveAsTiff(this BitmapSource source, string filePath, TiffCompressOption compression)
        {
            // The lambda sets Compression on the new encoder before the frame is added and the
            // image is written.
            SaveWithEncoder(source, filePath, (TiffBitmapEncoder encoder) => { encoder.Compression = compression; });
        }

        public static void SaveAsTiff(this BitmapSource source, Stream stream)
        {
            SaveWithEncoder(source, stream, (Action<TiffBitmapEncoder>) null);
        }

        public static void SaveAsTiff(this BitmapSource source, Stream stream, TiffCompressOption compression)
        {
            SaveWithEncoder(source, stream, (TiffBitmapEncoder encoder) => { encoder.Compression = compression; });
        }

        public static byte[] SaveAsTiffRaw(this BitmapSource source)
        {
            // TiffCompressOption.Default leaves the choice of compression to the TIFF encoder.
            return source.SaveAsTiffRaw(TiffCompressOption.Default);
        }

        public static byte[] SaveAsTiffRaw(this BitmapSource source, TiffCompressOption compression)
        {
            using (var stream = new MemoryStream())
            {
                source.SaveAsTiff(stream, compression);
                // ToArray copies every written byte regardless of Position, so the stream does not
                // need to be rewound.
                return stream.ToArray();
            }
        }

        public static void SaveAsTiffWithFormat(this BitmapSource source, PixelFormat pixelFormat, string filePath)
        {
            source.ConvertToFormat(pixelFormat)
                .SaveAsTiff(filePath);
        }

        public static void SaveAsTiffWithFormat(this BitmapSource source, PixelFormat pixelFormat, string filePath, TiffCompressOption compression)
        {
            source.ConvertToFormat(pixelFormat)
                .SaveAsTiff(filePath, compression);
        }

        public static void SaveAsTiffWithFormat(this BitmapSource source, PixelFormat pixelFormat, Stream stream)
        {
            source.ConvertToFormat(pixelFormat)
                .SaveAsTiff(stream);
        }

        public static void SaveAsTiffWithFormat(this BitmapSource source, PixelFormat pixelFormat, Stream stream, TiffCompressOption compression)
        {
            source.ConvertToFormat(pixelFormat)
                .SaveAsTiff(stream, compression);
        }

        public static BitmapSource StitchAbove(this BitmapSource source, BitmapSource stitchee, Color? backgroundColor = null)
        {
            // The canvas is as tall as both images together and as wide as the wider one. For
            // example, a 100×50 source and an 80×30 stitchee give 100×80.
            var height = source.PixelHeight + stitchee.PixelHeight;
            var stitchedBitmap = BitmapFactory.New(Math.Max(source.PixelWidth, stitchee.PixelWidth), height);
            var color = backgroundColor ?? Colors.Transparent;

            var sourceWriteable = new WriteableBitmap(source);
            var stitcheeWriteable = new WriteableBitmap(stitchee);

            // The context keeps one lock on the bitmap across Clear and both blits.
            using (var context = stitchedBitmap.GetBitmapContext())
            {
                stitchedBitmap.Clear(color);
                stitchedBitmap.Blit(new Rect(new Size(source.PixelWidth, source.PixelHeight)), sourceWriteable, new Rect(new Size(source.PixelWidth, source.PixelHeight)));
                // The stitchee goes directly under the source at x=0. In the example, the 20×30
                // strip to its right keeps the background color.
                stitchedBitmap.Blit(new Rect(new Point(0, sourceWriteable.PixelHeight), new Size(stitcheeWriteable.PixelWidth, stitcheeWriteable.PixelHeight)), stitcheeWriteable, new Rect(new Size(stitcheeWriteable.PixelWidth, stitcheeWriteable.PixelHeight)));
            }

            stitchedBitmap.Freeze();
            return stitchedBitmap;
        }

        public static BitmapSource StitchLeftOf(this BitmapSource source, BitmapSource stitchee, Color? backgroundColor = null)
        {
            // For example, a 100×50 source and an 80×30 stitchee give a 180×50 canvas.
            var width = source.PixelWidth + stitchee.PixelWidth;
            var height = Math.Max(source.PixelHeight, stitchee.PixelHeight);
            var stitchedBitmap = BitmapFactory.New(width, height);
            var color = backgroundColor ?? Colors.Transparent;

            var sourceWriteable = new WriteableBitmap(source);
            var stitcheeWriteable = new WriteableBitmap(stitchee);

            using (var context = stitchedBitmap.GetBitmapContext())
            {
                stitchedBitmap.Clear(color);
                stitchedBitmap.Blit(new Rect(new Size(source.PixelWidth, source.PixelHeight)), sourceWriteable, new Rect(new Size(source.PixelWidth, source.PixelHeight)));
                // The stitchee starts at the source's right edge, at y=0. In the example, the
                // 80×20 area under it keeps the background color.
                stitchedBitmap.Blit(new Rect(new Point(sourceWriteable.PixelWidth, 0), new Size(stitcheeWriteable.PixelWidth, stitcheeWriteable.PixelHeight)), stitcheeWriteable, new Rect(new Size(stitcheeWriteable.PixelWidth, stitcheeWriteable.PixelHeight)));
            }

            stitchedBitmap.Freeze();
            return stitchedBitmap;
        }

        public static System.Drawing.Bitmap ToBitmap(this BitmapSource source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // BitmapSource is tied to its dispatcher's thread, so off that thread the conversion
            // runs synchronously through Dispatcher.Invoke. A frozen source has no dispatcher and
            // passes CheckAccess, so it converts on the calling thread.
            return source.CheckAccess() == false ? source.Dispatcher.Invoke(() => ConvertToBitmap(source)) : ConvertToBitmap(source);
        }

        private static System.Drawing.Bitmap ConvertToBitmap(BitmapSource source)
        {
            // The target is PArgb 32 bpp. CopyPixels does not convert formats, so the source is
            // converted to Pbgra32 first.
            source = source.ConvertToFormat(PixelFormats.Pbgra32);
            // GDI+ 32bpp PArgb and WPF Pbgra32 both store premultiplied blue, green, red, alpha
            // bytes, so rows copy without reordering.
            var bmp = new System.Drawing.Bitmap(source.PixelWidth, source.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            var data = bmp.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the whole image into the locked buffer. For example, 100
            // pixels wide at 4 bytes each gives a stride of 400, and 100 rows fill 40,000 bytes.
            source.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height*data.Stride, data.Stride);
            bmp.UnlockBits(data);

            return bmp;
        }

        /// <summary>
        /// Writes to the caller's stream, which stays open and is left positioned after the encoded
        /// image.
        /// </summary>
        private static void SaveWithEncoder<T>(BitmapSource source, Stream stream, Action<T> configureEncoder = null)
            where T : BitmapEncoder, new()
        {
            var encoder = new T();
            if (configureEncoder != null)
            {
                configureEncoder(encoder);
            }

            // The source becomes the encoder's single frame, so every save writes exactly one
            // image.
            encoder.Frames.Add(BitmapFrame.Create(source));
            encoder.Save(stream);
        }

        private static void SaveWithEncoder<T>(BitmapSource source, string filePath, Action<T> configureEncoder = null)
            where T : BitmapEncoder, new()
        {
            // FileMode.Create replaces any existing file. The using block closes the file even if
            // encoding throws.
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                var encoder = new T();
                if (configureEncoder != null)
                {
                    configureEncoder(encoder);
                }

                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
            }
        }
    }
}
