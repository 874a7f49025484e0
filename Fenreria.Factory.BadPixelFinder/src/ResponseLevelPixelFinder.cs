/*
 * Finds pixels whose response departs from the frame as a whole and from their surroundings. Over
 * 32 frames it sums each pixel, then averages the sums and takes the mean and sample standard
 * deviation of the averaged frame. Pixels more than 4 deviations from the mean are marked, and
 * each newly marked pixel is replaced in a corrected copy by the median of its 4×4 block. Each
 * unmarked neighbour of a marked pixel is then compared with the corrected values in the 5×5
 * window around it and is marked if it lies more than 2 deviations from their mean. The levels,
 * medians and corrected frame stay readable through the properties after a run.
 */
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;

namespace Fenreria.Factory.BadPixelFinder
{
    public class ResponseLevelPixelFinder : BadPixelFinderBase
    {
        private int _frameCount;
        private double _framePixelMean;
        private double _framePixelStdDev;
        private double _lowResponseLevel;
        private double _highResponseLevel;
        /// <summary>
        /// _avgFrame holds per-pixel sums until the 32nd frame and per-pixel averages after it. All
        /// three arrays are sized by the first frame after Start.
        /// </summary>
        private double[] _avgFrame;
        private double[] _sectionMedian;
        private double[] _correctedFrame;
        /// <summary>
        /// Neighbours found to be abnormal are collected here and added to BadIndexes only after
        /// the loop over BadIndexes ends, because adding to a HashSet while enumerating it throws.
        /// </summary>
        private HashSet<int> _badPixelAbnormalNeighbors;

        private enum NeighborOrientations { NORTH, SOUTH, WEST, EAST };

        private const int MAX_FRAME_COUNT = 32;
        private const double ALLOWED_STDDEVS_LOWER = 4.0;
        private const double ALLOWED_STDDEVS_UPPER = 4.0;
        private const double ALLOWED_LOCAL_STDDEVS_LOWER = 2.0;
        private const double ALLOWED_LOCAL_STDDEVS_UPPER = 2.0;

        /// <summary>
        /// The median blocks are 4×4 and do not overlap. The moment window must have an odd size so
        /// that it can centre on a pixel; size 5 gives a reach of 2.
        /// </summary>
        private const int MEDIAN_FILTER_SIZE = 4;
        private const int STATISTICAL_MOMENT_FILTER_SIZE = 5;

        public ResponseLevelPixelFinder(ICoreLogicTrunk dataSourceTrunk) : base(dataSourceTrunk)
        {
            MaxProgress = MAX_FRAME_COUNT;
            _badPixelAbnormalNeighbors = new HashSet<int>();
        }

        public override string ProgressMessage => "Searching pixels beyond the response level...";

        public int FrameCount
        {
            get
            {
                return _frameCount;
            }
            set
            {
                _frameCount = value;
            }
        }

        public double FramePixelMean
        {
            get
            {
                return _framePixelMean;
            }
        }

        public double FramePixelStdDev
        {
            get
            {
                return _framePixelStdDev;
            }
        }

        public double LowResponseLevel
        {
            get
            {
                return _lowResponseLevel;
            }
        }

        public double HighResponseLevel
        {
            get
            {
                return _highResponseLevel;
            }
        }

        public double[] SectionMedian
        {
            get
            {
                return _sectionMedian;
            }
        }

        public double[] CorrectedFrame
        {
            get
            {
                return _correctedFrame;
            }
        }

        public override void Start(HashSet<int> badPixels)
        {
            _frameCount = 0;
            _avgFrame = null;
            _sectionMedian = null;
            _correctedFrame = null;
            base.Start(badPixels);
        }

