/*
 * Estimates two circles in a ring-core frame: an inner separation circle and the outer ring's
 * fitted center and radius. Calculate takes the centroid of pixels above a quarter of the peak,
 * casts LINE_COUNT spokes from it with BresenLine, and samples pixel values along each spoke. On
 * each spoke, MostProminentMin on a smoothed, gamma-scaled profile gives an inner point, and an
 * intensity-weighted mean beyond it gives an outer point. FitToCircle and CircleError fit both
 * point sets and drop outliers. Gamma and aperture-mode changes clear _upToDate so the next pass
 * recomputes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using EvsaLix.Results;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.Shared;
using RingCoreProfiler.Shared.Routers;
using Fenreria.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace ResultsLib.RingCore
{
    [ComVisible(true), Guid("DE9CC082-93B0-4F99-AB5B-8DA03416CF96")]
    public class RingCoreEstimate : Calculation2D
    {
        /// <summary>
        /// The peak value both flags a weak frame and sets the clipping threshold for
        /// ClippedCentroid.
        /// </summary>
        private Fenreria.Interfaces.ResultEngine.IResult _peakCnts;

        private readonly Fenreria.Interfaces.ResultEngine.IResult _separationCenterX;
        private readonly Fenreria.Interfaces.ResultEngine.IResult _separationCenterY;
        private readonly Fenreria.Interfaces.ResultEngine.IResult _separationRadius;
        private readonly Fenreria.Interfaces.ResultEngine.IResult _ringRadius;
        private readonly Fenreria.Interfaces.ResultEngine.IResult _ringCenter;
        private readonly Fenreria.Interfaces.ResultEngine.IResult _ringCenterX;
        private readonly Fenreria.Interfaces.ResultEngine.IResult _ringCenterY;

        /// <summary>
        /// Fraction of the peak used as the centroid threshold: a peak of 4000 admits only pixels
        /// above 1000.
        /// </summary>
        private const double CLIP = 0.25;
        private const double FLAT_LIMIT = 1.0737418235000001E+08d;
        /// <summary>
        /// 20 spokes × π/10 = 2π, so the spokes cover a full turn at 18-degree spacing.
        /// </summary>
        private const int LINE_COUNT = 20;
        private const double LINE_ROTATION = Math.PI / 10.0;

        private Point clippedCenter;
        /// <summary>
        /// The larger frame dimension the _spokes rows were sized for; it starts at 0, so the first
        /// Calculate allocates them.
        /// </summary>
        private int _maxFrameSize;
        /// <summary>
        /// One row per spoke, each _maxFrameSize long. Each frame writes only the first lengths[i]
        /// entries of a row, and later entries keep earlier content.
        /// </summary>
        private (Point pt, int val)[][] _spokes = new (Point pt, int val)[LINE_COUNT][];
        /// <summary>
        /// Number of samples written into each spoke row this frame, capped at 200.
        /// </summary>
        private int[] lengths = new int[LINE_COUNT];

        /// <summary>
        /// Both kernels have 11 taps centered on index 5 and are filled in the constructor.
        /// </summary>
        private double[] GausKernal = new double[11];
        private double[] LoGKernal = new double[11];
        /// <summary>
        /// Set from the ApertureGamma setting. Until that setting arrives it is 0, which makes the
        /// profile exponent 1, a linear scale.
        /// </summary>
        private double _gamma;

        private IRingCoreApertureSettings _ringApertureSettings;
        private ICalculationSettingsContainer _settingsContainer;
        private RingCoreApertureSettingChangeRouter _apSettingRouter;

        public RingCoreEstimate()
        {
            DefaultGroup = "RingCoreGroup";
            _separationCenterX = AddResult("SeparationCenterX", ResultType.X_COORDINATE);
            _separationCenterY = AddResult("SeparationCenterY", ResultType.Y_COORDINATE);
            _separationRadius = AddResult("SeparationRadius", ResultType.RADIUS);
            _separationCenterX.Hide();
            _separationCenterY.Hide();
            _separationRadius.Hide();

            DefaultGroup = "RingGroup";
            _ringCenterX = AddResult("RingFittedCenterX", ResultType.X_COORDINATE);
            _ringCenterY = AddResult("RingFittedCenterY", ResultType.Y_COORDINATE);
            _ringRadius = AddResult("RingRadiusEstimate", ResultType.RADIUS);
            _ringCenter = AddResult("RingFittedCenter", ResultType.CENTROID);
            _ringRadius.Hide();

            // The Gaussian tap is exp(-(i-5)²/4): 1 at the center and exp(-1) ≈ 0.368 at i = 3 and
            // 7. The other kernel subtracts a wider Gaussian from twice a narrower one, giving 2 −
            // 1 = 1 at the center.
            for (int i = 0; i < GausKernal.Length; i++)
            {
                GausKernal[i] = Math.Exp(-(i - 5) * (i - 5) / 4d);
                LoGKernal[i] = (-Math.Exp(-(i - 5) * (i - 5) / 12.25)) + (2 * Math.Exp(-(i - 5) * (i - 5) / 4));
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the settings container is absent. It subscribes to
        /// gamma changes and routes aperture-mode callbacks so both mark the result stale.
        /// </summary>
        public override void InitializeDependentResults()
        {
            _peakCnts = GetDependentResult("powerEnergyPeak");

            // User settings
            _settingsContainer = _engine.GetInterfaceX("RESULT_SETTINGS_CONTAINER") as ICalculationSettingsContainer ?? throw new System.InvalidOperationException("RingCoreEstimate could not get RESULT_SETTINGS_CONTAINER");
            _settingsContainer.SettingChanged += WhenSettingValueChanges;

            // Aperture settings
            _ringApertureSettings = _engine.GetInterfaceX("RING_CORE_APERTURE_SETTINGS") as IRingCoreApertureSettings;
            _apSettingRouter = new RingCoreApertureSettingChangeRouter();

            _ringApertureSettings.AddCallback(_apSettingRouter);
            _apSettingRouter.ModeChange += (object sender) => { _upToDate = false; };
        }

        public override void Calculate()
        {
            // Rows are reallocated whenever the larger frame dimension changes: a 1280×1024 frame
            // gets 20 rows of 1280 entries.
            if (Math.Max(_lines.FrameWidth, _lines.FrameHeight) != _maxFrameSize)
            {
                _maxFrameSize = Math.Max(_lines.FrameWidth, _lines.FrameHeight);
                for (int k = 0; k < LINE_COUNT; ++k)
                {
                    _spokes[k] = new (Point pt, int val)[_maxFrameSize];
                }
            }

            // Fetched again on every pass so the current aperture Mode is read below.
            _ringApertureSettings = _engine.GetInterfaceX("RING_CORE_APERTURE_SETTINGS") as IRingCoreApertureSettings;

            // A frame whose peak is under 5% of int.MaxValue gets fixed defaults: frame-center
            // centers, a separation radius of LINE_COUNT and a ring radius of 35. A missing peak
            // makes the ratio 1, so estimation proceeds.
            if ((_peakCnts.Value ?? int.MaxValue) / int.MaxValue < 0.05)
            {
                _separationCenterX.Value = _lines.FrameWidth / 2;
                _separationCenterY.Value = _lines.FrameHeight / 2;
                _separationRadius.Value = LINE_COUNT;
                _ringCenterX.Value = _lines.FrameWidth / 2;
                _ringCenterY.Value = _lines.FrameHeight / 2;
                _ringRadius.Value = 35;
                _ringCenter.OValue = new Point(_lines.FrameWidth / 2, _lines.FrameHeight / 2);

                _upToDate = true;
                return;
            }

            (Point pt, int val) = ClippedCentroid((int)((_peakCnts.Value ?? int.MaxValue) * CLIP));
            clippedCenter = pt;
            int length = val * 3;

            int i = 0;
            double angle = 0;

            for (; i < LINE_COUNT; i++)
            {
                int x2 = (int)((length * Math.Cos(angle)) + clippedCenter.X);
                int y2 = (int)((length * Math.Sin(angle)) + clippedCenter.Y);

                // BresenLine stops at the frame border, so a spoke can hold fewer points than its
                // length.
                IList<Point> pts = BresenLine((int)clippedCenter.X, (int)clippedCenter.Y, x2, y2);

                lengths[i] = Math.Min(200, pts.Count);

                try
                {
                    for (int j = 0; j < lengths[i]; ++j)
                    {
                        // Pixel data is row-major: point (5, 2) in a 640-wide frame reads index 2
                        // × 640 + 5 = 1285.
                        _spokes[i][j] = (pts[j], ((Fenreria.Interfaces.ResultEngine.IAcceptData)_lines).Data[((int)pts[j].Y * _lines.FrameWidth) + (int)pts[j].X]);
                    }
                }
                catch (Exception) { }

                angle += LINE_ROTATION;
            }

            IList<Point> firstPts = [];
            IList<Point> lastPts = [];

            // Exponent 2^-gamma: a gamma of 1 gives 0.5, so a normalized value of 0.25 becomes
            // 0.5, lifting dim parts of the profile.
            double gamma = Math.Pow(2, -_gamma);

            for (i = 0; i < LINE_COUNT; ++i)
            {
                var pts = _spokes[i];
                IList<int> vals = [];

                // Copies the whole row, including entries beyond lengths[i].
                foreach ((_, int v) in pts)
                {
                    vals.Add(v);
                }

                // Max and Min run over the filled entries of the buffer row only.
                var filled = vals.Take(lengths[i]).DefaultIfEmpty().ToList();
                int max = filled.Max();
                int delta = max - filled.Min();

                // For a flat spoke, the indices are derived from the buffer length: a 1000-entry
                // buffer gives samples 30 and 50, limited to the last filled sample.
                if (delta < FLAT_LIMIT)
                {
                    // Flat spoke: take points at fixed 3% and 5% of the buffer length, kept within
                    // the filled entries, rather than searching.
                    firstPts.Add(pts[Math.Min((int)(pts.Length * 0.03), Math.Max(lengths[i] - 1, 0))].pt);
                    lastPts.Add(pts[Math.Min((int)(pts.Length * 0.05), Math.Max(lengths[i] - 1, 0))].pt);
                    continue;
                }

                // Each sample is divided by the spoke's filled maximum, then raised to the gamma
                // exponent.
                var logVals = vals.Select(n => Math.Pow(n / (double)max, gamma)).ToList();
                double[] blurredLine;

                // Curvature mode smooths with the difference-of-Gaussians kernel; every other mode
                // uses the Gaussian.
                if (_ringApertureSettings.Mode == AutoApertureMode.Curvature)
                {
                    blurredLine = Convolve1D(logVals, LoGKernal);
                }
                else
                {
                    blurredLine = Convolve1D(logVals, GausKernal);
                }

                // The search covers only convolution outputs built entirely from filled samples:
                // 200 filled samples give 190 valid outputs.
                int index = MostProminentMin(blurredLine, lengths[i] - GausKernal.Length + 1);
                // Convolution output k covers inputs k..k+10 and is centered on k+5, so adding 5
                // maps the minimum back to a spoke sample.
                index = Math.Max(index + 5, 0);

                firstPts.Add(pts[index].pt);

                // The outer point is the intensity-weighted mean position of samples from the
                // separation point up to the last valid convolution position.
                Point p = new Point();
                long weight = 0;
                for (int j = index; j < lengths[i] - GausKernal.Length + 1; j++)
                {
                    p.X += pts[j].val * pts[j].pt.X;
                    p.Y += pts[j].val * pts[j].pt.Y;
                    weight += pts[j].val;
                }

                if (weight > 0)
                {
                    p.X = p.X / weight;
                    p.Y = p.Y / weight;
                }
                else
                {
                    // With zero total weight, the outer point falls back to the separation point
                    // itself.
                    p = pts[index].pt;
                }

                lastPts.Add(p);
            }

            var firstValues = FitToCircle(firstPts);
            var lastValues = FitToCircle(lastPts);

            (IList<double> circleErr, double avgError) firstCircleError = CircleError(firstPts, firstValues.Item1, firstValues.Item2);
            (IList<double> circleErr, double avgError) lastCircleError = CircleError(lastPts, lastValues.Item1, lastValues.Item2);

            // The loop walks backwards so RemoveAt does not shift indices still to be visited. A
            // point is dropped when its residual exceeds 2.5 times the RMS residual, and each list
            // is filtered separately.
            for (i = firstPts.Count - 1; i >= 0; i--)
            {
                if (firstCircleError.circleErr[i] > 2.5)
                {
                    firstPts.RemoveAt(i);
                }

                if (lastCircleError.circleErr[i] > 2.5)
                {
                    lastPts.RemoveAt(i);
                }
            }

            // avgError is RMS residual over radius, so an error above 20% of the radius counts as
            // a poor fit. In that case the clipped centroid and the unfiltered radii are
            // published, and neither _ringCenter nor _upToDate is set.
            if (firstCircleError.avgError > 0.2 || lastCircleError.avgError > 0.2)
            {
                _separationCenterX.Value = clippedCenter.X;
                _separationCenterY.Value = clippedCenter.Y;
                _separationRadius.Value = firstValues.Item1;
                _ringCenterX.Value = clippedCenter.X;
                _ringCenterY.Value = clippedCenter.Y;
                _ringRadius.Value = lastValues.Item1;
                return;
            }

            // A set is fitted again only when points were removed from it.
            if (firstPts.Count < firstCircleError.circleErr.Count)
            {
                firstValues = FitToCircle(firstPts);
            }

            if (lastPts.Count < lastCircleError.circleErr.Count)
            {
                lastValues = FitToCircle(lastPts);
            }

            // FitToCircle returns NaN when given no points. Fallbacks use the clipped centroid and
            // fractions of the spoke length; length 180 gives radii 45 (integer division) and 126.
            if (double.IsNaN(firstValues.Item2.X))
            {
                firstValues.Item2.X = clippedCenter.X;
            }

            if (double.IsNaN(firstValues.Item2.Y))
            {
                firstValues.Item2.Y = clippedCenter.Y;
            }

            if (double.IsNaN(firstValues.Item1))
            {
                firstValues.Item1 = length / 4;
            }

            if (double.IsNaN(lastValues.Item2.X))
            {
                lastValues.Item2.X = clippedCenter.X;
            }

            if (double.IsNaN(lastValues.Item2.Y))
            {
                lastValues.Item2.Y = clippedCenter.Y;
            }

            if (double.IsNaN(lastValues.Item1))
            {
                lastValues.Item1 = length * 0.7;
            }

            _separationCenterX.Value = firstValues.Item2.X;
            _separationCenterY.Value = firstValues.Item2.Y;
            _separationRadius.Value = firstValues.Item1;
            _ringCenterX.Value = lastValues.Item2.X;
            _ringCenterY.Value = lastValues.Item2.Y;
            _ringRadius.Value = lastValues.Item1;
            _ringCenter.OValue = new Point(lastValues.Item2.X, lastValues.Item2.Y);

            _upToDate = true;
        }

        /// <summary>
        /// Returns the index of the local minimum with the largest prominence among the first
        /// length entries, or 0 when none has positive prominence. data needs at least two entries.
        /// Example: [5,2,4,1,6] has minima at 1 and 3; prominences are min(5,4) − 2 = 2 and
        /// min(5,6) − 1 = 4, so 3 is returned.
        /// </summary>
        public int MostProminentMin(double[] data, int length)
        {
            List<int> minIndex = [];
            List<int> maxIndex = [];

            List<double> prominence = [];

            // Ends count as maxima when the series falls away from them, so an edge can bound a
            // minimum.
            if (data[0] >= data[1])
            {
                maxIndex.Add(0);
            }

            if (length > 1 && data[length - 2] <= data[length - 1])
            {
                maxIndex.Add(length - 1);
            }

            // An interior point is a maximum if it rises then does not rise, and a minimum if it
            // falls then does not fall.
            for (int i = 1; i < length - 1; i++)
            {
                if (data[i - 1] < data[i] && data[i] >= data[i + 1])
                {
                    maxIndex.Add(i);
                }
                else if (data[i - 1] > data[i] && data[i] <= data[i + 1])
                {
                    minIndex.Add(i);
                }
            }

            double minProm = 0;
            int minInd = 0;

            for (int i = 0; i < minIndex.Count; ++i)
            {
                int highLeftInx = 0;
                int highRightInx = 0;

                // The left bound is the nearest earlier minimum that is lower; without one, the
                // bound is index 0.
                for (int j = i - 1; j >= 0; --j)
                {
                    if (data[minIndex[j]] < data[minIndex[i]])
                    {
                        highLeftInx = minIndex[j];
                        break;
                    }
                    if (j == 0)
                    {
                        highLeftInx = 0;
                    }
                }

                for (int j = i + 1; j < minIndex.Count; ++j)
                {
                    if (data[minIndex[j]] < data[minIndex[i]])
                    {
                        highRightInx = minIndex[j];
                        break;
                    }
                    if (j == minIndex.Count - 1)
                    {
                        highRightInx = length - 1;
                    }
                }

                // When no lower minimum exists to the right, the bound is the last index.
                if (highRightInx == 0)
                {
                    highRightInx = length - 1;
                }

                int maxLeftIdx = minIndex[i];
                int maxRightIdx = minIndex[i];

                // Finds the highest maximum on each side within the bounds, starting from the
                // minimum's own value.
                foreach (var itm in maxIndex)
                {
                    if (itm >= highLeftInx && itm <= minIndex[i])
                    {
                        if (data[itm] > data[maxLeftIdx])
                        {
                            maxLeftIdx = itm;
                        }
                    }
                    else if (itm >= minIndex[i] && itm <= highRightInx)
                    {
                        if (data[itm] > data[maxRightIdx])
                        {
                            maxRightIdx = itm;
                        }
                    }
                }

                // Prominence is the lower of the two side peaks minus the minimum's value.
                double localMax = Math.Min(data[maxLeftIdx], data[maxRightIdx]);

                prominence.Add(localMax - data[minIndex[i]]);

                double lMax = Math.Min(data[maxLeftIdx], data[maxRightIdx]) - data[minIndex[i]];
                if (lMax > minProm)
                {
                    minProm = lMax;
                    minInd = minIndex[i];
                }
            }

            return minInd;
        }

        /// <summary>
        /// Algebraic circle fit that returns (radius, center). Points are centered on their mean,
        /// averaged moments form a cubic in t, and Newton steps from t = 0 find a root. The center
        /// offset and radius follow from that root.
        /// </summary>
        public (double, Point) FitToCircle(IList<Point> points)
        {
            double Sum_u = 0;
            double Sum_v = 0;

            foreach (Point p in points)
            {
                Sum_u += p.X;
                Sum_v += p.Y;
            }

            // With an empty list these means become NaN, and every later value inherits that.
            Sum_u = Sum_u / points.Count;
            Sum_v = Sum_v / points.Count;

            double Suu = 0;
            double Suv = 0;
            double Svv = 0;
            double Suuu = 0;
            double Suvv = 0;
            double Svvv = 0;

            foreach (Point p in points)
            {
                double x = p.X - Sum_u;
                double y = p.Y - Sum_v;
                double z = (x * x) + (y * y);
                Suv += x * y;
                Suu += x * x;
                Svv += y * y;
                Suuu += x * z;
                Suvv += y * z;
                Svvv += z * z;
            }

            Suu = Suu / points.Count;
            Suv = Suv / points.Count;
            Svv = Svv / points.Count;
            Suuu = Suuu / points.Count;
            Suvv = Suvv / points.Count;
            Svvv = Svvv / points.Count;

            // These coefficients define y(t) = RQuad + t·(RLinCon + t·(RLin + t·RCon)).
            double P = Suu + Svv;
            double Q = (Suu * Svv) - (Suv * Suv);
            double R = Svvv - (P * P);
            double RCon = 4 * P;
            double RLin = (-3 * P * P) - Svvv;
            double RLinCon = (R * P) + (4 * Q * P) - (Suuu * Suuu) - (Suvv * Suvv);
            double RQuad = (Suuu * ((Suuu * Svv) - (Suvv * Suv))) + (Suvv * ((Suvv * Suu) - (Suuu * Suv))) - (R * Q);
            // D = 2·RLin and C = 3·RCon, so the loop's n is the derivative of y(t).
            double D = RLin + RLin;
            double C = RCon + RCon + RCon;

            double t = 0;
            double yt = RQuad;

            // The loop runs at most 20 Newton steps. It stops on a zero derivative, a step that
            // leaves t unchanged, or a step that fails to reduce |y|.
            for (int iter = 0; iter < 20; iter++)
            {
                double n = RLinCon + (t * (D + (C * t)));
                if (n == 0)
                {
                    break;
                }

                double t2 = t - (yt / n);
                if (t2 == t)
                {
                    break;
                }

                double y2 = RQuad + (t2 * (RLinCon + (t2 * (RLin + (t2 * RCon)))));
                if (Math.Abs(y2) >= Math.Abs(yt))
                {
                    break;
                }

                t = t2;
                yt = y2;
            }

            // Solves for the center offset (aFit, bFit) from the centroid. The radius is
            // sqrt(aFit² + bFit² + P), with P the mean squared distance from the centroid.
            double Suu2 = (t * t) - (P * t) + Q;
            double aFit = ((Suuu * (Svv - t)) - (Suvv * Suv)) / Suu2 / 2;
            double bFit = ((Suvv * (Suu - t)) - (Suuu * Suv)) / Suu2 / 2;

            return (Math.Sqrt((aFit * aFit) + (bFit * bFit) + P), new Point(aFit + Sum_u, bFit + Sum_v));
        }

        /// <summary>
        /// Scans the frame row-major, wrapping x at FrameWidth. Returns the value-weighted centroid
        /// of pixels strictly above clip, plus the larger of their x and y extents. Pixels above
        /// clip at x 40..100 and y 50..90 give extent max(60, 40) = 60.
        /// </summary>
        public (Point, int) ClippedCentroid(int clip)
        {
            int x = 0, y = 0;

            double sum_X = 0;
            double sum_Y = 0;

            long sum = 0;

            int xMin = int.MaxValue;
            int xMax = 0;
            int yMin = int.MaxValue;
            int yMax = 0;

            foreach (var val in ((Fenreria.Interfaces.ResultEngine.IAcceptData)_lines).Data)
            {
                if (val > clip)
                {
                    sum += val;
                    sum_X += (double)x * (double)val;
                    sum_Y += (double)y * (double)val;

                    xMin = x < xMin ? x : xMin;
                    xMax = x > xMax ? x : xMax;

                    yMin = y < yMin ? y : yMin;
                    yMax = y > yMax ? y : yMax;
                }

                x++;
                if (x == _lines.FrameWidth)
                {
                    y++;
                    x = 0;
                }
            }

            Point pt = new Point(sum_X / sum, sum_Y / sum);

            return (pt, Math.Max(xMax - xMin, yMax - yMin));
        }

        /// <summary>
        /// Returns each point's residual divided by the RMS residual, plus RMS over radius. For r =
        /// 10 and distances 9 and 11: RMS 1, normalized errors 1 and 1, average error 0.1.
        /// </summary>
        private (IList<double>, double) CircleError(IList<Point> points, double r, Point center)
        {
            List<double> distances = [];
            List<double> circleErr = [];

            for (int i = 0; i < points.Count; i++)
            {
                distances.Add((points[i] - center).Length);
            }

            double rms = Math.Sqrt(distances.Average(v => ((v - r) * (v - r))));

            for (int i = 0; i < points.Count; i++)
            {
                circleErr.Add(Math.Abs((distances[i] - r)) / rms);
            }

            return (circleErr, rms / r);
        }

        /// <summary>
        /// Valid-mode sliding dot product with no kernel flip: 200 inputs and 11 taps give 190
        /// outputs.
        /// </summary>
        private static double[] Convolve1D(IList<double> input, double[] kernel)
        {
            double[] output = new double[input.Count - kernel.Length + 1];

            for (int i = 0; i < output.Length; i++)
            {
                double sum = 0;
                for (int j = 0; j < kernel.Length; j++)
                {
                    sum += input[i + j] * kernel[j];
                }
                output[i] = sum;
            }

            return output;
        }

        // Bressenham line function to clip the image. Adapted from https://rosettacode.org/wiki/Bitmap/Bresenham%27s_line_algorithm#C
        private IList<Point> BresenLine(int x, int y, int x2, int y2)
        {
            // Steps one pixel at a time along the dominant axis. An accumulator of the minor-axis
            // distance decides when to take a diagonal step instead: from (10,10) to (14,12) this
            // gives (10,10), (11,11), (12,11), (13,12), (14,12).
            List<Point> linePts = [];

            int Sx = x2 - x;
            int Sy = y2 - y;

            int X0 = 0;
            int Y0 = 0;
            int X1 = 0;
            int Y1 = 0;

            // X0/Y0 is the diagonal step direction; X1/Y1 is the straight step along the dominant
            // axis.
            if (Sx < 0)
            {
                X0 = -1;
            }
            else if (Sx > 0)
            {
                X0 = 1;
            }

            if (Sy < 0)
            {
                Y0 = -1;
            }
            else if (Sy > 0)
            {
                Y0 = 1;
            }

            if (Sx < 0)
            {
                X1 = -1;
            }
            else if (Sx > 0)
            {
                X1 = 1;
            }

            int longest = Math.Abs(Sx);
            int shortest = Math.Abs(Sy);

            // When |Sy| ≥ |Sx|, y is dominant, so the straight step moves along y and the counts
            // swap.
            if (longest <= shortest)
            {
                longest = Math.Abs(Sy);
                shortest = Math.Abs(Sx);

                if (Sy < 0)
                {
                    Y1 = -1;
                }
                else if (Sy > 0)
                {
                    Y1 = 1;
                }

                X1 = 0;
            }

            // Starting the accumulator at half the longest span centers the minor-axis steps along
            // the line.
            int numerator = longest >> 1;

            for (int i = 0; i <= longest; i++)
            {
                // Stops at the first point on or beyond the border, which also excludes row 0 and
                // column 0.
                if (x <= 0 || x >= _lines.FrameWidth || y <= 0 || y >= _lines.FrameHeight)
                {
                    break;
                }

                linePts.Add(new Point(x, y));

                numerator += shortest;

                if (numerator >= longest)
                {
                    numerator = numerator - longest;
                    x = x + X0;
                    y = y + Y0;
                }
                else
                {
                    x = x + X1;
                    y = y + Y1;
                }
            }

            return linePts;
        }

        /// <summary>
        /// Only the ApertureGamma key is handled. It stores the new exponent source and marks the
        /// result stale.
        /// </summary>
        private void WhenSettingValueChanges(object sender, CalculationSettingChangeEventArgs e)
        {
            if (e.Key == (CalculationSettingKey)RCProgrammableSettings.ApertureGamma)
            {
                _gamma = (double)e.Value;
                _upToDate = false;
            }
        }
    }
}
