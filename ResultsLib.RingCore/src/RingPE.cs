/*
 * Produces power-energy versions of the ring's total, power density and peak intensity. Each one
 * is scaled by the base class's MultiplierPE after base.Calculate runs, using source results
 * looked up by name in InitializeDependentResults.
 */
using Fenreria.ResultEngine;
using Fenreria.Interfaces.ResultEngine;

namespace ResultsLib.RingCore
{
    public class RingPE : Calculation2DPE
    {
        private readonly IResult _ringTotalPE;
        private readonly IResult _ringPowerDensityPE;
        private readonly IResult _ringPeakIntensityPE;

        private IResult _ringTotal;
        private IResult _ringPowerDensity;
        private IResult _ringPeakIntensity;

        public RingPE() : base()
        {
            DefaultGroup = "RingGroup";
            Name = "Ring Power Energy Results";

            _ringTotalPE = AddResult("RingTotal_PE_", EvsaLix.Results.ResultType.DoubleTotalPE);
            _ringPowerDensityPE = AddResult("RingPowerDensity_PE_", EvsaLix.Results.ResultType.DoublePE);
            _ringPeakIntensityPE = AddResult("RingPeakIntensity_PE_", EvsaLix.Results.ResultType.DoublePE);
        }

        public override void InitializeDependentResults()
        {
            base.InitializeDependentResults();
            _ringTotal = GetDependentResult("RingTotal");
            _ringPowerDensity = GetDependentResult("RingPowerDensity");
            _ringPeakIntensity = GetDependentResult("RingPeakIntensity");
        }

        public override void Calculate()
        {
            base.Calculate();

            // The source values are nullable, so a missing one stays null through the
            // multiplication.
            _ringTotalPE.Value = _ringTotal.Value * MultiplierPE;
            _ringPowerDensityPE.Value = _ringPowerDensity.Value * MultiplierPE;
            _ringPeakIntensityPE.Value = _ringPeakIntensity.Value * MultiplierPE;
        }
    }
}