        public override void HandleNewFrame(IFrame frame)
        {
            var data = frame.Data;
            var length = data.Length;

            if (_avgFrame == null)
                _avgFrame = new double[length];

            if (_sectionMedian == null)
                _sectionMedian = new double[length];

            if (_correctedFrame == null)
                _correctedFrame = new double[length];

            for (var i = 0; i < length; i++)
                _avgFrame[i] += data[i];

            _frameCount++;
            Progress++;

            MedianFilter medianFilter;
            StatisticalMomentFilter momentFilter;

            // The steps below must run in this order. The sums become averages before the mean and
            // deviation are taken. The response levels exist before block medians are clamped and
            // pixels are tested. The block medians exist before ComputeBadPixels copies them into
            // the corrected frame that the neighbour test reads.
            if (_frameCount == MAX_FRAME_COUNT)
            {
                medianFilter = new MedianFilter(MEDIAN_FILTER_SIZE);
                momentFilter = new StatisticalMomentFilter(STATISTICAL_MOMENT_FILTER_SIZE);

                ComputeAvgFrameAndCorrectedFrame();
                _framePixelMean = CalculateFramePixelMean(_avgFrame);
                _framePixelStdDev = CalculateStdDev(_avgFrame);

                _lowResponseLevel = _framePixelMean - ALLOWED_STDDEVS_LOWER * _framePixelStdDev;
                _highResponseLevel = _framePixelMean + ALLOWED_STDDEVS_UPPER * _framePixelStdDev;

                ComputeSectionMedian(_avgFrame, frame, medianFilter);
                ComputeBadPixels(_avgFrame);

                // The ArgumentException thrown for an even window size is absorbed, and the
                // finally block still calls Finish, so the run ends either way.
                try
                {
                    ComputeBadPixelAbnormalNeighbors(_avgFrame, frame, momentFilter);
                }
                catch (ArgumentException)
                {
                }
                finally
                {
                    Finish();
                }
            }
        }
        private void ComputeAvgFrameAndCorrectedFrame()
        {
            for (var i = 0; i < _avgFrame.Length; i++)
            {
                _avgFrame[i] /= MAX_FRAME_COUNT;
                // The corrected frame starts as a copy of the averages, and only pixels newly
                // marked in ComputeBadPixels are overwritten later.
                _correctedFrame[i] = _avgFrame[i];
            }
        }

        private void ComputeSectionMedian(double[] frameData, IFrame frame, MedianFilter medianFilter)
        {
            int filterSize = medianFilter.Size;
            // i steps down the rows (bounded by the height) and j along the columns (by the width).
            int columnEnd = frame.Width - filterSize;
            int rowEnd = frame.Height - filterSize;
            int row, col, frameIndex, filterIndex, medianValue;

            // Only whole blocks are visited. With width 10, columnEnd is 6, so blocks start at
            // columns 0 and 4; columns 8 and 9, and likewise any trailing rows, keep a section
            // median of 0.
            for (int i = 0; i <= rowEnd; i += filterSize)
            {
                for (int j = 0; j <= columnEnd; j += filterSize)
                {
                    for (int k = 0; k < filterSize; k++)
                    {
                        for (int l = 0; l < filterSize; l++)
                        {
                            row = i + k;
                            col = j + l;
                            frameIndex = Array2DIndexTo1DIndex(row, col, frame.Width);
                            filterIndex = Array2DIndexTo1DIndex(k, l, filterSize);
                            medianFilter.ResultsBuff[filterIndex] = frameData[frameIndex];
                        }
                    }
                    // The median is truncated to an int. A block whose median falls outside the
                    // response levels gets the truncated global mean instead.
                    medianValue = (int)medianFilter.ComputeMedian();
                    if (medianValue < _lowResponseLevel || medianValue > _highResponseLevel)
                    {
                        medianValue = (int)_framePixelMean;
                    }
                    for (int k = 0; k < filterSize; k++)
                    {
                        for (int l = 0; l < filterSize; l++)
                        {
                            row = i + k;
                            col = j + l;
                            frameIndex = Array2DIndexTo1DIndex(row, col, frame.Width);
                            _sectionMedian[frameIndex] = medianValue;
                        }
                    }
                }
            }
        }

        private void ComputeBadPixels(double[] frameData)
        {
            var length = frameData.Length;
            for (var i = 0; i < length; i++)
            {
                if (frameData[i] < _lowResponseLevel || frameData[i] > _highResponseLevel)
                {
                    // Only pixels newly marked here take the block median in the corrected frame.
                    // Indexes passed in through Start keep their averaged value there.
                    if (!BadIndexes.Contains(i))
                    {
                        BadIndexes.Add(i);
                        _correctedFrame[i] = _sectionMedian[i];
                    }
                }
            }
        }

