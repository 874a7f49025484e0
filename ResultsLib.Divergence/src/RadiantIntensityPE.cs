/*
 * Turns radiantIntensityCounts from RadiantIntensity into the 2D density result radiantIntensity
 * by multiplying it by the base class's MultiplierPE. Unlike AngularFluencePE, this result is
 * neither hidden nor ISO-tagged.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

namespace ResultsLib.Divergence
{
    public class RadiantIntensityPE : Fenreria.ResultEngine.Calculation2DPE
    {
        private IResult _radiantIntensity;
        public RadiantIntensityPE()
        {
            Name = "RadiantIntensityPE";
            DefaultGroup = "divergence";
            _radiantIntensityPE = this.AddResult("radiantIntensity", ResultType.Density2D);
        }

        public override void InitializeDependentResults()
        {
            // The base dependencies are set up before this class adds its own input.
            base.InitializeDependentResults();
            _radiantIntensity = GetDependentResult("radiantIntensityCounts");
        }

        public override void Calculate()
        {
            // Runs the base step before MultiplierPE is read.
            base.Calculate();
            _radiantIntensityPE.Value = _radiantIntensity.Value * MultiplierPE;
        }

        private readonly IResult _radiantIntensityPE;
    }
}
