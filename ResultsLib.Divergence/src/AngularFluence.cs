/*
 * Computes a hidden count-based value from the legacy beam total and the diagonal divergence
 * angle, which AngularFluencePE then scales. The two inputs are looked up once in
 * InitializeDependentResults and read again on each Calculate.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace ResultsLib.Divergence
{
    public class AngularFluence : Fenreria.ResultEngine.Calculation
    {
        private IResult _beamTotal;
        private IResult _divergence;
        public AngularFluence()
        {
            DefaultGroup = "divergence";
            _angularFluence = this.AddResult("angularFluenceCounts", ResultType.Double);
            _angularFluence.Hide();
        }

        public override void InitializeDependentResults()
        {
            _beamTotal = GetDependentResult("BeamTotalLegacy");
            _divergence = GetDependentResult("divergenceDAngle");
        }

        public override void Calculate()
        {
            // A zero divergence gives zero instead of dividing by zero.
            if (_divergence.Value == 0)
                _angularFluence.Value = 0;
            else
            {
                double constant = Math.PI - 2.0;
                double divergence = _divergence.Value.Value * 1000;
                // Example: a beam total of 1000 and a divergence of 0.002 give 1000 × 1.1416 / 2 ≈
                // 570.8, because the angle is first multiplied by 1000.
                _angularFluence.Value = (_beamTotal.Value.Value) * constant / divergence;
            }
        }

        private readonly IResult _angularFluence;

    }
}
