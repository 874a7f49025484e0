using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;

namespace Fenreria.Factory.BadPixelFinder
{
    /// <summary>
    /// Averages 16 frames and flags pixels that differ from the mean of their valid 8-neighbours by
    /// more than 16 global σ.
    /// </summary>
    public class StdDevNeighborsPixelFinder : BadPixelFinderBase
    {
        private int _frameCount;
        private long[] _avgFrame;

        private const int MAX_FRAME_COUNT = 16;
        private const int MAX_ALLOWED_STD_DEVIATIONS = 16;

        public StdDevNeighborsPixelFinder(ICoreLogicTrunk dataSourceTrunk) : base(dataSourceTrunk)
        {
            MaxProgress = MAX_FRAME_COUNT;
        }

        public override string ProgressMessage
        {
            get
            {
                return "Finding Pixels Std Devs from mean...";
            }
        }

        public override void Start(HashSet<int> badPixels)
        {
            _frameCount = 0;
            _avgFrame = null;
            base.Start(badPixels);
        }

        public override void HandleNewFrame(IFrame frame)
        {
            var data = frame.Data;
            var length = data.Length;
            if (_avgFrame == null)
                _avgFrame = new long[length];

            for (var i = 0; i < length; i++)
                _avgFrame[i] += data[i];

            _frameCount++;
            Progress++;

            if (_frameCount == MAX_FRAME_COUNT)
            {
                // Integer division. Each average is truncated.
                for (var i = 0; i < length; i++)
                    _avgFrame[i] /= MAX_FRAME_COUNT;

                var stdDev = CalculateStdDev(_avgFrame);
                var pixelDifferences = BuildPixelDifferences(_avgFrame, frame.Width, frame.Height);
                FindBadPixels(pixelDifferences, stdDev);
                Finish();
            }
        }

        private void FindBadPixels(double[] pixelDifferences, double stdDev)
        {
            // The threshold is derived from the whole-frame σ, not from the local neighbourhood.
            var threshold = stdDev * MAX_ALLOWED_STD_DEVIATIONS;

            var length = pixelDifferences.Length;
            for (var i = 0; i < length; i++)
            {
                if (pixelDifferences[i] > threshold && !BadIndexes.Contains(i))
                {
                    BadIndexes.Add(i);
                }
            }
        }

        private double CalculateStdDev(long[] data)
        {
            double size = 0.0;
            double squared = 0.0;
            double sum = 0.0;
            var length = data.Length;
            for (var i = 0; i < length; i++)
            {
                if (!BadIndexes.Contains(i))
                {
                    double value = data[i];
                    size++;
                    sum += value;
                    squared += value * value;
                }
            }

            var numerator = size * squared - sum * sum;
            var nonNegativeNumerator = Math.Max(0, numerator);
            return Math.Sqrt(nonNegativeNumerator / (size * (size - 1.0)));
        }

        /// <summary>
        /// For every pixel in the image will calculate the difference between the pixel's value and the average of the neighbors.
        /// </summary>
        /// <param name="data">the data from the frame's pixels.</param>
        /// <param name="width">The Width of the frame.</param>
        /// <param name="height">The Height of the frame.</param>
        private double[] BuildPixelDifferences(long[] data, int width, int height)
        {
            // Pre-flagged pixels are skipped and keep a difference of 0, so they are never
            // re-added. The array length assumes Data.Length equals width × height.
            var pixelDifferences = new double[width * height];

            // get the width and height of the data:
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    //get the pixel index into the array
                    var i = width * y + x;
                    if (BadIndexes.Contains(i))
                        continue; //pixel preconfirmed bad by user.

                    // get the average of the neighbor pixels
                    double sum = 0.0f;
                    double count = 0.0f;
                    for (var yn = y - 1; yn <= y + 1; yn++)
                    {
                        for (var xn = x - 1; xn <= x + 1; xn++)
                        {
                            if (xn == x && yn == y)
                                continue; // dont want to count ourselves

                            //get the pixel index into the array:
                            if (xn >= 0 && yn >= 0 && xn < width && yn < height)
                            {
                                var j = yn * width + xn;
                                if (BadIndexes.Contains(j))
                                    continue; //pixel preconfirmed bad by user.

                                // j equals this index, and only non-bad in-frame neighbours are
                                // counted.
                                sum += data[width * yn + xn];

                                //remember the count of our neighbors so that we can take an average
                                count++;
                            }
                        }
                    }

                    // compute the average value of the neighbors
                    var ave = sum / count;

                    // record the difference of the middle pixel minus the average of the neighbors
                    pixelDifferences[i] = Math.Abs(data[i] - ave);
                }
            }

            return pixelDifferences;
        }
    }
}
