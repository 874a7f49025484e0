namespace ResultsLib.Gaussian
{
    using EvsaLix.Results;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;
    using System;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// RoughnessOfFit class
    /// I.2.c.
    /// </summary>
    public class RoughnessOfFit : Calculation2D
    {
        private IResult _peak; // peak value
        private IResult _gaussData;

        private IResult _roughnessOfFit; // roughness of fit parameter

        /// <summary>
        /// RoughnessOfFit constructor
        /// </summary>
        public RoughnessOfFit()
        {
            Name = "gaussianRoughnessOfFit";
            DefaultGroup = "gaussian";

            _roughnessOfFit = AddResult("gaussianRoughnessOfFit", ResultType.Long);
            _roughnessOfFit.ISO = true;
            _roughnessOfFit.ISOReference = "13694 3.3.1";
        }

        /// <summary>
        /// Initializes dependent results
        /// </summary>
        public override void InitializeDependentResults()
        {
            // get results from the enigine that this calculation depends upon
            _peak = GetDependentResult("powerEnergyPeak");
            _gaussData = GetDependentResult("GaussData");
        }

        /// <summary>
        /// Calculates result values from input data
        /// </summary>
        public override void Calculate()
        {
            // If Gauss published null, indexing throws inside Parallel.ForEach, which surfaces as
            // an AggregateException.
            long[,] gaussDataValues = (long[,])_gaussData.OValue;
            long diffMax = 0;

            int[] data = _lines.Data;
            int frameWidth = _lines.FrameWidth;

            Parallel.ForEach(_lines.Lines, (ILineDef line) =>
            {
                // Each line keeps its own maximum, so the lock is taken once per line rather than
                // once per pixel.
                long approxDiffMax = 0;
                Point start = line.Start;
                int y = (int)start.Y;
                // loop x
                int endSegment = (int)line.End.X + 1;
                for (int x = (int)start.X; x < endSegment; x++) // i.e. for each pixel to be analyzed in a line segment
                {
                    // Measured data is row-major with _lines.FrameWidth as the stride, while
                    // GaussData is indexed [x, y].
                    long diff = Math.Abs(data[y * frameWidth + x] - gaussDataValues[x, y]);
                    if (diff > approxDiffMax) // Just do a max comparison. No need to add up diff values across the frame.
                    {
                        approxDiffMax = diff;
                    }
                }

                lock (this) // put a lock in place as we are updating a field outside of the scope of this lambda expression
                {
                    if (approxDiffMax > diffMax) // diffMax is recorded for the frame and needs to be converted to percent value
                    {
                        diffMax = approxDiffMax;
                    }
                }
            }
            ); // end parallel.foreach



            // The largest single-pixel difference between measured and fitted counts, taken
            // relative to the measured peak.
            _roughnessOfFit.Value = diffMax / _peak.Value;
        }
    }
}
