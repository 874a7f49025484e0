namespace ResultsLib._1D
    {
    using EvsaLix.Results;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;

    /// <summary>
    /// A result calculation for the Gaussian for an Y direction cross section.
    /// </summary>
    public class Gauss1DY : Calculation1D
        {
        private IResult _gaussHeightY, _gaussWidthY, _gaussCentroidY, _gaussDeltaCentroidY, _gaussDataY;
        private IResult _beamWidthY, _centroidY, _peakY;

        /// <summary>
        /// Constructor
        /// </summary>
        public Gauss1DY()
            {
            DefaultGroup = "gaussian1D";
            // The height in counts stays hidden, and Gauss1DYPE reads it by this name to produce
            // the energy height.
            _gaussHeightY = AddResult( "gaussHeight1DCounts_Ym_", ResultType.Counts);
            _gaussHeightY.Hide();
            _gaussWidthY = AddResult( "gaussWidth1D_Ym_", ResultType.Distance1D );
            _gaussCentroidY = AddResult( "gaussCentroid1D_Ym_", ResultType.PositionCoordinateY );
            _gaussDeltaCentroidY = AddResult( "gaussDeltaCentroid1D_Ym_", ResultType.Distance1D );
            _gaussDataY = AddResult("GaussData1DY", ResultType.ArrayLine);
            _gaussDataY.Hide();
            }

        /// <summary>
        /// Initializes the Dependent Results which are Peak, Centroid, and BeamWith for the Y dimension.
        /// </summary>
        public override void InitializeDependentResults()
            {
            _beamWidthY = GetDependentResult("BeamWidth1DY");
            _peakY = GetDependentResult("Peak1DY");
            _centroidY = GetDependentResult("centroid1DY");
            }

        /// <summary>
        /// Performs the Calculate. Calculates the key gaussian values for the Y dimension.
        /// The calculations is complicated and is performed in the CalcGauss static method defined in Gauss1DX.
        /// </summary>
        public override void Calculate()
            {
            // Shares the X fit on the vertical line. VerticalLine.Start.Y is the offset, so the
            // fitted centroid is reported in image Y coordinates. The delta centroid stays
            // relative to the Y centroid result.
            Gauss1DX.CalcGauss(VerticalLine, _beamWidthY, _centroidY, _peakY, _gaussWidthY, _gaussCentroidY, _gaussHeightY, _gaussDeltaCentroidY,
               _gaussDataY, VerticalLine.Start.Y);
            }
        }
    }
