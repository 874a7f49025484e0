/*
 * Builds a polar outline of the beam core from second-moment results: an ellipse with semi-axes
 * half the d4Sigma width and height, rotated by the orientation result and centered on the
 * centroid. The centroid is taken relative to the ring fitted center, with Y flipped.
 * InitializeDependentResults binds the inputs and allocates the point buffer, so it must run
 * before Calculate. Each pass writes the outline as (radius, angle) pairs, copies the total power,
 * and stores the raw centroid.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using EvsaLix.Results;
using Fenreria.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace ResultsLib.RingCore
{
    [ComVisible(true), Guid("F3569F3E-F36B-44FE-923F-F20F6392A9C8")]
    public class CoreShape : Calculation2D, RingCoreProfiler.Interfaces.ResultEngine.ICoreCalculation
    {
        /// <summary>
        /// Calculate steps the ellipse parameter t by ANGLE = 2π/50 ≈ 0.1257 rad across one full
        /// turn.
        /// </summary>
        private const int POINTS = 50;
        private const double ANGLE = 2 * Math.PI / POINTS;

        private Fenreria.Interfaces.ResultEngine.IResult _centroidX;
        private Fenreria.Interfaces.ResultEngine.IResult _centroidY;

        private Fenreria.Interfaces.ResultEngine.IResult _centerBasisResultX;
        private Fenreria.Interfaces.ResultEngine.IResult _centerBasisResultY;

        private Fenreria.Interfaces.ResultEngine.IResult _width;

        private Fenreria.Interfaces.ResultEngine.IResult _height;

        private Fenreria.Interfaces.ResultEngine.IResult _total;

        private Fenreria.Interfaces.ResultEngine.IResult _coreTotalPower;

        private readonly Fenreria.Interfaces.ResultEngine.IResult _coreCentroid;

        private Fenreria.Interfaces.ResultEngine.IResult _orientation;

        private Fenreria.Interfaces.ResultEngine.IResult _coreShape;

        /// <summary>
        /// Reused on every Calculate: X holds the radius and Y holds the angle in radians of each
        /// outline sample.
        /// </summary>
        private Point[] _corePoints;

        /// <summary>
        /// Registers the three outputs this calculation fills; the polar outline stays hidden.
        /// </summary>
        public CoreShape()
        {
            _coreShape = AddResult("CoreShape", ResultType.POLAR);
            _coreTotalPower = AddResult("CoreTotalPower", ResultType.POWER);
            _coreCentroid = AddResult("CoreCentroid", ResultType.CENTROID);
            _coreShape.Hide();
        }

        public override void InitializeDependentResults()
        {
            _centroidX = GetDependentResult("centroidX");
            _centroidY = GetDependentResult("centroidY");
            _orientation = GetDependentResult("orientation");
            _width = GetDependentResult("d4Sigma_XM_");
            _height = GetDependentResult("d4Sigma_Ym_");
            _total = GetDependentResult("powerEnergyTotal");
            _centerBasisResultX = GetDependentResult("RingFittedCenterX");
            _centerBasisResultY = GetDependentResult("RingFittedCenterY");
            _corePoints = new Point[POINTS];
        }

        public override void Calculate()
        {
            double frameCenterX;
            double frameCenterY;
            double majorAxisLength;
            double minorAxisLength;
            double phi;
            // Only these five inputs are required. A missing ring fitted center counts as 0
            // through GetValueOrDefault, and a missing total only skips the power copy. If any of
            // the five is null, nothing is written and earlier outputs remain.
            if ((_centroidX.Value is not null)
                && (_centroidY.Value is not null)
                && (_height.Value is not null)
                && (_width.Value is not null)
                && (_orientation.Value is not null))
            {
                // Y is negated so up is positive: centroid (120, 80) with ring center (100, 100)
                // gives a frame center of (20, 20).
                frameCenterX = (double)_centroidX.Value - _centerBasisResultX.Value.GetValueOrDefault();
                frameCenterY = (-1 * (double)_centroidY.Value) + _centerBasisResultY.Value.GetValueOrDefault();
                // d4Sigma values are full widths, so halving them gives semi-axes.
                majorAxisLength = (double)_width.Value / 2;
                minorAxisLength = (double)_height.Value / 2;
                phi = (double)_orientation.Value;
                int j = 0;

                for (double t = 0; t <= 2 * Math.PI; t += ANGLE)
                {
                    // Parametric ellipse point rotated by phi and then shifted to the frame
                    // center.
                    Point pt = new(
                    (majorAxisLength * Math.Cos(t) * Math.Cos(phi)) - (minorAxisLength * Math.Sin(t) * Math.Sin(phi)) + frameCenterX,
                    (majorAxisLength * Math.Cos(t) * Math.Sin(phi)) + (minorAxisLength * Math.Sin(t) * Math.Cos(phi)) + frameCenterY);

                    // Cartesian to polar: a point at (3, 4) is stored as (5, atan2(4, 3) ≈ 0.927
                    // rad).
                    _corePoints[j] = new Point(Math.Sqrt((pt.X * pt.X) + (pt.Y * pt.Y)), Math.Atan2(pt.Y, pt.X));
                    j++;
                }

                _coreShape.OValue = _corePoints;
                if (_total.Value is not null)
                {
                    _coreTotalPower.Value = _total.Value;
                }

                // The centroid is published in raw frame coordinates, not shifted by the ring
                // center.
                _coreCentroid.OValue = new Point((double)_centroidX.Value, (double)_centroidY.Value);
            }
        }
    }
}
