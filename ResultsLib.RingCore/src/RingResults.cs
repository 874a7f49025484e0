/*
 * Computes basic ring metrics from the pixels on the frame's lines: intensity-weighted centroid,
 * mean diameter, four-sigma width, inner and outer diameters, total, peak intensity and power
 * density. Calculate makes one parallel pass that builds per-line sums and merges them under a
 * lock, then derives every result from the merged sums. Radii are measured from the fitted center,
 * or from the frame's middle when that center is missing. The spread is measured around the
 * estimated radius from a dependent result.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using Fenreria.ResultEngine;
using Fenreria.Interfaces.ResultEngine;
using EvsaLix.Results;
using RingCoreProfiler.Interfaces.ResultEngine;

namespace ResultsLib.RingCore
{
    public class RingResults : Calculation2D, IRingCalculation
    {
        /// <summary>
        /// Result for diameter
        /// </summary>
        private readonly IResult _ringDiameter;

        /// <summary>
        /// Result for centroid's X coordinate
        /// </summary>
        private readonly IResult _ringCentroidX;

        /// <summary>
        /// Result for centroid's Y coordinate
        /// </summary>
        private readonly IResult _ringCentroidY;

        /// <summary>
        /// Result for width 4 sigma
        /// </summary>
        private readonly IResult _ringWidth4Sigma;

        /// <summary>
        /// Result for inner diameter
        /// </summary>
        private readonly IResult _ringInnerDiameter;

        /// <summary>
        /// Result for outer diameter
        /// </summary>
        private readonly IResult _ringOuterDiameter;

        /// <summary>
        /// Result for total power
        /// </summary>
        private readonly IResult _ringTotal;

        /// <summary>
        /// Result for power density
        /// </summary>
        private readonly IResult _ringPowerDensity;

        /// <summary>
        /// Result for peak intensity
        /// </summary>
        private readonly IResult _ringPeakIntensity;

        /// <summary>
        /// Result for centroid point
        /// </summary>
        private readonly IResult _ringCentroid;

        /// <summary>
        /// Result for establishing Center's X coordinate
        /// </summary>
        private IResult _centerBasisResultX;

        /// <summary>
        /// Result for establishing Center's Y coordinate
        /// </summary>
        private IResult _centerBasisResultY;

        /// <summary>
        /// Result for establishing estimated radius for calculations
        /// </summary>
        private IResult _ringRadiusEst;

        /// <summary>
        /// Fitted center
        /// </summary>
        private Point _centerBasis;

        /// <summary>
        /// Registers the ring results. Total, power density and peak intensity are hidden here, but
        /// they are still looked up by name as dependent results by the Fourier and power-energy
        /// calculations.
        /// </summary>
        public RingResults() : base()
        {
            DefaultGroup = "RingGroup";
            Name = "Ring Results";

            _ringDiameter = AddResult("RingMeanDiameter", EvsaLix.Results.ResultType.Length);
            _ringCentroidX = AddResult("RingCentroidX", EvsaLix.Results.ResultType.DisplayablePositionX);
            _ringCentroidY = AddResult("RingCentroidY", EvsaLix.Results.ResultType.DisplayablePositionY);
            _ringWidth4Sigma = AddResult("RingFourSigmaWidth", EvsaLix.Results.ResultType.Length);
            _ringInnerDiameter = AddResult("RingInnerDiameter", EvsaLix.Results.ResultType.Length);
            _ringOuterDiameter = AddResult("RingOuterDiameter", EvsaLix.Results.ResultType.Length);
            _ringTotal = AddResult("RingTotal", EvsaLix.Results.ResultType.DoublePower);
            _ringTotal.Hide();
            _ringPowerDensity = AddResult("RingPowerDensity", EvsaLix.Results.ResultType.DoublePE);
            _ringPowerDensity.Hide();
            _ringPeakIntensity = AddResult("RingPeakIntensity", EvsaLix.Results.ResultType.DoublePE);
            _ringPeakIntensity.Hide();
            _ringCentroid = AddResult("RingCentroid", EvsaLix.Results.ResultType.Point);
        }

        public override void InitializeDependentResults()
        {
            _centerBasisResultX = GetDependentResult("RingFittedCenterX");
            _centerBasisResultY = GetDependentResult("RingFittedCenterY");
            // The radius estimate is the reference for the spread sums; a missing value falls back
            // in Calculate.
            _ringRadiusEst = GetDependentResult("RingRadiusEstimate");
        }

        public override void Calculate()
        {
            int _pixelNum = 0;
            double totalIntensity = 0;
            double IXsum = 0;
            double IYsum = 0;
            // Starts at int.MinValue so that any pixel value replaces it; with no pixels it stays
            // there.
            int peakIntensity = int.MinValue;
            double sumIOverR = 0;
            double sumIR2 = 0;
            // A missing estimate becomes 0, so the spread is then measured from the center itself.
            double estRad = _ringRadiusEst.Value ?? default;
            int[] data = _lines.Data;
            int frameWidth = _lines.FrameWidth;
            // Falls back to the frame's middle when no fitted center is available; this is integer
            // division, so a width of 101 gives 50.
            _centerBasis = new Point(
                _centerBasisResultX.Value ?? frameWidth / 2,
                _centerBasisResultY.Value ?? _lines.FrameHeight / 2);

            object syncLock = new object();
            Parallel.ForEach(
                _lines.Lines,
                delegate (ILineDef line)
                {
                    // Per-line sums keep locking out of the inner loop; they are merged once per
                    // line below.
                    int lpixelNum = 0;
                    double ltotalIntensity = 0;
                    double lIXSum = 0;
                    double lIYSum = 0;
                    int lpeakIntensity = int.MinValue;
                    double lsumIOverR = 0;
                    double lIR2 = 0;
                    // Each line is one row at Start.Y, read from Start.X to End.X inclusive.
                    int y = (int)line.Start.Y;

                    for (int x = (int)line.Start.X; x <= (int)line.End.X; ++x)
                    {
                        var val = data[y * frameWidth + x];
                        ++lpixelNum;
                        ltotalIntensity += val;
                        lIXSum += (double)x * val;
                        lIYSum += (double)y * val;
                        lpeakIntensity = Math.Max(lpeakIntensity, val);
                        var currentRadius =
                            Math.Sqrt(((x - _centerBasis.X) * (x - _centerBasis.X)) 
                            +((y - _centerBasis.Y) * (y - _centerBasis.Y)));
                        // Pixels within half a pixel of the center are left out of the radial
                        // sums, because dividing by a radius near zero would dominate them. They
                        // still count toward the total, the centroid and the peak.
                        if (currentRadius >= 0.5)
                        {
                            var ratio = val / currentRadius;
                            lsumIOverR += ratio;
                            var tmp = (currentRadius - estRad);
                            lIR2 += ratio * tmp * tmp;
                        }
                    }

                    lock (syncLock)
                    {
                        _pixelNum += lpixelNum;
                        totalIntensity += ltotalIntensity;
                        IXsum += lIXSum;
                        IYsum += lIYSum;
                        // The peak is merged with Max rather than summed.
                        peakIntensity = Math.Max(peakIntensity, lpeakIntensity);
                        sumIOverR += lsumIOverR;
                        sumIR2 += lIR2;
                    }
                });

            var cX = IXsum / totalIntensity;
            var cY = IYsum / totalIntensity;
            _ringCentroidX.Value = cX;
            _ringCentroidY.Value = cY;
            // Total intensity over the sum of intensity divided by radius is the mean radius with
            // weights I/r. Example: two pixels of value 1 at radii 1 and 3 give 2 / (1 + 1/3) =
            // 1.5.
            var r = totalIntensity / sumIOverR;
            _ringDiameter.Value = r * 2;
            double? tmp = r - estRad;
            const double sizeOfFour = 4.0;
            // The second moment about the estimated radius, minus the squared offset of r from
            // that estimate, gives the variance about r itself.
            var sigma2 = sumIR2 / sumIOverR - tmp * tmp;
            var r4S = sizeOfFour * Math.Sqrt(sigma2 ?? default);
            // The area is taken as the circumference times the four-sigma width and becomes the
            // denominator for power density.
            var ringArea = 2 * Math.PI * r * r4S;
            _ringWidth4Sigma.Value = r4S;
            // Inner and outer diameters are the mean diameter minus and plus the full four-sigma
            // width.
            _ringInnerDiameter.Value = r * 2 - r4S;
            _ringOuterDiameter.Value = r * 2 + r4S;
            _ringPeakIntensity.Value = peakIntensity;
            _ringPowerDensity.Value = totalIntensity / ringArea;
            _ringTotal.Value = totalIntensity;
            _ringCentroid.OValue = new Point(cX, cY);
        }
    }
}
