namespace ResultsLib._1D
    {
    using EvsaLix.Results;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;

    /// <summary>
    /// A result calculation for the D4Sigma for an Y direction cross section.
    /// </summary>
    public class D4Sigma1DY : Calculation1D
        {
        private IResult _centroidY, _totalY, _d4SigmaY;

        /// <summary>
        /// Constructor
        /// </summary>
        public D4Sigma1DY()
            {
           _d4SigmaY = AddResult( "d4Sigma1D_Ym_", ResultType.Distance1D);
            _d4SigmaY.Hide();
            }

        /// <summary>
        /// Initializes the Dependent Results
        /// </summary>
        public override void InitializeDependentResults()
            {
            _totalY = GetDependentResult("Total1DY");
            _centroidY = GetDependentResult("centroid1DY");
            }

        /// <summary>
        /// Performs the Calculate. Specifically sets the D4Sigma Value property value  to the value calculated by CalcD4Sigma 
        /// for the vertical line for the Y direction cross section.
        /// </summary>
        public override void Calculate()
            {
            // Reuses the X routine on the vertical line with the Y total and centroid. No start
            // offset is added, because the result is a width rather than a position.
            _d4SigmaY.Value = D4Sigma1DX.CalcD4Sigma(VerticalLine, _totalY, _centroidY);
            }
        }
    }
