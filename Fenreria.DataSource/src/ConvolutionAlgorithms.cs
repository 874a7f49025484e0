using System.Collections.Generic;

namespace Fenreria.DataSource
{
    /// <summary>
    /// The low-pass kernels that the processor convolves frames with: width, height, then the
    /// weights row by row. The processor divides each sum by the sum of the weights. LPF1 averages
    /// its window evenly, LPF2 weights the centre twice, LPF3 is the binomial 1-2-1 kernel; COPY
    /// leaves each pixel as it is.
    /// </summary>
    public static class ConvolutionAlgorithms
    {
        public static readonly List<int> COPY = new List<int> { 1, 1, 1 };

        public static readonly List<int> LPF1_3X3 = Even(3);

        public static readonly List<int> LPF1_5X5 = Even(5);

        public static readonly List<int> LPF1_7X7 = Even(7);

        public static readonly List<int> LPF2_3X3 = new List<int> { 3, 3, 1, 1, 1, 1, 2, 1, 1, 1, 1 };

        public static readonly List<int> LPF3_3X3 = new List<int> { 3, 3, 1, 2, 1, 2, 4, 2, 1, 2, 1 };

        private static List<int> Even(int size)
        {
            var kernel = new List<int> { size, size };
            for (int i = 0; i < size * size; i++)
                kernel.Add(1);
            return kernel;
        }
    }
}
