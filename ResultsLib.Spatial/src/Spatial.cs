using System;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

namespace ResultsLib.Spatial
{
    /// <summary>
    /// The beam's basic results from the pixels inside the partition or aperture: its total and
    /// peak counts, where the peak lies, its centroid, and its second-moment (D4σ) widths along
    /// x and y and diameter, all in pixels, with the orientation of its principal axes and its
    /// ellipticity and eccentricity. The other libraries depend on these (ResultNames gives the names).
    /// </summary>
    public class Spatial : Calculation2D
    {
        private readonly IResult _total;
        private readonly IResult _peak;
        private readonly IResult _peakX;
        private readonly IResult _peakY;
        private readonly IResult _centroidX;
        private readonly IResult _centroidY;
        private readonly IResult _d4SigmaX;
        private readonly IResult _d4SigmaY;
        private readonly IResult _d4Sigma;
        private readonly IResult _orientation;
        private readonly IResult _ellipticity;
        private readonly IResult _eccentricity;

        public Spatial()
        {
            Name = "Spatial";
            DefaultGroup = "spatial";
            _total = AddResult(ResultNames.TOTAL, ResultType.Intensity);
            _peak = AddResult(ResultNames.PEAK, ResultType.Intensity);
            _peakX = AddResult(ResultNames.PEAK_X, ResultType.CentroidX);
            _peakY = AddResult(ResultNames.PEAK_Y, ResultType.CentroidY);
            _centroidX = AddResult(ResultNames.CENTROID_X, ResultType.CentroidX);
            _centroidY = AddResult(ResultNames.CENTROID_Y, ResultType.CentroidY);
            _d4SigmaX = AddResult(ResultNames.D4SIGMA_X, ResultType.ResultBeamWidth);
            _d4SigmaY = AddResult(ResultNames.D4SIGMA_Y, ResultType.ResultBeamWidth);
            _d4Sigma = AddResult(ResultNames.D4SIGMA, ResultType.ResultBeamWidth);
            _orientation = AddResult(ResultNames.ORIENTATION, ResultType.Degrees);
            _ellipticity = AddResult(ResultNames.ELLIPTICITY, ResultType.Fraction);
            _eccentricity = AddResult(ResultNames.ECCENTRICITY, ResultType.Fraction);
        }

        /// <summary>
        /// Sums the moments of the counts over each row of the region. Without counts there is no
        /// centroid or width, and those results are cleared.
        /// </summary>
        public override void Calculate()
        {
            var data = _lines.Data;
            var width = _lines.FrameWidth;
            double total = 0, sumX = 0, sumY = 0, sumXX = 0, sumYY = 0, sumXY = 0;
            var peak = int.MinValue;
            int peakX = 0, peakY = 0;
            _lines.Direction = Orientation.Horizontal;
            foreach (var line in _lines.Lines)
            {
                var y = (int)line.Start.Y;
                var x0 = (int)line.Start.X;
                for (var x = x0; x < x0 + line.Count; x++)
                {
                    var value = data[y * width + x];
                    if (value > peak)
                    {
                        peak = value;
                        peakX = x;
                        peakY = y;
                    }

                    total += value;
                    sumX += (double)value * x;
                    sumY += (double)value * y;
                    sumXX += (double)value * x * x;
                    sumYY += (double)value * y * y;
                    sumXY += (double)value * x * y;
                }
            }

            _total.Value = total;
            _peak.Value = peak == int.MinValue ? (double?)null : peak;
            _peakX.Value = peak == int.MinValue ? (double?)null : peakX;
            _peakY.Value = peak == int.MinValue ? (double?)null : peakY;
            if (total <= 0)
            {
                _centroidX.Value = _centroidY.Value = _d4SigmaX.Value = _d4SigmaY.Value = _d4Sigma.Value = null;
                _orientation.Value = _ellipticity.Value = _eccentricity.Value = null;
                return;
            }

            var cx = sumX / total;
            var cy = sumY / total;
            _centroidX.Value = cx;
            _centroidY.Value = cy;
            // D4σ is four times the standard deviation of the counts about the centroid; the beam's
            // D4σ diameter is 2√2 times the root of the two variances' sum.
            var varianceX = Math.Max(0, sumXX / total - cx * cx);
            var varianceY = Math.Max(0, sumYY / total - cy * cy);
            _d4SigmaX.Value = 4 * Math.Sqrt(varianceX);
            _d4SigmaY.Value = 4 * Math.Sqrt(varianceY);
            _d4Sigma.Value = 2 * Math.Sqrt(2) * Math.Sqrt(varianceX + varianceY);

            // The principal axes (ISO 11146): the major axis lies at the orientation (radians from the
            // x axis); the ellipticity is the minor width over the major, the eccentricity √(1 - ε²).
            var covariance = sumXY / total - cx * cy;
            var spread = Math.Sqrt((varianceX - varianceY) * (varianceX - varianceY) + 4 * covariance * covariance);
            var major = varianceX + varianceY + spread;
            var ratio = Math.Max(0, varianceX + varianceY - spread) / major;
            _orientation.Value = 0.5 * Math.Atan2(2 * covariance, varianceX - varianceY);
            _ellipticity.Value = major > 0 ? Math.Sqrt(ratio) : (double?)null;
            _eccentricity.Value = major > 0 ? Math.Sqrt(1 - ratio) : (double?)null;
        }
    }
}
