/*
 * Converts the X Gaussian fit height from counts into an Energy-typed result by scaling it with
 * the inherited MultiplierPE.
 */
namespace ResultsLib.PowerEnergy
    {
    using EvsaLix.Results;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;
    
    public class Gauss1DXPE : Calculation1DPE
        {
        private IResult _gaussHeightX, _gaussHeightXPE;

        public Gauss1DXPE()
            {
            Name = "Gauss1DXPE";
            DefaultGroup = "gaussian1D";
            _gaussHeightXPE = AddResult("gaussHeight1D_XM_", ResultType.Energy);
            }
        public override void InitializeDependentResults()
            {
            base.InitializeDependentResults();
            _gaussHeightX = GetDependentResult("gaussHeight1DCounts_XM_");
            }

        public override void Calculate()
            {
            base.Calculate();
            // base.Calculate runs first, and the counts input is only bound in
            // InitializeDependentResults, which must have run before this.
            _gaussHeightXPE.Value = _gaussHeightX.Value * MultiplierPE;
            }
        }
    }
