/*
 * Scores how closely the fitted Gaussian model matches the measured frame. For each of 30 fixed
 * pairs of width fractions, Calculate scales the beam widths, builds a rectangular region around
 * the integer centroid, and combines it with the current lines. Over that region it sums both the
 * measured counts and the model counts, and takes their absolute difference. The largest
 * difference across all 30 regions, relative to total power, is mapped to a score that falls as
 * the mismatch grows. ReceiveData must run first so the frame is stored, and the GaussData array
 * filled by the Gauss calculation must be available.
 */
namespace ResultsLib.Gaussian
{
    using EvsaLix.Results;
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;
    using Fenreria.Shared;
    using System;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// GoodnessOfFit class
    /// </summary>
    public class GoodnessOfFit : Calculation
    {
        private IResult _total; // total power
        private IResult _goodnessOfFit;
        private IResult _centroidX; // X Centroid
        private IResult _centroidY; // Y Centroid
        private IResult _beamWidthX; // X Beamwidth
        private IResult _beamWidthY; // Y Beamwidth
        private IResult _gaussData;
        private IFrame _currentFrame;

        /// <summary>
        /// Goodnessof fit  constructor
        /// </summary>
        /// 
        public GoodnessOfFit()
        {
            DefaultGroup = "gaussian";

            // This is the only result this calculation publishes.
            _goodnessOfFit = AddResult("gaussianGoodnessOfFit", ResultType.Long);

        }

        /// <summary>
        /// Initializes dependent results
        /// </summary>
        public override void InitializeDependentResults()
        {
            // get results from the enigine that this calculation depends upon
            _total = GetDependentResult("powerEnergyTotal");
            _centroidX = GetDependentResult("centroidX");
            _centroidY = GetDependentResult("centroidY");
            _beamWidthX = GetDependentResult("BeamWidthX");
            _beamWidthY = GetDependentResult("BeamWidthY");
            // This is the per-pixel model array the Gauss calculation stores, indexed [x, y].
            // Gauss sets it to null when rounding the fit gives long.MinValue.
            _gaussData = GetDependentResult("GaussData");
        }

        /// <summary>
        /// Receives data
        /// </summary>
        /// <param name="frame">the frame</param>
        /// <param name="lines"> lines </param>
        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);

