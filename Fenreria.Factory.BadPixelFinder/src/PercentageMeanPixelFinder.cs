/*
 * Sums 16 frames per pixel and integer-divides the sums into a mean frame. It then flags each
 * pixel whose mean lies further than the fixed PERCENT_OF_RANGE from the average of the pixels not
 * already marked. Start clears the sums so each run begins from zero.
 */
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;

namespace Fenreria.Factory.BadPixelFinder
{
    public class PercentageMeanPixelFinder : BadPixelFinderBase
    {
        private int _frameCount;
        private long[] _avgFrame;

        private const int MAX_FRAME_COUNT = 16;
        private const double PERCENT_OF_RANGE = 214748367.9;

        public PercentageMeanPixelFinder(ICoreLogicTrunk dataSourceTrunk) : base(dataSourceTrunk)
        {
            MaxProgress = MAX_FRAME_COUNT;
        }

        public override string ProgressMessage => "Finding Pixels 10 % from mean...";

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

        private void ComputeBadPixels(long[] totalFrame)
        {
            long totalPixels = 0;
            var sizeOfFrame = totalFrame.Length;
            for (var i = 0; i < sizeOfFrame; i++)
            {
                // Long division truncates, so a sum of 31 over 16 frames gives 1. Pixels already
                // in BadIndexes are left out of both the total and the pixel count used for the
                // average.
                totalFrame[i] /= MAX_FRAME_COUNT;
                if (!BadIndexes.Contains(i))
                    totalPixels += totalFrame[i];
            }

            double xSizeOfFrame = sizeOfFrame - BadIndexes.Count;

            var averageIndex = totalPixels / xSizeOfFrame;
            for (var i = 0; i < sizeOfFrame; i++)
            {
                var difference = Math.Abs(totalFrame[i] - averageIndex);
                // The comparison is strict and already-marked pixels are skipped, so only new
                // indexes are added.
                if (difference > PERCENT_OF_RANGE && !BadIndexes.Contains(i))
                    BadIndexes.Add(i);
            }
        }
    }
}
