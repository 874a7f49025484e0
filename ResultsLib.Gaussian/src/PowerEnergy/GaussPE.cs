namespace ResultsLib.PowerEnergy
{
    using EvsaLix.Results;
    using Fenreria.ResultEngine;
    using Fenreria.Interfaces.ResultEngine;

    /// <summary>
    /// GaussPE class
    /// </summary>
    public class GaussPE : Calculation2DPE
    {
        private IResult _gaussHeightZg; // height from gaussian fit, in dcounts
        private IResult _gaussHeightZgPE; // gaussian height times multiplier

        /// <summary>
        /// constructor
        /// </summary>
        public GaussPE()
        {
            Name = "GaussPE";
            DefaultGroup = "gaussian";

            // add results
            _gaussHeightZgPE = AddResult("gaussianHeight", ResultType.PowerEnergy); // Gaussian height * multiplier
        }

        /// <summary>
        /// Initializes dependent results
        /// </summary>
        public override void InitializeDependentResults()
        {
            base.InitializeDependentResults();

            // get results from the enigine that this calculation depends upon
            _gaussHeightZg = GetDependentResult("gaussianHeightCounts");  // offset is already taken into account
        }

        /// <summary>
        /// Calculates result values from input data
        /// </summary>
        public override void Calculate()
        {
            base.Calculate();

            // Converts the fitted height from counts to power or energy. For example, 2000 counts
            // with a MultiplierPE of 0.5 gives 1000.
            _gaussHeightZgPE.Value = _gaussHeightZg.Value * MultiplierPE;
        }
    }
}
