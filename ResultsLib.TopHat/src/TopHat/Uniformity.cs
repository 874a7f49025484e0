/*
 * Computes two uniformity figures over the same line set TopHat scans. A single pass over the
 * pixels sums squared deviations from the effective mean for pixels at or above the clip, and also
 * builds a histogram of every pixel scaled down by the shift. Uniformity is the root-mean-square
 * deviation over the effective area divided by the mean. Plateau uniformity is the width of the
 * histogram band above half its tallest bin, relative to the top occupied bin.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using System;
using System.Windows;
using BG.ResultEngine;


namespace ResultsLib.TopHat
{
    public class Uniformity : Calculation2D
    {
        IResult uniformity;
        IResult plateauUniformity;

        //These are needed to make the calculations
        IResult _effArea;
        IResult _effAvgFluence;
        IResult _shift;
        IResult _peak;
        IResult _topHatClip;

        public Uniformity()
        {
            this.DefaultGroup = "topHat";

            uniformity = this.AddResult("topHatUniformity", ResultType.Scalar);
            uniformity.ISO = true;
            uniformity.ISOReference = "13694 3.2.10";

            plateauUniformity = this.AddResult("topHatPlateauUniformity", ResultType.Scalar);
            plateauUniformity.ISO = true;
            plateauUniformity.ISOReference = "13694 3.2.11";
        }

        public override void InitializeDependentResults()
        {
            _effArea = GetDependentResult("topHatEffectiveArea");
            _effAvgFluence = GetDependentResult("topHatEffAvgFluenceCounts");
            _shift = GetDependentResult("Shift");
            _peak = GetDependentResult("powerEnergyPeak");
            _topHatClip = GetDependentResult("TopHatClip");
        }

        public override void Calculate()
        {
            double sumSquares = 0.0;
            double effArea = (double)_effArea.Value;
            double meanCounts = (double)_effAvgFluence.Value;
            double topHatClip = (double)_topHatClip.Value;

            int lShift = (int)_shift.Value;
            // Shift values below 15 are replaced by 16; with 16 the histogram has 1 << 16 = 65536
            // bins.
            if (lShift < 15)
            {
                lShift = 16;
            }
            int[] index = new int[1 << (32 - lShift)];
            int maxCount = 0;

            int[] data = _lines.Data;
            int pitch = _lines.FrameWidth;
            foreach (var line in _lines.Lines)
            {
                Point start = line.Start;
                int row = (int)start.Y;
                int end = (int)line.End.X;
                for (int x = (int)start.X; x <= end; x++)
                {
                    int val = data[row * pitch + x];
                    if (val >= topHatClip)
                    {
                        // The deviation is truncated toward zero to whole counts before squaring,
                        // e.g. 811 against a mean of 800.3 gives 10.
                        double diff = (long)(val - meanCounts); // 13694-1 3.2.10.b
                        sumSquares += diff * diff;
                    }
                    // Adds half a bin before shifting, so with a shift of 16 a value of 100000
                    // maps to (100000 + 32768) >> 16 = 2.
                    int rounded = (val + (1 << (lShift - 1))) >> lShift; // Divide with rounding
                    if (rounded < 0)
                    {
                        rounded = 0;
                    }
                    if (rounded > maxCount)
                    {
                        maxCount = rounded;
                    }
                    index[rounded]++;
                }
            }

            // 13694-1 3.2.10.a and 3.2.10.b
            double uniformityLocal = Math.Sqrt(sumSquares / effArea) / meanCounts;
            uniformity.Value = uniformityLocal;

            // 13694-2 3.2.11
            if (maxCount <= 0)
            {
                // Every pixel fell in bin 0, so there is no plateau to measure.
                plateauUniformity.Value = 0.0;
                return;
            }

            // Only bins above half the highest occupied bin are searched for the tallest one; ties
            // keep the higher bin because the scan runs downward and needs a strictly larger
            // count.
            int half = maxCount / 2;
            int count = 0;
            int maxBin = 0;

            // 1. Find the maximum count between the middle and the top 
            for (int i = maxCount; i > half; i--)
            {
                if (index[i] > count)
                {
                    count = index[i];
                    maxBin = i;
                }
            }

            // 2. Find half that
            int halfMax = maxBin / 2;
            double halfMaxCount = count / 2.0;

            // 3. Find the lowest index that is higher than half max
            int upper;
            // Both scans stop at the tallest bin at the latest, since its count is at least
            // halfMaxCount; upper walks up from half the tallest bin's index, lower walks down
            // from maxCount.
            for (upper = halfMax; index[upper] < halfMaxCount; upper++)
            {
            }

            // 4. Find the highest index that is higher than half max
            int lower;
            for (lower = maxCount; index[lower] < halfMaxCount; lower--)
            {
            }

            // 5. Calculate the plateau size
            double height = lower - upper + 1;
            // Example: maxCount 10, upper 4 and lower 9 give a height of 6 and a plateau
            // uniformity of 0.6.
            double plateauUniformityLocal = height / maxCount; // 13694-2 3.2.11
            plateauUniformity.Value = plateauUniformityLocal;
        }
    }
}