        private void ComputeBadPixelAbnormalNeighbors(double[] frameData, IFrame frame, StatisticalMomentFilter momentFilter)
        {
            // An even size has no centre pixel, so it is rejected here; HandleNewFrame catches the
            // exception.
            if (momentFilter.Size % 2 == 0)
            {
                throw new ArgumentException("Failed to compute abnormal neighbors: filter size must be odd.");
            }

            var length = frameData.Length;
            int filterReach = momentFilter.Size / 2;
            int row, col, index, filterIndex;
            List<int> neighborIndexes;
            // Every marked pixel is visited, including those passed to Start. A neighbour shared
            // by two marked pixels is tested twice, but the set keeps it only once.
            foreach (var badPixelIndex in BadIndexes)
            {
                neighborIndexes = GetNeighborIndex(badPixelIndex, frame.Width, length);
                foreach (var index1d in neighborIndexes)
                {
                    if (!BadIndexes.Contains(index1d))
                    {
                        var index2dRow = index1d / frame.Width;
                        var index2dCol = index1d % frame.Width;

                        for (int rowOffSet = -filterReach; rowOffSet <= filterReach; rowOffSet++)
                        {
                            for (int colOffSet = -filterReach; colOffSet <= filterReach; colOffSet++)
                            {
                                row = GetIndexWithReflectedBoundary(index2dRow, rowOffSet, frame.Height);
                                col = GetIndexWithReflectedBoundary(index2dCol, colOffSet, frame.Width);

                                index = Array2DIndexTo1DIndex(row, col, frame.Width);
                                filterIndex = Array2DIndexTo1DIndex((rowOffSet + filterReach), (colOffSet + filterReach), momentFilter.Size);
                                // Each window slot takes the weight times the corrected value at
                                // the reflected position. With unit weights this is the corrected
                                // value itself, and the window includes the pixel being tested.
                                momentFilter.ResultsBuff[filterIndex] = momentFilter[filterIndex] * _correctedFrame[index];
                            }
                        }
                        var mean = momentFilter.ComputeSampleMean();
                        var stdDev = momentFilter.ComputeSampleStdDev();
                        // The value tested is the pixel's own average from frameData, not its
                        // corrected value. It is compared against the window mean plus or minus 2
                        // sample deviations.
                        if (frameData[index1d] < mean - ALLOWED_LOCAL_STDDEVS_LOWER * stdDev ||
                            frameData[index1d] > mean + ALLOWED_LOCAL_STDDEVS_UPPER * stdDev)
                        {
                            _badPixelAbnormalNeighbors.Add(index1d);
                        }
                    }
                }
            }
            foreach (var badPixelNeighbor in _badPixelAbnormalNeighbors)
            {
                BadIndexes.Add(badPixelNeighbor);
            }
            _badPixelAbnormalNeighbors.Clear();
        }

        /// <summary>
        /// Applies mirroring to the outside of frame data(0<-n<size) indexes.
        /// sizeOfDim is the frame's size along the index's dimension: its height for a row, its width
        /// for a column.
        /// </summary>
        /// <param name="location">Original Index</param>
        /// <param name="shift">The shift of the filter from the index on the dimension</param>
        /// <param name="sizeOfDim">The size of the 2d frame data along that dimension</param>
        /// <returns></returns>
        private int GetIndexWithReflectedBoundary(int location, int shift, int sizeOfDim)
        {
            // The edge pixel is repeated once. For size 10, shifts of -1 and -2 from 0 give 0 and
            // 1, and positions 10 and 11 give 9 and 8. Results stay within 0..sizeOfDim-1 only
            // while the overshoot is at most sizeOfDim.
            int tempIndex = location + shift;
            if (tempIndex < 0)
            {
                return -(tempIndex + 1);
            }
            else if (tempIndex < sizeOfDim)
            {
                return tempIndex;
            }
            else
            {
                return 2 * sizeOfDim - tempIndex - 1;
            }
        }

