/*
 * Converts the Y Gaussian fit height from counts into an Energy-typed result by scaling it with
 * the inherited MultiplierPE.
 */
namespace ResultsLib.PowerEnergy
    {
    using EvsaLix.Results;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;
    
    public class Gauss1DYPE : Calculation1DPE
        {
        private IResult _gaussHeightY, _gaussHeightYPE;

        public Gauss1DYPE()
            {
            Name = "Gauss1DYPE";
            DefaultGroup = "gaussian1D";
            _gaussHeightYPE = AddResult("gaussHeight1D_Ym_", ResultType.Energy );
            }
        public override void InitializeDependentResults()
            {
            base.InitializeDependentResults();
            _gaussHeightY = GetDependentResult("gaussHeight1DCounts_Ym_");
            }

        public override void Calculate()
            {
            base.Calculate();
            // base.Calculate runs before the multiplier is read, and the counts input is null
            // until InitializeDependentResults binds it.
            _gaussHeightYPE.Value = _gaussHeightY.Value * MultiplierPE;
            }
        }
    }
