/*
 * Turns the hidden angularFluenceCounts value from AngularFluence into an ISO-tagged 2D density
 * result by multiplying it by the MultiplierPE that the Calculation2DPE base supplies.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;

namespace ResultsLib.Divergence
{
    public class AngularFluencePE : Fenreria.ResultEngine.Calculation2DPE
    {
        private IResult _angularFluence;
        public AngularFluencePE()
        {
            Name = "AngularFluencePE";
            DefaultGroup = "divergence";
            _angularFluencePE = this.AddResult("angularFluence", ResultType.Density2D);
            _angularFluencePE.Hide();
            _angularFluencePE.ISO = true;
            _angularFluencePE.ISOReference = "11145 3.8.1";
        }

        public override void InitializeDependentResults()
        {
            // The base sets up its own dependencies before this class adds its input.
            base.InitializeDependentResults();
            _angularFluence = GetDependentResult("angularFluenceCounts");
        }

        public override void Calculate()
        {
            // The base step runs first, so MultiplierPE is read only after the base has done its
            // work.
            base.Calculate();
            _angularFluencePE.Value = _angularFluence.Value * MultiplierPE;
        }

        private readonly IResult _angularFluencePE;
    }
}
