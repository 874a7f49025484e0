/*
 * Divides the beam total by the solid angle of a cone whose full apex angle is the diagonal
 * divergence. The result is a hidden count-based value that RadiantIntensityPE scales.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace ResultsLib.Divergence
{
    public class RadiantIntensity : Fenreria.ResultEngine.Calculation
    {
        private IResult _beamTotal;
        private IResult _divergence;
        public RadiantIntensity()
        {
            DefaultGroup = "divergence";
            _radiantIntensity = this.AddResult("radiantIntensityCounts", ResultType.Double);
            _radiantIntensity.Hide();
        }

        public override void InitializeDependentResults()
        {
            _beamTotal = GetDependentResult("BeamTotal");
            _divergence = GetDependentResult("divergenceDAngle");
        }

        /// <summary>
        /// Example: a divergence of 0.002 rad gives 2π(1 − cos 0.001) ≈ 3.14e-6 sr, so a beam total
        /// of 1000 yields about 3.18e8.
        /// </summary>
        public override void Calculate()
        {
            // A zero divergence gives a zero solid angle, so the result is set to zero instead of
            // being divided by it.
            if (_divergence.Value == 0)
                _radiantIntensity.Value = 0;
            else
                _radiantIntensity.Value = (double)_beamTotal.Value / (2 * Math.PI * (1 - Math.Cos((double)_divergence.Value / 2.0)));
        }

        private readonly IResult _radiantIntensity;

    }
}
