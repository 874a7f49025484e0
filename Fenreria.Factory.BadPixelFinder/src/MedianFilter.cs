/*
 * Computes the median of the filled results buffer.
 */
using System;

namespace Fenreria.Factory.BadPixelFinder
{
    public class MedianFilter : FilterBase
    {
        public MedianFilter(int size) : base(size)
        {

        }

        public double ComputeMedian()
        {
            // The buffer is sorted in place, so it must be refilled before each call. With 16
            // values the result is the mean of sorted elements 7 and 8.
            Array.Sort(ResultsBuff);
            int length = ResultsBuff.Length;
            if (length % 2 == 1)
            {
                return ResultsBuff[length / 2];
            }
            else
            {
                return (ResultsBuff[(length / 2) - 1] + ResultsBuff[length / 2]) / 2d;
            }
        }
    }
}
