/*
 * Moves frame pixels into and out of WPF Gray32Float bitmaps. Each int is scaled to a float by
 * dividing by Int32.MaxValue on write and multiplied back on read. FillBitmapWithFrame builds a
 * bitmap at the frame's own size, locks its back buffer and writes the floats through
 * FillBufferWithFrame. When a different output size is requested, it fills a second bitmap with a
 * bilinearly resized copy of the data. GetFrameData goes the other way: it copies the bitmap's
 * bytes and converts each 4-byte pixel back into an int.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;

namespace Fenreria.Shared
{
    public static class FrameExtensions
    {
        /// <summary>
        ///  A helper to fill a bitmap with the frame data
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public static BitmapSource FillBitmapWithFrame(this Interfaces.IFrame frame)
        {
            // Uses the frame's own size, so no resize happens.
            return FillBitmapWithFrame(frame, frame.Width, frame.Height);
        }

        public static BitmapSource FillBitmapWithFrame(this Interfaces.IFrame frame, int width, int height)
        {
            var rect = new System.Windows.Rect(new System.Windows.Size(frame.Width, frame.Height));
            System.Windows.Media.Imaging.WriteableBitmap backingBitmap = new WriteableBitmap(
                (int)rect.Width,
                (int)rect.Height,
                96.0,
                96.0,
                PixelFormats.Gray32Float,
                null
            );            

            FillBitmapWithFrame(backingBitmap, frame.Width, frame.Height, frame.Data);

            // The frame-sized bitmap is filled first. A requested size that differs in either
            // dimension replaces it with a resampled bitmap.
            if(width != (int)backingBitmap.Width || height != (int)backingBitmap.Height)
            {
                var resized = new WriteableBitmap(width, height, 96.0, 96.0, PixelFormats.Gray32Float, null);
                FillBitmapWithFrame(resized, width, height, ResizeBilinear(frame.Data, frame.Width, frame.Height, width, height));
                backingBitmap = resized;
            }

            return backingBitmap;
        }

        /// <summary>
        /// Corner pixels map onto corner pixels: sx = x·(srcWidth−1)/(dstWidth−1). For example,
        /// with a source width of 4 and a destination width of 7, x = 3 gives sx = 1.5, which
        /// averages source columns 1 and 2 equally. A destination dimension of 1 samples only
        /// source index 0. Results are truncated to int.
        /// </summary>
        private static int[] ResizeBilinear(int[] data, int srcWidth, int srcHeight, int dstWidth, int dstHeight)
        {
            var result = new int[dstWidth * dstHeight];
            for (int y = 0; y < dstHeight; y++)
            {
                double sy = dstHeight > 1 ? y * (srcHeight - 1) / (double)(dstHeight - 1) : 0;
                int y0 = (int)sy;
                // Clamping keeps the right and bottom neighbours inside the source when the sample
                // falls on the last row or column.
                int y1 = Math.Min(y0 + 1, srcHeight - 1);
                double fy = sy - y0;
                for (int x = 0; x < dstWidth; x++)
                {
                    double sx = dstWidth > 1 ? x * (srcWidth - 1) / (double)(dstWidth - 1) : 0;
                    int x0 = (int)sx;
                    int x1 = Math.Min(x0 + 1, srcWidth - 1);
                    double fx = sx - x0;
                    double top = data[y0 * srcWidth + x0] * (1 - fx) + data[y0 * srcWidth + x1] * fx;
                    double bottom = data[y1 * srcWidth + x0] * (1 - fx) + data[y1 * srcWidth + x1] * fx;
                    result[y * dstWidth + x] = (int)(top * (1 - fy) + bottom * fy);
                }
            }
            return result;
        }

        /// <summary>
        /// A helper function to fill the buffer with the frame data. Not a safe Pointer.
        /// </summary>
        /// <param name="backBuffer"></param>
        /// <param name="frameHeight"></param>
        /// <param name="frameWidth"></param>
        /// <param name="beamData"></param>
        public static unsafe void FillBufferWithFrame(IntPtr backBuffer, int frameHeight, int frameWidth, int[] beamData)
        {
            var y = 0;
            var yto = frameHeight;

            var x = 0;
            var xto = frameWidth;
            var index = 0;

            // Pixels are written as consecutive 4-byte floats in row-major order. The buffer must
            // hold frameWidth×frameHeight floats, and beamData at least as many entries.
            for (int i = y; i < yto; i++)
            {
                int indexy = frameWidth * i;

                for (int j = x; j < xto; j++)
                {
                    // For example, Int32.MaxValue/2 becomes about 0.5; negative values become
                    // negative floats.
                    float val = beamData[indexy + j] / (float)Int32.MaxValue;
                    float* v = (float*)(void*)(backBuffer + index * 4);
                    *v = val;

                    index++;
                }
            }
        }

        /// <summary>
        /// A helper function to read frame data for a Frame from a given BitmapSource
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static int[] GetFrameData(this BitmapSource bitmap, int[] possibleBuffer = null)
        {
            var buffer = possibleBuffer;

            var len = bitmap.PixelHeight * bitmap.PixelWidth; 

            // A caller's buffer is reused only when its length equals the bitmap's pixel count;
            // otherwise a new array is allocated.
            if(buffer == null || buffer.Length != len)
                buffer = new int[len];

            var writeable = new WriteableBitmap(bitmap);
            var data = writeable.ToByteArray();

            // Gray32Float pixels are scaled back by Int32.MaxValue, undoing FillBufferWithFrame.
            // Any other format is read as raw 4-byte ints.
            var isFloat = bitmap.Format == PixelFormats.Gray32Float;
            var width = (isFloat) ? 4 : 4;

            for(var i = 0; i < buffer.Length; i++)
            {
                int value;
                if(isFloat)
                {
                    float floatValue = BitConverter.ToSingle(data, i * width);
                    value = (int)(floatValue * Int32.MaxValue);
                }
                else
                {
                    value = BitConverter.ToInt32(data, i * width);
                }
                                
                buffer[i] = value;
            }

            return buffer;
        }

        /// <summary>
        /// A helper function to fill the bitmap with the frame data.
        /// </summary>
        /// <param name="bitmapSource"></param>
        /// <param name="frameWidth"></param>
        /// <param name="frameHeight"></param>
        /// <param name="beamData"></param>
        private static void FillBitmapWithFrame(WriteableBitmap bitmapSource, int frameWidth, int frameHeight, int[] beamData)
        {                        
            try
            {
                var backBuffer = IntPtr.Zero;

                if ((int)bitmapSource.Width != frameWidth && (int)bitmapSource.Height != frameHeight)
                    throw new ArgumentException("The bitmap is not of correct size for the frame data.");

                // A zero timeout means no waiting. If the lock is not obtained, the back buffer
                // stays IntPtr.Zero and no pixels are written.
                if (bitmapSource.TryLock(TimeSpan.Zero))
                {
                    backBuffer = bitmapSource.BackBuffer;
                }

                if (backBuffer != IntPtr.Zero)
                {
                    FillBufferWithFrame(backBuffer, frameHeight, frameWidth, beamData);
                }
            }
            finally
            {
                // Runs even when the size check throws, marking the frame-sized area as changed
                // and releasing the lock.
                bitmapSource.AddDirtyRect(new System.Windows.Int32Rect(0, 0, frameWidth, frameHeight));
                bitmapSource.Unlock();
            }
        }
    }
}
