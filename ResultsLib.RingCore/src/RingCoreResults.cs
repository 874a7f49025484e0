/*
 * Combines ring and core measurements into power shares, two ring-to-core center offsets and a
 * power-weighted combined centroid. InitializeDependentResults binds inputs by name, including
 * CoreTotalPower registered by CoreShape and RingFittedCenterX/Y registered by RingCoreEstimate.
 * It must run before Calculate, which reads every bound input.
 */
using System;
using System.Runtime.InteropServices;
using EvsaLix.Results;
using RingCoreProfiler.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.ResultEngine;

namespace ResultsLib.RingCore
{
    [ComVisible(true), Guid("9390444e-8fd0-4d91-bcdb-c548ea52cf05")]
    public class RingCoreResults : Calculation2D, IRingCoreCalculation
    {
        private Fenreria.Interfaces.ResultEngine.IResult _CorePercentPower;
        private Fenreria.Interfaces.ResultEngine.IResult _RingPercentPower;
        private Fenreria.Interfaces.ResultEngine.IResult _RingToCoreCoaxialOffset;
        private Fenreria.Interfaces.ResultEngine.IResult _fittedRingCoreOffset;
        private Fenreria.Interfaces.ResultEngine.IResult _RingCoreCentroidX;
        private Fenreria.Interfaces.ResultEngine.IResult _RingCoreCentroidY;

        private Fenreria.Interfaces.ResultEngine.IResult _coreTotalPower;
        private Fenreria.Interfaces.ResultEngine.IResult _ringTotalPower;
        private Fenreria.Interfaces.ResultEngine.IResult _ringCentroidX;
        private Fenreria.Interfaces.ResultEngine.IResult _ringCentroidY;
        private Fenreria.Interfaces.ResultEngine.IResult _coreCentroidX;
        private Fenreria.Interfaces.ResultEngine.IResult _coreCentroidY;

        private Fenreria.Interfaces.ResultEngine.IResult _ringFittedCenterX;
        private Fenreria.Interfaces.ResultEngine.IResult _ringFittedCenterY;

        public RingCoreResults()
        {
            DefaultGroup = "RingCoreGroup";
            _RingToCoreCoaxialOffset = AddResult("RingCoreOffset", ResultType.RADIUS);
            _fittedRingCoreOffset = AddResult("FittedRingCoreOffset", ResultType.RADIUS);
            _CorePercentPower = AddResult("CorePowerPercentage", ResultType.RATIO);
            _RingPercentPower = AddResult("RingPowerPercentage", ResultType.RATIO);
            _RingCoreCentroidX = AddResult("RingCoreCentroidX", ResultType.X_COORDINATE);
            _RingCoreCentroidY = AddResult("RingCoreCentroidY", ResultType.Y_COORDINATE);
        }

        public override void Calculate()
        {
            // Each input is read through Nullable Value, so Calculate throws if any of them is
            // null. Ring 300 and core 100 give a total of 400, so the ring share is 0.75 and the
            // core share 0.25.
            double totalPower = _coreTotalPower.Value.Value + _ringTotalPower.Value.Value;

            double ringRatio = _ringTotalPower.Value.Value / totalPower;
            double coreRatio = _coreTotalPower.Value.Value / totalPower;

            _RingPercentPower.Value = ringRatio;
            _CorePercentPower.Value = coreRatio;

            // Centroid offset: dx = 3 and dy = 4 give 5 pixels.
            double dx = _ringCentroidX.Value.Value - _coreCentroidX.Value.Value;
            double dy = _ringCentroidY.Value.Value - _coreCentroidY.Value.Value;

            _RingToCoreCoaxialOffset.Value = Math.Sqrt(dx * dx + dy * dy);

            /* Ring Fitted Center and Core Centroid Offset */
            dx = _ringFittedCenterX.Value.Value - _coreCentroidX.Value.Value;
            dy = _ringFittedCenterY.Value.Value - _coreCentroidY.Value.Value;

            // Same distance as above, using the circle-fitted ring center instead of the ring
            // centroid.
            _fittedRingCoreOffset.Value = Math.Sqrt(dx * dx + dy * dy);

            // Power-weighted mix: ring x 100 and core x 104 with shares 0.75 and 0.25 give 101.
            _RingCoreCentroidX.Value = _ringCentroidX.Value * ringRatio + _coreCentroidX.Value * coreRatio;
            _RingCoreCentroidY.Value = _ringCentroidY.Value * ringRatio + _coreCentroidY.Value * coreRatio;
        }

        /// <summary>
        /// Core centroid inputs are the frame-wide centroidX and centroidY results.
        /// </summary>
        public override void InitializeDependentResults()
        {
            _ringTotalPower = GetDependentResult("RingTotal");
            _coreTotalPower = GetDependentResult("CoreTotalPower");
            _ringCentroidX = GetDependentResult("RingCentroidX");
            _ringCentroidY = GetDependentResult("RingCentroidY");
            _ringFittedCenterX = GetDependentResult("RingFittedCenterX");
            _ringFittedCenterY = GetDependentResult("RingFittedCenterY");
            _coreCentroidX = GetDependentResult("centroidX");
            _coreCentroidY = GetDependentResult("centroidY");
        }
    }
}
