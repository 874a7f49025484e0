/*
 * Converts the Y top-hat effective value from counts into a Power-typed result by scaling it with
 * the inherited MultiplierPE.
 */
namespace ResultsLib.PowerEnergy
    {
    using EvsaLix.Results;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;

    public class TopHat1DYPE : Calculation1DPE
        {
        private IResult _effectiveY, _effectiveYPE;

        public TopHat1DYPE()
            {
            Name = "TopHat1DYPE";
            DefaultGroup = "topHat1D";
            _effectiveYPE = AddResult("effective1D_Ym_", ResultType.Power);
            }

        public override void InitializeDependentResults()
            {
            base.InitializeDependentResults();
            _effectiveY = GetDependentResult("effective1DCounts_Ym_");
            }

        public override void Calculate()
            {
            base.Calculate();
            // InitializeDependentResults must have bound the counts input before this runs, and
            // base.Calculate runs before the multiplier is read.
            _effectiveYPE.Value = _effectiveY.Value * MultiplierPE;
            }
        }
    }