        private double CalculateFramePixelMean(double[] frameData)
        {
            double sum = 0;
            int length = frameData.Length;
            for (int i = 0; i < length; i++)
            {
                sum += frameData[i];
            }
            return sum / length;
        }

        /// <summary>
        /// Computes the sample deviation over every pixel, marked or not, as sqrt((nΣx² −
        /// (Σx)²)/(n(n−1))). For 1, 2, 3 that is sqrt((42 − 36)/6) = 1. Max clamps a numerator that
        /// rounding has pushed below zero.
        /// </summary>
        private double CalculateStdDev(double[] data)
        {
            int length = data.Length;
            double squared = 0.0;
            double sum = 0.0;
            for (int i = 0; i < length; i++)
            {
                double value = data[i];
                sum += value;
                squared += value * value;
            }
            var numerator = length * squared - sum * sum;
            var nonNegativeNumerator = Math.Max(0, numerator);
            return Math.Sqrt(nonNegativeNumerator / (length * (length - 1.0)));
        }

        private int Array2DIndexTo1DIndex(int row, int col, int arrayWidth)
        {
            return (row * arrayWidth) + col;
        }

        /// <summary>
        /// Gathers up to eight neighbours: the four direct ones, then the diagonals reached through
        /// the west and east neighbours. For width 4, index 0 gives 4, 1 and 5. A missing west or
        /// east neighbour is passed on as -1, which drops its diagonals.
        /// </summary>
        private List<int> GetNeighborIndex(int index, int frameWidth, int dataLength)
        {
            var result = new List<int>();
            var northNeighborIndex = AddNeighborIndexToList(result, index, frameWidth, dataLength, NeighborOrientations.NORTH);
            var southNeighborIndex = AddNeighborIndexToList(result, index, frameWidth, dataLength, NeighborOrientations.SOUTH);
            var westNeighborIndex = AddNeighborIndexToList(result, index, frameWidth, dataLength, NeighborOrientations.WEST);
            var eastNeighborIndex = AddNeighborIndexToList(result, index, frameWidth, dataLength, NeighborOrientations.EAST);

            AddNeighborIndexToList(result, westNeighborIndex, frameWidth, dataLength, NeighborOrientations.NORTH);
            AddNeighborIndexToList(result, westNeighborIndex, frameWidth, dataLength, NeighborOrientations.SOUTH);

            AddNeighborIndexToList(result, eastNeighborIndex, frameWidth, dataLength, NeighborOrientations.NORTH);
            AddNeighborIndexToList(result, eastNeighborIndex, frameWidth, dataLength, NeighborOrientations.SOUTH);

            return result;
        }

        /// <summary>
        /// Returns the neighbour's index, or -1 when the index is outside the data or the step
        /// leaves the frame. West and east also require the same row: with width 4, index 4 has no
        /// west neighbour because 3 / 4 = 0 differs from 4 / 4 = 1.
        /// </summary>
        private int AddNeighborIndexToList(List<int> neighbors, int index, int frameWidth, int dataLength, NeighborOrientations orientation)
        {
            if (index < 0 || index >= dataLength)
            {
                return -1;
            }
            switch (orientation)
            {
                //NORTH outside of boundary should be false
                case NeighborOrientations.NORTH:
                    if (index - frameWidth >= 0)
                    {
                        neighbors.Add(index - frameWidth);
                        return index - frameWidth;
                    }
                    break;
                //SOUTH outside of boundary should be false
                case NeighborOrientations.SOUTH:
                    if (index + frameWidth < dataLength)
                    {
                        neighbors.Add(index + frameWidth);
                        return index + frameWidth;
                    }
                    break;
                //WEST outside of boundary should be false
                case NeighborOrientations.WEST:
                    if (index - 1 >= 0 && (index - 1) / frameWidth == index / frameWidth)
                    {
                        neighbors.Add(index - 1);
                        return index - 1;
                    }
                    break;
                //EAST outside of boundary should be false
                case NeighborOrientations.EAST:
                    if (index + 1 < dataLength && (index + 1) / frameWidth == index / frameWidth)
                    {
                        neighbors.Add(index + 1);
                        return index + 1;
                    }
                    break;
                default:
                    return -1;
            }
            return -1;
        }
    }
}
