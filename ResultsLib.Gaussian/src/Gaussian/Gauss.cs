namespace ResultsLib.Gaussian
{
    using EvsaLix.Results;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;
    using Fenreria.Shared;
    using Fenreria.Shared.Routers.Result_Engine;
    using System;
    using System.Windows;

    /// <summary>
    /// gaussian calculation class
    /// </summary>
    public class Gauss : Calculation2D
    {
        private IResult _gaussHeightZg; // height from gaussian fit, in dcounts
        private IResult _dgX; // X gauss width in microns
        private IResult _dgY; // Y gauss width in microns
        private IResult _gausCentroidX; // Gaussian fit X centroid
        private IResult _gausCentroidY; // Gaussian fit Y centroid
        private IResult _deltaCentroidX; // Delta X Centroid - Gaussian vs. AR result
        private IResult _deltaCentroidY; // Delta Y Centroid - Gaussian vs. AR result
        private IResult _deltaCentroid; // Total Delta Centroid - Gaussian vs. AR result
        private IResult _gaussData;
        //---
        private IResult _centroidX; // X Centroid
        private IResult _centroidY; // Y Centroid
        private IResult _orientation;
        private IResult _beamWidthX;
        private IResult _beamWidthY;
        private IResult _peak;
        private IIndicateOnAxis _axisIndicator;

        // Private variables, received in ReceiveData()
        private int frameWidth;     // The current frame width
        private int frameHeight;    // The current frame height

        private AxisChangeRouter _axisChangeRouter = new AxisChangeRouter();

        /// <summary>
        /// Gauss constructor
        /// </summary>
        public Gauss()
        {
            DefaultGroup = "gaussian";
            Name = "gaussian";

            _gaussHeightZg = AddResult("gaussianHeightCounts", ResultType.Long); // in counts
            _gaussHeightZg.Hide();
            _dgX = AddResult("gaussianWidth_XM_", ResultType.Double);
            _dgY = AddResult("gaussianWidth_Ym_", ResultType.Double);
            _gausCentroidX = AddResult("gaussianCentroidX", ResultType.CentroidX); // Gaussian fit X centroid 
            _gausCentroidY = AddResult("gaussianCentroidY", ResultType.CentroidY); // Gaussian fit Y centroid 
            _deltaCentroidX = AddResult("gaussianDeltaCentroidX", ResultType.Double); // Units pixels
            _deltaCentroidY = AddResult("gaussianDeltaCentroidY", ResultType.Double); // Units pixels
            _deltaCentroid = AddResult("gaussianDeltaCentroid", ResultType.Double); // Units pixels
            _gaussData = AddResult("GaussData", ResultType.LongArray); // Holds the original Gaussian fit array
            _gaussData.Hide();
        }

        #region ResultEngine method overrides

        /// <summary>
        /// Initializes dependent results
        /// </summary>
        public override void InitializeDependentResults()
        {
            // get results from the enigine that this calculation depends upon
            _centroidX = GetDependentResult("centroidX");
            _centroidY = GetDependentResult("centroidY");
            _beamWidthX = GetDependentResult("BeamWidthX");
            _beamWidthY = GetDependentResult("BeamWidthY");
            _peak = GetDependentResult("powerEnergyPeak");
            // Calculate reads _orientation whenever the beam is off axis, and only
            // _axisChangeRouter_AxisChange obtains it. A failed registration therefore throws here
            // rather than failing later.
            _axisIndicator = (IIndicateOnAxis)_engine.GetInterfaceX(ResultEngineInterfaces.OFF_AXIS_INDICATOR.ToString());

            _axisChangeRouter.AxisChange += new Fenreria.Interfaces.Events.Void_Bool(_axisChangeRouter_AxisChange);
            if (!_axisIndicator.AddCallback(_axisChangeRouter))
            {
                throw new InvalidOperationException(Name + " calculation failed to register for onAxis change events");
            }

            _axisIndicator.EventRefresh(_axisChangeRouter);
        }

        /// <summary>
        /// Receives data
        /// </summary>
        /// <param name="frame">empty parameter</param>
        /// <param name="lines"> lines </param>
        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);

            // Save off the current frame width and height
            frameWidth = frame.Width;
            frameHeight = frame.Height;
        }

        private void _axisChangeRouter_AxisChange(bool onAxis)
        {
            // Off axis, the fit needs the beam orientation as its rotation angle. On axis the
            // angle is fixed at 0, so the dependency is released.
            if (!_axisIndicator.OnAxis)
            {
                _orientation = GetDependentResult("Orientation_DoesNotForceOffAxis");
            }
            else if (_orientation != null)
            {
                ReleaseDependentResult(_orientation);
                _orientation = null;
            }

            _upToDate = false; // receive data was called only once in the lague flow
        }

        public override void Dispose()
        {
            // Unregisters before base disposal so the router no longer calls into this instance.
            _axisIndicator.RemoveCallback(_axisChangeRouter);

            base.Dispose();
        }

        /// <summary>
        /// Calculates result values from input data
        /// </summary>
        public override void Calculate()
        {
            double[] initialCoefficients = new double[5];
            // The fit works with half the beam width (the 1/e² radius in Fitmrq's model), and the
            // reported widths double it back. Example: BeamWidthX 400 starts the fit at 200, and a fitted 210
            // reports 420.
            initialCoefficients[Fitmrq.INDEX_WIDTHX] = (double)_beamWidthX.Value / 2;
            initialCoefficients[Fitmrq.INDEX_WIDTHY] = (double)_beamWidthY.Value / 2;
            initialCoefficients[Fitmrq.INDEX_CENTROIDX] = (double)_centroidX.Value;
            initialCoefficients[Fitmrq.INDEX_CENTROIDY] = (double)_centroidY.Value;
            // The starting height is the measured peak, and the centroids start at the measured
            // centroid.
            initialCoefficients[Fitmrq.INDEX_HEIGHT] = (double)_peak.Value;

            double angle = 0; // angle is taken as 0 when on axis
            if(!_axisIndicator.OnAxis)
            {
                angle = (double)_orientation.Value;
            }

            // 0.001 is the relative chi-squared convergence tolerance and replaces the 1e-6
            // default.
            Fitmrq gaussFit = new Fitmrq(
                initialCoefficients,
                angle,
                _lines,
                0.001,
                frameWidth,
                frameHeight);

            // Fitmrq keeps this array and writes the fitted parameters back into it. From here on
            // initialCoefficients holds fitted values, not the starting guess.
            gaussFit.fit();

            var frameData = gaussFit.CalcFrame;

            _gaussHeightZg.Value = initialCoefficients[Fitmrq.INDEX_HEIGHT];
            // A negative fitted width on either axis makes both reported widths 0.
            if (initialCoefficients[Fitmrq.INDEX_WIDTHX] < 0 || initialCoefficients[Fitmrq.INDEX_WIDTHY] < 0)
            {
                _dgX.Value = 0;
                _dgY.Value = 0;
            }
            else
            {
                _dgX.Value = initialCoefficients[Fitmrq.INDEX_WIDTHX] * 2;
                _dgY.Value = initialCoefficients[Fitmrq.INDEX_WIDTHY] * 2;
            }
            _gausCentroidX.Value = initialCoefficients[Fitmrq.INDEX_CENTROIDX];
            _gausCentroidY.Value = initialCoefficients[Fitmrq.INDEX_CENTROIDY];
            // Calculate the Delta Centroids
            var deltaCentroidX = initialCoefficients[Fitmrq.INDEX_CENTROIDX] - (double)_centroidX.Value;
            // Y is negated so that a positive delta means the fitted centre sits at a smaller row
            // number than the measured centroid. Example: fit 98 and centroid 100 give +2.
            var deltaCentroidY = -(initialCoefficients[Fitmrq.INDEX_CENTROIDY] - (double)_centroidY.Value);
            _deltaCentroidX.Value = deltaCentroidX;
            _deltaCentroidY.Value = deltaCentroidY;
            // Example: deltas of 3 and 4 pixels give a total of 5.
            _deltaCentroid.Value = Math.Sqrt(deltaCentroidX * deltaCentroidX + deltaCentroidY * deltaCentroidY);

            // Indexed [x, y] like CalcFrame. Pixels outside the analysed lines are never written
            // by the fit and stay 0.
            long[,] gaussDataValues = new long[frameWidth, frameHeight];
            for (int j = 0; j < frameHeight; j++)
            {
                for (int i = 0; i < frameWidth; i++)
                {
                    gaussDataValues[i, j] = (long)(Math.Round(frameData[i, j, 5]));
                    // long.MinValue is taken as a failed fit. GaussData is then null, and
                    // GoodnessOfFit and RoughnessOfFit throw when they index it.
                    if (gaussDataValues[i, j] == long.MinValue)
                    {
                        // Something went wrong with the fit, set the gaussian data
                        // result to null and return
                        _gaussData.OValue = null;
                        return;
                    }
                }
            }
            _gaussData.OValue = gaussDataValues;
        }

        #endregion
    }
}
