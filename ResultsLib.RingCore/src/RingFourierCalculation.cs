/*
 * Builds angle-resolved profiles of a ring image. It expands the pixel intensities around a fitted
 * center into complex Fourier coefficients, then samples the series at evenly spaced angles.
 * Calculate reads the fitted center, total, mean diameter and four-sigma width from dependent
 * results bound in InitializeDependentResults. It then sums power, radius-weighted and variance
 * coefficients over the frame's lines in parallel, normalizes them, and writes power, mean-radius
 * and standard-deviation curves plus two scalar spreads. When the heat diffusion simulation is on,
 * travel speed and thermal diffusivity limit how many harmonics are kept and damp the higher ones.
 * A setting change only marks the result stale and reuses the stored coefficients, while each new
 * frame forces a full pass over the pixels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Numerics;
using System.Threading.Tasks;
using Fenreria.ResultEngine;
using Fenreria.Interfaces.ResultEngine;
using RingCoreProfiler.Shared;
using RingCoreProfiler.Interfaces.ResultEngine;
using EvsaLix.Results;

namespace ResultsLib.RingCore
{
    public class RingFourierCalculation : Calculation2D, IRingCalculation
    {
        /// <summary>
        /// Upper bound on harmonics. Every coefficient array is sized to it, so the active count
        /// can shrink but never exceed it.
        /// </summary>
        private const int COEFFICIENTS = 12;
        /// <summary>
        /// Number of angular samples per curve; ANGLE steps through one full turn in exactly this
        /// many samples.
        /// </summary>
        private const int POINTS = 100;
        private const double ANGLE = 2 * Math.PI / POINTS; // step in angles in polar coordinates (in radians)

        /// <summary>
        /// Index i holds the sum of intensity times the unit direction raised to the i-th power.
        /// After normalization index 0 is fixed at 1, and higher indexes are scaled by 2 over the
        /// total.
        /// </summary>
        private Complex[] _powerCoef;
        /// <summary>
        /// Per-harmonic damping factor: 1 for index 0, and 1 for every index when the simulation is
        /// off.
        /// </summary>
        private double[] _heatScaleCoef;
        /// <summary>
        /// Same expansion as the power coefficients, but each pixel is also weighted by its radius;
        /// index 0 holds the mean radius.
        /// </summary>
        private Complex[] _meanCoef;

        /// <summary>
        /// Same expansion, weighted by squared distance from the estimated radius; index 0 holds
        /// (four-sigma width / 4) squared.
        /// </summary>
        private Complex[] _varianceCoef;

        /// <summary>
        /// Each point stores the curve value in X and the angle in radians in Y.
        /// </summary>
        private Point[] _powerPoints;
        private Point[] _meanPoints;
        private Point[] _stdDevPoints;

        /// <summary>
        /// Result for Power vs Angle curve plot
        /// </summary>
        private IResult _powerPointsResult;

        /// <summary>
        /// Result for Mean vs Angle curve plot
        /// </summary>
        private IResult _meanPointsResult;

        /// <summary>
        /// Result for Standard Deviation vs Angle curve plot
        /// </summary>
        private IResult _stdDevPointsResult;

        /// <summary>
        /// Result for tolerance on Power curve
        /// </summary>
        private IResult _powerToleranceResult;

        /// <summary>
        /// Result for two root two sigma on Power curve
        /// </summary>
        private IResult _power2r2SigmaResult;

        /// <summary>
        /// Result for establishing fitted center's X coordinate
        /// </summary>
        private IResult _centerBasisResultX;

        /// <summary>
        /// Result for establishing fitted center's Y coordinate
        /// </summary>
        private IResult _centerBasisResultY;

        /// <summary>
        /// Ring center
        /// </summary>
        private Point _center;

        /// <summary>
        /// Result for total power
        /// </summary>
        private IResult _total;

        /// <summary>
        /// Result for mean diameter
        /// </summary>
        private IResult _diameter;

        /// <summary>
        /// Result for four sigma width
        /// </summary>
        private IResult _r4s;

        /// <summary>
        /// Results for pixel pitch
        /// </summary>
        private IResult _pixelPitch;

        /// <summary>
        /// Number of harmonics in use, from 1 up to COEFFICIENTS. It persists between calls so that
        /// a growth in the count can be detected.
        /// </summary>
        private int coefficients = COEFFICIENTS;

        private ICalculationSettingsContainer _settingsContainer;
        /// <summary>
        /// Estimated radius in pixels: half the mean diameter, or 50 when the diameter is missing.
        /// </summary>
        private float _estRad;
        private double powerR;
        private double scaledPowerR;
        private double meanR;
        private double stdDevR ;
        /// <summary>
        /// Exposure time: the four-sigma width in millimeters divided by the travel speed.
        /// </summary>
        private double time;
        /// <summary>
        /// Ring circumference in millimeters.
        /// </summary>
        private double length;
        private double pixelPitch;
        /// <summary>
        /// True when the stored coefficients can be reused and only the curves need redrawing; each
        /// new frame clears it.
        /// </summary>
        private bool _updatePointsOnly = false;
        private double _travelSpeed;
        private double _thermalDiffusivity;
        private bool _simEnabled;

        /// <summary>
        /// Registers the three hidden curve results and the two scalar results. Also allocates
        /// fixed-size coefficient and point buffers that every Calculate call reuses.
        /// </summary>
        public RingFourierCalculation()
        {
            DefaultGroup = "RingGroup";
            _powerPointsResult = AddResult("RingPowerFourierSeries", ResultType.FixedPoints);
            _powerPointsResult.StatisticsSupported = false;
            _powerPointsResult.Hide();

            _meanPointsResult = AddResult("RingMeanFourierSeries", ResultType.FixedPoints);
            _meanPointsResult.Hide();
            _meanPointsResult.StatisticsSupported = false;

            _stdDevPointsResult = AddResult("RingStdDevFourierSeries", ResultType.FixedPoints);
            _stdDevPointsResult.Hide();
            _stdDevPointsResult.StatisticsSupported = false;

            _powerToleranceResult = AddResult("RingPowerTolerance", ResultType.Double);

            _power2r2SigmaResult = AddResult("RingPowerTwoRootTwoSigma", ResultType.Double);

            _powerCoef = new Complex[COEFFICIENTS];
            _heatScaleCoef = new double[COEFFICIENTS];
            _meanCoef = new Complex[COEFFICIENTS];
            _varianceCoef = new Complex[COEFFICIENTS];

            _powerPoints = new Point[POINTS];
            _meanPoints = new Point[POINTS];
            _stdDevPoints = new Point[POINTS];
        }

        public override void InitializeDependentResults()
        {
            _centerBasisResultX = GetDependentResult("RingFittedCenterX");
            _centerBasisResultY = GetDependentResult("RingFittedCenterY");
            _total = GetDependentResult("RingTotal");
            _diameter = GetDependentResult("RingMeanDiameter");
            _r4s = GetDependentResult("RingFourSigmaWidth");
            _pixelPitch = GetDependentResult("frameInfoPixelScale");
            // The settings container comes from the engine's interface lookup; without it the
            // simulation settings cannot be read or followed, so setup stops with an exception.
            _settingsContainer = ((Fenreria.TreePattern.Interfaces.ISupportGetInterfaceX)_engine).GetInterfaceX("RESULT_SETTINGS_CONTAINER") as ICalculationSettingsContainer ?? throw new InvalidOperationException("RingFourierCalculation could not get RESULT_SETTINGS_CONTAINER");
            // Subscribing lets later setting changes update the cached values read just below.
            _settingsContainer.SettingChanged += WhenSettingValueChanges;
            _travelSpeed = _settingsContainer.GetSettingValue<double>(RCProgrammableSettings.TravelSpeed);
            _thermalDiffusivity = _settingsContainer.GetSettingValue<double>(RCProgrammableSettings.ThermalDiffusivity);
            _simEnabled = _settingsContainer.GetSettingValue<bool>(RCProgrammableSettings.HeatDiffusionSimEnabled);
        }

        public override void ReceiveData(Fenreria.Interfaces.IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            // New pixel data invalidates the stored coefficients, so the next Calculate must
            // recompute them from the lines.
            _updatePointsOnly = false;
        }

        public override void Calculate()
        {
            // Without a fitted center no pixel direction can be formed, so the previous outputs
            // are left as they are.
            if (_centerBasisResultX.Value == null || _centerBasisResultY.Value == null)
            {
                return;
            }
            _center = new Point(_centerBasisResultX.Value ?? default, _centerBasisResultY.Value ?? default);
            _estRad = (float)((_diameter.Value/2) ?? 50.0);

            // Zeroth terms are reset from the current dependent results on every call, including
            // reuse passes; the parallel pass only adds zeros to index 0.
            _powerCoef[0] = (Complex)(_total.Value ?? default);
            _meanCoef[0] = (Complex)((_diameter.Value / 2) ?? default);
            _varianceCoef[0] = (Complex)(_r4s.Value * _r4s.Value / 16 ?? default);
            if (_thermalDiffusivity != 0 && _simEnabled)
            {
                pixelPitch = (_pixelPitch.Value ?? 1.0) / 1000; // convert to millimeters
                // Example: a width of 20 px, a pitch of 0.005 mm and a speed of 10 give a time of
                // 0.01.
                time = _r4s.Value.GetValueOrDefault() * pixelPitch / _travelSpeed;
                length = (_diameter.Value / 2).GetValueOrDefault() * 2 * Math.PI * pixelPitch;
                // Harmonic cutoff from the diffusion scale. With a circumference of π mm,
                // diffusivity 100 and time 0.01, floor(1 × sqrt(4 / 100 / 0.01)) = 2 harmonics;
                // with diffusivity 1 it is 20, which is capped to 12 below.
                int newCoefficients = (int)Math.Floor(length / Math.PI * Math.Sqrt(4 /  _thermalDiffusivity / time));
                newCoefficients = Math.Min(newCoefficients, COEFFICIENTS);
                // Coefficients above the old count were never computed, so a larger count forces a
                // full pass even after a setting change.
                if (newCoefficients > coefficients)
                {
                    _updatePointsOnly = false;
                }
                // The zeroth term is always kept, even when the cutoff rounds down to 0.
                coefficients = Math.Max(newCoefficients, 1);
            }
            else
            {
                // Turning the simulation off restores all harmonics, which needs a full pass if
                // fewer were computed before.
                if (coefficients < COEFFICIENTS)
                {
                    _updatePointsOnly = false;
                }
                coefficients = COEFFICIENTS;
            }

            if (!_updatePointsOnly)
            {
                // Only indexes from 1 are cleared, because index 0 was just set from the dependent
                // results.
                for (int i = 1; i < coefficients; ++i)
                {
                    _powerCoef[i] = new Complex();
                    _meanCoef[i] = new Complex();
                    _varianceCoef[i] = new Complex();
                }

                object _lock = new object();
                // Each line sums into its own local arrays and then merges under a lock, so the
                // shared coefficient arrays are updated by one thread at a time.
                Parallel.ForEach(_lines.Lines, delegate (ILineDef line)
                {
                    // Each line is a single row. y is that row's offset into the flat frame
                    // buffer, and x runs from Start.X to End.X inclusive.
                    int y = (int)line.Start.Y * _lines.FrameWidth;
                    Vector2[] power = new Vector2[coefficients];
                    Vector2[] mean = new Vector2[coefficients];
                    Vector2[] variance = new Vector2[coefficients];
                    for (int x = (int)line.Start.X; x <= line.End.X; x++)
                    {
                        float pixelVal = _lines.Data[y + x];
                        Complex unitZ = new Complex(x - _center.X, line.Start.Y - _center.Y);
                        float absoluteZ = (float)unitZ.Magnitude;
                        // Dividing by the distance gives a unit vector, whose powers depend only
                        // on the pixel's angle and not on its distance.
                        unitZ /= absoluteZ;
                        Complex currentZ = unitZ;
                        Vector2 z = new Vector2((float)unitZ.Real, (float)unitZ.Imaginary);

                        // Weights each pixel by estRad / distance: a pixel at the estimated radius
                        // keeps its value, and one at twice that distance counts half.
                        pixelVal *= (_estRad / absoluteZ);
                        float varianceVal = (absoluteZ - _estRad) * (absoluteZ - _estRad) * pixelVal;
                        // Harmonics start at index 1. After each step currentZ is multiplied by
                        // the unit direction, so at i = 1 z is that direction and at i = 2 it is
                        // its square.
                        for (int i = 1; i < coefficients; ++i)
                        {
                            power[i] += z * pixelVal;
                            mean[i] += z * (pixelVal * absoluteZ);
                            variance[i] += z * varianceVal;
                            currentZ *= unitZ;
                            z = new Vector2((float)currentZ.Real, (float)currentZ.Imaginary);
                        }
                    }
                    // Local index 0 is never written, so this merge leaves the zeroth terms
                    // unchanged.
                    for (int i = 0; i < coefficients; ++i)
                    {
                        lock (_lock)
                        {
                            _powerCoef[i] += new Complex(power[i].X, power[i].Y);
                            _meanCoef[i] += new Complex(mean[i].X, mean[i].Y);
                            _varianceCoef[i] += new Complex(variance[i].X, variance[i].Y);
                        }
                    }
                });
            }

            /// Coefficients calculation
            double n = 0;
            // The total intensity is the normalizer for the scaling below.
            powerR = _total.Value ?? 0.0 ;
            _heatScaleCoef[0] = 1.0;
            // Power is expressed relative to the total, so its zeroth term becomes 1 and the curve
            // varies around that level.
            _powerCoef[0] = (Complex)1; // for drawing purpose

            for (int i = 1; i < coefficients; ++i)
            {
                if (_thermalDiffusivity != 0 && _simEnabled)
                {
                    double factor = Math.PI * i / length;
                    // Damping of harmonic i over the exposure time. With a circumference of π,
                    // diffusivity 100 and time 0.01, harmonic 1 gets exp(-1) ≈ 0.37.
                    _heatScaleCoef[i] = Math.Exp(- _thermalDiffusivity * time * factor * factor);
                }
                else
                {
                    _heatScaleCoef[i] = 1.0;
                }
                // On a reuse pass the stored coefficients are already normalized, and scaling them
                // again would shrink them a second time.
                if (!_updatePointsOnly)
                {
                    _powerCoef[i] *= (Complex)((2 / powerR));
                    _meanCoef[i] *= (Complex)((2 / powerR));
                    _varianceCoef[i] *= (Complex)((2 / powerR));
                }
                // Sum of the squared magnitudes of the harmonics from index 1 up, which feeds the
                // two-root-two-sigma result.
                n += _powerCoef[i].Real * _powerCoef[i].Real + _powerCoef[i].Imaginary * _powerCoef[i].Imaginary;
            }

            //Curves calculation
            double angle = 0;
            double minPoints = double.MaxValue;
            double maxPoints = double.MinValue;

            for (int j = 0; j < POINTS; ++j)
            {
                Complex unitZ = Complex.FromPolarCoordinates(1, angle);
                Complex currentZ = new Complex(1, 0);
                powerR = 0;
                scaledPowerR = 0;
                meanR = 0;
                stdDevR = 0;

                for (int i = 0; i < coefficients; ++i)
                {
                    // Real part of the coefficient times the conjugate of the i-th power of
                    // e^(iθ), so each sample rebuilds the series at angle θ; the power sum
                    // includes the constant 1 from index 0.
                    var product = _powerCoef[i].Real * currentZ.Real + _powerCoef[i].Imaginary * currentZ.Imaginary;
                    powerR += product;
                    // Same sum with each harmonic damped by its heat scale; only this damped value
                    // is plotted.
                    scaledPowerR += product * _heatScaleCoef[i];
                    meanR += _meanCoef[i].Real * currentZ.Real + _meanCoef[i].Imaginary * currentZ.Imaginary;
                    stdDevR += _varianceCoef[i].Real * currentZ.Real + _varianceCoef[i].Imaginary * currentZ.Imaginary;
                    currentZ *= unitZ;
                }

                // The mean and variance sums are divided by the undamped power at that angle.
                meanR = meanR / powerR;
                stdDevR = stdDevR / powerR;
                // Subtracting the squared offset of the mean from the estimated radius turns the
                // variance about the estimate into the variance about the mean.
                stdDevR = Math.Sqrt(stdDevR - (_estRad - meanR) * (_estRad - meanR));
                const double twoPi = 2 * Math.PI;
                // Angles are stored as 2π minus the sample angle, so the curves run in the
                // opposite direction and the first sample lands at 2π.
                double convertedAngle = twoPi - angle;
                _powerPoints[j] = new Point(scaledPowerR, convertedAngle);
                minPoints = Math.Min(minPoints, scaledPowerR);
                maxPoints = Math.Max(maxPoints, scaledPowerR);

                _meanPoints[j] = new Point(meanR, convertedAngle);
                _stdDevPoints[j] = new Point(stdDevR, convertedAngle);

                angle += ANGLE;
            }

            // Peak-to-valley spread of the damped power curve, in units of the total because power
            // was normalized.
            _powerToleranceResult.Value = (maxPoints - minPoints);
            // Twice the square root of the summed squared harmonic magnitudes.
            _power2r2SigmaResult.Value = (2 * Math.Sqrt(n));

            _powerPointsResult.OValue = _powerPoints;
            _meanPointsResult.OValue = _meanPoints;
            _stdDevPointsResult.OValue = _stdDevPoints;
        }

        /// <summary>
        /// Caches the changed setting and marks the result stale, but as a curve-only update: the
        /// coefficient values come from pixel data, not from these settings.
        /// </summary>
        private void WhenSettingValueChanges(object sender, CalculationSettingChangeEventArgs e)
        {
            if (e.Key == RCProgrammableSettings.TravelSpeed)
            {
                _travelSpeed = (double)e.Value;
                _updatePointsOnly = true;
                _upToDate = false;
            }
            if (e.Key == RCProgrammableSettings.ThermalDiffusivity)
            {
                _thermalDiffusivity = (double)e.Value;
                _updatePointsOnly = true;
                _upToDate = false;
            }
            if (e.Key == RCProgrammableSettings.HeatDiffusionSimEnabled)
            {
                _simEnabled = (bool)e.Value;
                _updatePointsOnly = true;
                _upToDate = false;
            }
        }
    }
}
