namespace ResultsLib._1D
    {
    using EvsaLix.Results;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;
    using System;
    using System.Windows;

    /// <summary>
    /// A result calculation for the D4Sigma for an X direction cross section.
    /// </summary>
    public class D4Sigma1DX : Calculation1D
        {
        private IResult _centroidX, _totalX, _d4SigmaX; 

        /// <summary>
        /// Constructor
        /// </summary>
        public D4Sigma1DX()
            {
           _d4SigmaX = AddResult( "d4Sigma1D_XM_", ResultType.Distance1D);
            _d4SigmaX.Hide();
            }

        /// <summary>
        /// Initializes the Dependent Results
        /// </summary>
        public override void InitializeDependentResults()
            {
            _totalX = GetDependentResult("Total1DX");
            _centroidX = GetDependentResult("centroid1DX");
            }

        /// <summary>
        /// Performs the Calculate. Specifically sets the D4Sigma Value property value  to the value calculated by CalcD4Sigma 
        /// for the horizontal line for the X direction cross section.
        /// </summary>
        public override void Calculate()
            {
            _d4SigmaX.Value = CalcD4Sigma(HorizontalLine, _totalX, _centroidX );
            }

        /// <summary>
        /// Calculate the D4Sigma with the IScanLine and total and centroid results
        /// </summary>
        /// <param name="line">The IScanLine with the underlying image data</param>
        /// <param name="total">The Result of the total of the data for the line</param>
        /// <param name="centroid">The Result of the centroid of the data for the line</param>
        /// <returns>The computed D4Sigma as a double</returns>
        public static double? CalcD4Sigma(IScanLine line, IResult total, IResult centroid )
            {
            // A zero total would divide by zero below, so the width is reported as absent.
            if (total.Value == 0)
                {
                return null;
                }

            // The centroid is a sample index along the line, matching i below. The line is read
            // from its current position, so it must be at its start.
            double sum = centroid.Value.Value;
            double variance = 0.0;
            int i, intensity;
            double delta;

            for (i = 0; i < line.Count; ++i)
                {
                intensity = line.GetValueAndAdvance();
                delta = i - sum;
                variance += (delta * delta) * intensity;
                }
            // This is the second moment about the centroid. For example, intensities 1, 2, 1 at
            // indices 0..2 with total 4 and centroid 1 give variance 0.5 and D4Sigma 4 × 0.707 ≈
            // 2.83.
            double result = variance / total.Value.Value;
            double d4Sigma = 4.0 * Math.Sqrt( result );

            // Correction factor for lines that are neither horizontal nor vertical

            double deltaX = Math.Abs( line.End.X - line.Start.X);
            double deltaY = Math.Abs( line.End.Y - line.Start.Y);
            // The factor is 1 for axis-aligned lines and √2 ≈ 1.414 for a 45° line.
            if ( !(deltaX == 0 || deltaY == 0))
                {
                d4Sigma = d4Sigma * Math.Sqrt( deltaX * deltaX + deltaY * deltaY)/ Math.Max( deltaX, deltaY);
                }

            return d4Sigma;
            }
        }
    }
