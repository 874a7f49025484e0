/*
 * Turns the top-hat totals computed in counts into power or energy units by multiplying each value
 * read from the hidden count results by MultiplierPE. The base initialization and calculation run
 * first, then the dependent results are looked up by name and scaled.
 */
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

namespace ResultsLib.PowerEnergy
{
    public class TopHatPE : Calculation2DPE
    {

        IResult _effective;
        IResult _effectiveAvgFluence;

        IResult _effectivePE;
        IResult _effectiveAvgFluencePE;

        public TopHatPE()
        {
            this.Name = "TopHatPE";
            this.DefaultGroup = "topHat";

            _effectivePE = this.AddResult("topHatEffective_PE_", ResultType.Power);
            _effectivePE.ISO = true;
            _effectivePE.ISOReference = "13694 3.2.1";

            _effectiveAvgFluencePE = this.AddResult("topHatEffAvgFluence", ResultType.Fluence);
            _effectiveAvgFluencePE.ISO = true;
            _effectiveAvgFluencePE.ISOReference = "13694 3.2.8";
        }

        public override void InitializeDependentResults()
        {
            base.InitializeDependentResults();

            _effective = GetDependentResult("topHatEffective");
            _effectiveAvgFluence = GetDependentResult("topHatEffAvgFluenceCounts");
        }

        public override void Calculate()
        {
            base.Calculate();

            // Both outputs share the one MultiplierPE; with a multiplier of 2, 5000 counts gives
            // 10000.
            _effectivePE.Value = _effective.Value * MultiplierPE;

            _effectiveAvgFluencePE.Value = _effectiveAvgFluence.Value * MultiplierPE;
        }
    }
}
