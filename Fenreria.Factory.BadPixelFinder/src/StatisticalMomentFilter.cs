/*
 * Window filter with unit weights whose results buffer gives a sample mean and a sample standard
 * deviation.
 */
using System;

namespace Fenreria.Factory.BadPixelFinder
{
    public class StatisticalMomentFilter : FilterBase
    {
        public StatisticalMomentFilter(int size) : base(size)
        {
            SetWeightsToDefault();
        }

        private void SetWeightsToDefault()
        {
            for (int i = 0; i < Weights.Length; i++)
            {
                Weights[i] = 1;
            }
        }

        public double ComputeSampleMean()
        {
            double sum = 0;
            for (int i = 0; i < ResultsBuff.Length; i++)
            {
                sum += ResultsBuff[i];
            }
            return sum / ResultsBuff.Length;
        }

        /// <summary>
        /// Uses sqrt((nΣx² − (Σx)²)/(n(n−1))) over the whole buffer and clamps a numerator made
        /// negative by rounding. For example, 25 equal values give 0.
        /// </summary>
        public double ComputeSampleStdDev()
        {
            double squared = 0.0;
            double sum = 0.0;
            int length = ResultsBuff.Length;
            for (int i = 0; i < length; i++)
            {
                double value = ResultsBuff[i];
                sum += value;
                squared += value * value;
            }
            var numerator = length * squared - sum * sum;
            var nonNegativeNumerator = Math.Max(0, numerator);
            return Math.Sqrt(nonNegativeNumerator / (length * (length - 1.0)));
        }
    }
}
