/*
 * Looks for pixels that keep showing up as the brightest or darkest value. Each frame's peak and
 * minimum among unmarked pixels get a hit in separate tables. A pixel that passes 6 hits within
 * one 16-frame window is marked, and then the tables and the window reset and progress rises by
 * one. Three windows in a row without a find end the search. Progress counts found pixels up to a
 * cap of 100, and reaching the cap does not stop the run.
 */
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;

namespace Fenreria.Factory.BadPixelFinder
{
    public class StickyPixelFinder : BadPixelFinderBase
    {
        private int _currentCaptureFrameCount;
        private int _missedCaptureCount;

        private readonly Dictionary<int, int> _peakPixels = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _minPixels = new Dictionary<int, int>();

        private const int MAX_BAD_PIXEL_COUNT = 100;
        private const int MAX_FRAME_COUNT = 16;
        private const int BAD_HIT_COUNT = 6;
        private const int MAX_MISSED_TRYS = 3;

        public StickyPixelFinder(ICoreLogicTrunk dataSourceTrunk) : base(dataSourceTrunk)
        {
            MaxProgress = MAX_BAD_PIXEL_COUNT;
        }

        public override string ProgressMessage => "Finding Sticky Pixels...";

        public override void Start(HashSet<int> badPixels)
        {
            _currentCaptureFrameCount = 0;
            _missedCaptureCount = 0;
            _peakPixels.Clear();
            _minPixels.Clear();

            base.Start(badPixels);
        }

        public override void HandleNewFrame(IFrame frame)
        {
            // Ties go to the lowest index, because only a strictly larger or smaller value
            // replaces the current pick.
            FindPeakAndMinIndex(frame, out var max, out var min);

            var foundIt = false;
            var countForPixel = AddHitToPixel(_peakPixels, max);
            if (countForPixel > BAD_HIT_COUNT)
            {
                BadIndexes.Add(max);
                foundIt = true;
            }

            countForPixel = AddHitToPixel(_minPixels, min);
            if (countForPixel > BAD_HIT_COUNT)
            {
                BadIndexes.Add(min);
                foundIt = true;
            }

            // After a find the window restarts. The increment below makes this frame the first of
            // the new window, and the missed count resets, so the search ends 48 frames after the
            // last find, counting the frame of the find.
            if (foundIt)
            {
                _currentCaptureFrameCount = 0;
                _missedCaptureCount = 0;
                _peakPixels.Clear();
                _minPixels.Clear();

                Progress = Math.Min(MaxProgress, Progress + 1);
            }

            _currentCaptureFrameCount++;

            if (_currentCaptureFrameCount == MAX_FRAME_COUNT)
            {
                _missedCaptureCount++;
                _currentCaptureFrameCount = 0;
                _peakPixels.Clear();
                _minPixels.Clear();

                if (_missedCaptureCount == MAX_MISSED_TRYS)
                    Finish();
            }
        }

        private void FindPeakAndMinIndex(IFrame frame, out int peakIndex, out int minIndex)
        {
            peakIndex = -1;
            var maxValue = int.MinValue;
            minIndex = -1;
            var minValue = int.MaxValue;

            var data = frame.Data;
            var length = data.Length;
            for (var i = 0; i < length; i++)
            {
                var val = data[i];
                if (val > maxValue && !BadIndexes.Contains(i))
                {
                    maxValue = val;
                    peakIndex = i;
                }
                if (val < minValue && !BadIndexes.Contains(i))
                {
                    minValue = val;
                    minIndex = i;
                }
            }
        }

        private static int AddHitToPixel(Dictionary<int, int> pixels, int index)
        {
            // An index of -1, which is left when every pixel is marked, scores no hit.
            if (index < 0)
                return 0;

            if (!pixels.ContainsKey(index))
            {
                pixels.Add(index, 1);
                return 1;
            }

            var currentCount = pixels[index];
            currentCount++;
            pixels[index] = currentCount;
            return currentCount;
        }
    }
}
