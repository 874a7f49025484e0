/*
 * Keeps running per-pixel totals over up to 10 frames. After each frame it flags pixels whose
 * total differs from the mean total of the unmarked pixels by more than a tenth of Int32.MaxValue.
 * The run also ends once that mean total itself exceeds the same amount.
 */
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;

namespace Fenreria.Factory.BadPixelFinder
{
    public class SummingMeanPixelFinder : BadPixelFinderBase
    {
        private int _frameCount;
        private long[] _totalFrame;

        private const int MAX_FRAME_COUNT = 10;
        private const double PERCENT_OF_RANGE = Int32.MaxValue * 0.10;

        public SummingMeanPixelFinder(ICoreLogicTrunk dataSourceTrunk) : base(dataSourceTrunk)
        {
            MaxProgress = MAX_FRAME_COUNT;
        }

        public override string ProgressMessage => "Finding Pixels by summing...";

        public override void Start(HashSet<int> badPixels)
        {
            _frameCount = 0;
            _totalFrame = null;
            base.Start(badPixels);
        }

        public override void HandleNewFrame(IFrame frame)
        {
            var data = frame.Data;
            var length = data.Length;
            if (_totalFrame == null)
                _totalFrame = new long[length];

            long totalPixels = 0;
            for (var i = 0; i < length; i++)
            {
                _totalFrame[i] = _totalFrame[i] + data[i];
                if (!BadIndexes.Contains(i))
                {
                    totalPixels += _totalFrame[i];
                }
            }

            _frameCount++;
            Progress++;

            var mean = totalPixels / (double)(length - BadIndexes.Count);
            if (mean > PERCENT_OF_RANGE || _frameCount == MAX_FRAME_COUNT)
                Finish();

            ComputeBadPixels(_totalFrame, mean);
        }

        private void ComputeBadPixels(long[] totalFrame, double mean)
        {
            var length = totalFrame.Length;
            for (var i = 0; i < length; i++)
            {
                // The threshold is fixed while the totals grow, so a steady gap builds up over
                // frames. A pixel 30,000,000 above the mean each frame is 210,000,000 above after
                // 7 frames and 240,000,000 after 8, and is flagged only then.
                var difference = Math.Abs(totalFrame[i] - mean);
                if (difference > PERCENT_OF_RANGE && !BadIndexes.Contains(i))
                    BadIndexes.Add(i);
            }
        }
    }
}
