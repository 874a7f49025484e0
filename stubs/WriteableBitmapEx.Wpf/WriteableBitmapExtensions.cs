// Stand-in for the WriteableBitmapEx library, which no registry serves: only the members that the
// suite calls (072's BitmapSourceExtensions, 039's FrameExtensions, 121's splash screen), written from those callers.
// Bitmaps are handled as 32-bit pixels (Pbgra32, as BitmapFactory.New makes them); interpolation
// works on each of the four bytes of a pixel.
using System;

namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(Math.Max(pixelWidth, 1), Math.Max(pixelHeight, 1), 96.0, 96.0, PixelFormats.Pbgra32, null);
        }
    }

    /// <summary> Holds a bitmap's back buffer locked until disposed. </summary>
    public struct BitmapContext : IDisposable
    {
        private readonly WriteableBitmap _bitmap;

        public BitmapContext(WriteableBitmap bitmap)
        {
            _bitmap = bitmap;
            _bitmap.Lock();
        }

        /// <summary>
        /// Only unlocks. In WriteableBitmapEx, disposing a read-write context also marks the whole
        /// bitmap dirty; here each drawing call writes through WritePixels instead.
        /// </summary>
        public void Dispose()
        {
            _bitmap?.Unlock();
        }
    }

    public static class WriteableBitmapExtensions
    {
        public enum FlipMode { Vertical, Horizontal }

        public enum Interpolation { NearestNeighbor, Bilinear }

        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp) => new BitmapContext(bmp);

        /// <summary> The pixels' bytes, row after row. </summary>
        public static byte[] ToByteArray(this WriteableBitmap bmp)
        {
            var bytes = new byte[bmp.BackBufferStride * bmp.PixelHeight];
            bmp.CopyPixels(bytes, bmp.BackBufferStride, 0);
            return bytes;
        }

        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            var a = color.A + 1;
            var c = (color.A << 24) | ((color.R * a >> 8) << 16) | ((color.G * a >> 8) << 8) | (color.B * a >> 8);
            var pixels = new int[bmp.PixelWidth * bmp.PixelHeight];
            for (var i = 0; i < pixels.Length; i++) pixels[i] = c;
            Write(bmp, pixels);
        }

        public static WriteableBitmap Flip(this WriteableBitmap bmp, FlipMode flipMode)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            var src = Read(bmp);
            var dst = new int[src.Length];
            for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++)
                    dst[y * w + x] = flipMode == FlipMode.Horizontal ? src[y * w + (w - 1 - x)] : src[(h - 1 - y) * w + x];
            return Create(bmp, w, h, dst);
        }

        public static WriteableBitmap Rotate(this WriteableBitmap bmp, int angle)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            var src = Read(bmp);
            angle = ((angle % 360) + 360) % 360;
            if (angle < 90) return Create(bmp, w, h, src);
            if (angle < 180)
            {
                var dst = new int[src.Length];
                for (var y = 0; y < h; y++)
                    for (var x = 0; x < w; x++)
                        dst[x * h + (h - 1 - y)] = src[y * w + x];
                return Create(bmp, h, w, dst);
            }
            if (angle < 270)
            {
                var dst = new int[src.Length];
                for (var i = 0; i < src.Length; i++) dst[src.Length - 1 - i] = src[i];
                return Create(bmp, w, h, dst);
            }
            var dst270 = new int[src.Length];
            for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++)
                    dst270[(w - 1 - x) * h + y] = src[y * w + x];
            return Create(bmp, h, w, dst270);
        }

        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            var src = Read(bmp);
            var dst = new int[width * height];
            double xs = (double)w / width, ys = (double)h / height;
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    if (interpolation == Interpolation.NearestNeighbor)
                    {
                        dst[y * width + x] = src[Math.Min((int)(y * ys), h - 1) * w + Math.Min((int)(x * xs), w - 1)];
                        continue;
                    }
                    double fx = Math.Max(0, (x + 0.5) * xs - 0.5), fy = Math.Max(0, (y + 0.5) * ys - 0.5);
                    int x0 = Math.Min((int)fx, w - 1), y0 = Math.Min((int)fy, h - 1);
                    int x1 = Math.Min(x0 + 1, w - 1), y1 = Math.Min(y0 + 1, h - 1);
                    double dx = fx - x0, dy = fy - y0;
                    var result = 0;
                    for (var shift = 0; shift < 32; shift += 8)
                    {
                        double c00 = (src[y0 * w + x0] >> shift) & 0xFF, c10 = (src[y0 * w + x1] >> shift) & 0xFF;
                        double c01 = (src[y1 * w + x0] >> shift) & 0xFF, c11 = (src[y1 * w + x1] >> shift) & 0xFF;
                        var c = (c00 * (1 - dx) + c10 * dx) * (1 - dy) + (c01 * (1 - dx) + c11 * dx) * dy;
                        result |= ((int)Math.Round(c) & 0xFF) << shift;
                    }
                    dst[y * width + x] = result;
                }
            }
            return Create(bmp, width, height, dst);
        }

        /// <summary> Copies sourceRect of source into destRect of bmp, scaling by nearest pixel; alpha is blended over what is there. </summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight, sw = source.PixelWidth, sh = source.PixelHeight;
            var dst = Read(bmp);
            var src = Read(source);
            int dx0 = (int)destRect.X, dy0 = (int)destRect.Y, dw = (int)destRect.Width, dh = (int)destRect.Height;
            if (dw <= 0 || dh <= 0) return;
            double xs = sourceRect.Width / dw, ys = sourceRect.Height / dh;
            for (var y = 0; y < dh; y++)
            {
                var ty = dy0 + y;
                var sy = (int)(sourceRect.Y + y * ys);
                if (ty < 0 || ty >= h || sy < 0 || sy >= sh) continue;
                for (var x = 0; x < dw; x++)
                {
                    var tx = dx0 + x;
                    var sx = (int)(sourceRect.X + x * xs);
                    if (tx < 0 || tx >= w || sx < 0 || sx >= sw) continue;
                    var s = src[sy * sw + sx];
                    var sa = (s >> 24) & 0xFF;
                    if (sa == 0xFF) { dst[ty * w + tx] = s; continue; }
                    var d = dst[ty * w + tx];
                    var result = 0;
                    for (var shift = 0; shift < 32; shift += 8)
                        result |= Math.Min(0xFF, ((s >> shift) & 0xFF) + (((d >> shift) & 0xFF) * (0xFF - sa) / 0xFF)) << shift;
                    dst[ty * w + tx] = result;
                }
            }
            Write(bmp, dst);
        }

        /// <summary> The colour of one pixel (121's splash screen takes its background from it). </summary>
        public static Color GetPixel(this WriteableBitmap bmp, int x, int y)
        {
            var c = new int[1];
            new FormatConvertedBitmap(bmp, PixelFormats.Bgra32, null, 0).CopyPixels(new Int32Rect(x, y, 1, 1), c, 4, 0);
            return Color.FromArgb((byte)(c[0] >> 24), (byte)(c[0] >> 16), (byte)(c[0] >> 8), (byte)c[0]);
        }

        private static int[] Read(BitmapSource bmp)
        {
            var pixels = new int[bmp.PixelWidth * bmp.PixelHeight];
            bmp.CopyPixels(pixels, bmp.PixelWidth * 4, 0);
            return pixels;
        }

        private static void Write(WriteableBitmap bmp, int[] pixels)
        {
            bmp.WritePixels(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight), pixels, bmp.PixelWidth * 4, 0);
        }

        private static WriteableBitmap Create(BitmapSource like, int width, int height, int[] pixels)
        {
            var result = new WriteableBitmap(width, height, like.DpiX, like.DpiY, like.Format, like.Palette);
            Write(result, pixels);
            return result;
        }
    }
}