            // The frame is kept because each trial region is built from it in Calculate.
            _currentFrame = frame;
        }

        // random width fractions
        static double[,] rand = {
            { 0.248668584157093, 0.110743977181029 },
            { 0.467010679872246, 0.771604122021982 },
            { 0.657518893786482, 0.432782601300991 },
            { 0.354083763600366, 0.943862276125635 },
            { 0.101266453555444, 0.642455555332105 },
            { 0.0286368127114311, 0.248029145527645 },
            { 0.320110131669841, 0.989767147689018 },
            { 0.682123118863498, 0.654887887022871 },
            { 0.282729223967869, 0.615346408269995 },
            { 0.704251535564778, 0.701796675427722 },
            { 0.94977844690428, 0.093388480643457 },
            { 0.160907185711389, 0.38197107770572 },
            { 0.797947697247354, 0.169467153106568 },
            { 0.793783622697826, 0.307228242190195 },
            { 0.823028430260265, 0.886469540599021 },
            { 0.556302315814561, 0.716734007334678 },
            { 0.699295832169846, 0.0136144026245989 },
            { 0.991876096460911, 0.806301604866191 },
            { 0.858743599084552, 0.0625033248506968 },
            { 0.514393753611666, 0.525258244259869 },
            { 0.272825158328202, 0.993796349965872 },
            { 0.6911044277675, 0.386615484201636 },
            { 0.434333927665993, 0.675405530107862 },
            { 0.677381673677537, 0.47287468261685 },
            { 0.244518749529737, 0.353484110605663 },
            { 0.526252646244249, 0.16942728691242 },
            { 0.346587812223745, 0.691694964511178 },
            { 0.395143099778864, 0.155280103513636 },
            { 0.94983679146964, 0.0850396021665258 },
            { 0.973656424774628, 0.488051740679914 }
        };

        /// <summary>
        /// Calculates result values from input data
        /// </summary>
        public override void Calculate()
        {
            // We will run 30 iterations with random sampling of beamwidths.
            // The max diff frame of all these iterations is the indicator. 

            long[,] gaussDataValues = (long[,])_gaussData.OValue;

            // load all the inputs into local variables
            Point center = new Point((int)_centroidX.Value, (int)_centroidY.Value);
            // These full widths are scaled by the fractions in rand. They are not halved the way
            // Gauss halves them for its fit.
            double widthX = (double)_beamWidthX.Value; // BeamWidthX in microns
            double widthY = (double)_beamWidthY.Value; // BeamWidthY in microns
            double maxDelta = 0;
            ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();
            int[] data = _lines.Data;
            int frameWidth = _lines.FrameWidth;
            // The 30 trials run concurrently. Each one reads only shared inputs and touches
            // maxDelta only inside the lock.
            Parallel.For(0, 30, i =>
            {
                double randomWidthX = widthX * rand[i, 0];
                if (randomWidthX < 1)
                {
                    // The width is clamped to at least one unit so a region never collapses. For
                    // example, a fraction of 0.002 on a width of 400 gives 0.8, which becomes 1.
                    randomWidthX = 1;
                }
                double randomWidthY = widthY * rand[i, 1];
                if (randomWidthY < 1)
                {
                    randomWidthY = 1;
                }

                try
                { // We want to be able to detect an exception here rather than crashing
                    LimitingFormat limits = new LimitingFormat(randomWidthX, randomWidthY, center, LimitingType.OneOverE2Width, LimitingShape.RECTANGLE, 0);

                    // The rectangular limit region is combined with the existing lines through
                    // LineCollection's + operator.
                    LineCollection newLines = new LineCollection(_currentFrame, limits) + (LineCollection)_lines;

                    newLines.Data = _currentFrame.Data;

                    // These are long accumulators, so summing many count values stays in 64-bit
                    // arithmetic.
                    long aggregatedLines = 0L;
                    long aggregatedGaussianValues = 0L;
                    foreach (var line in newLines.Lines)
                    {
                        Point start = line.Start;
                        int y = (int)start.Y;
                        int endSegment = (int)line.End.X + 1;
                        for (int j = (int)start.X; j < endSegment; j++)
                        {
                            aggregatedGaussianValues += gaussDataValues[j, y];
                            // The measured data is a flat row-major buffer read at y * frameWidth
                            // + x, while the model array is two-dimensional and indexed [x, y].
                            aggregatedLines += data[frameWidth * y + j];
                        }
                    }
                    // The sums are compared over the whole region, so pixel errors of opposite
                    // sign cancel out. Only the net mismatch counts.
                    var deltaValue = Math.Abs(aggregatedLines - aggregatedGaussianValues);

                    // The lock makes the read-compare-write of maxDelta atomic across the parallel
                    // trials.
                    lock (this)  // put a lock in place as we are updating a field outside of the scope of this lambda expression
                    {
                        if (deltaValue > maxDelta)
                        {
                            maxDelta = deltaValue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one trial is recorded and the other trials still finish. All
                    // failures are rethrown together afterwards.
                    exceptions.Enqueue(ex);
                }
            }
            ); // end parallel for
            // If any trial failed, no score is written for this frame.
            if (exceptions.Count > 0)
            {
                throw new AggregateException(exceptions);
            }

            // The score is 1 when the worst mismatch is zero and falls toward 0 as the mismatch
            // grows. For example, maxDelta 500 with a total of 10000 gives 0.05 × √30 ≈ 0.274, so
            // the score is 1 / 1.274 ≈ 0.785.
            _goodnessOfFit.Value = 1 / (1 + maxDelta / _total.Value * Math.Sqrt(30));
        }
    }
}
