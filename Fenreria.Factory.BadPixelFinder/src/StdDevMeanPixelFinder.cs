/*
 * Sums 64 frames per pixel and integer-divides the sums into a mean frame. It then flags each
 * unmarked pixel whose mean lies more than 15 sample standard deviations from the frame mean. Both
 * the mean and the deviation leave out pixels already in BadIndexes. Start clears the sums for a
 * fresh run.
 */
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;

namespace Fenreria.Factory.BadPixelFinder
{
    public class StdDevMeanPixelFinder : BadPixelFinderBase
    {
        private int _frameCount;
        private long[] _avgFrame;

        private const int MAX_FRAME_COUNT = 64;
        private const double ALLOWED_STDDEVS = 15.0;

        public StdDevMeanPixelFinder(ICoreLogicTrunk dataSourceTrunk) : base(dataSourceTrunk)
        {
            MaxProgress = MAX_FRAME_COUNT;
        }

        public override string ProgressMessage => "Finding pixels multiple StdDev from mean...";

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
                ComputeBadPixels(_avgFrame);
                Finish();
            }
        }

        private void ComputeBadPixels(long[] avgFrame)
        {
            long totalPixels = 0;
            var sizeOfFrame = avgFrame.Length;
            for (var i = 0; i < sizeOfFrame; i++)
            {
                avgFrame[i] /= MAX_FRAME_COUNT;
                if (!BadIndexes.Contains(i))
                    totalPixels += avgFrame[i];
            }

            double xSizeOfFrame = sizeOfFrame - BadIndexes.Count;
            var averageIndex = totalPixels / xSizeOfFrame;
            // For example, a mean of 1000 and a deviation of 10 give a threshold of 150, so an
            // average of 1151 is flagged and 1150 is not.
            var allowedStdDevs = ALLOWED_STDDEVS * CalculateStdDev(avgFrame);
            for (var i = 0; i < sizeOfFrame; i++)
            {
                var difference = Math.Abs(avgFrame[i] - averageIndex);
                if (difference > allowedStdDevs && !BadIndexes.Contains(i))
                    BadIndexes.Add(i);
            }
        }

        private double CalculateStdDev(long[] data)
        {
            var length = data.Length;
            double squared = 0.0;
            double sum = 0.0;
            for (var i = 0; i < length; i++)
            {
                if (!BadIndexes.Contains(i))
                {
                    double value = data[i];
                    sum += value;
                    squared += value * value;
                }
            }

            // The count of included pixels is the frame length minus the size of the set. This
            // matches the number of skipped pixels only while every index in BadIndexes lies
            // inside the frame.
            var size = (double)length - BadIndexes.Count;
            var numerator = size * squared - sum * sum;
            var nonNegativeNumerator = Math.Max(0, numerator);
            return Math.Sqrt(nonNegativeNumerator / (size * (size - 1.0)));
        }
    }
}
