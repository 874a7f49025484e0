/*
 * Turns processed data into aperture edge results and passes them to a result calculation graph.
 * ApertureCalculation.ReceiveData builds a new scan line collection for its aperture and disposes
 * the previous one. It hands the collection both to the internal result creator and to the graph.
 * Calculate therefore needs at least one earlier ReceiveData, because until then the creator has
 * no scan line to read. During Calculate the aperture visits the creator, which records the left
 * and right edges and their normalized values. These are added to the result collection before the
 * graph computes further results under the aperture's name.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Profiling;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    /// <summary>
    /// Visitor that, whatever the aperture kind, reads the horizontal start and end of the current
    /// first scan line. ResultValues holds only the output of the most recent Accept call.
    /// </summary>
    internal sealed class ApertureResultCreator : IApertureVisitor
    {
        private IScanLine _scanLine;

        public IReadOnlyList<IResultValue> ResultValues { get; private set; }

        public void Accept(OneDimensionalAperture oneDimensionalAperture)
        {
            var left = _scanLine.Start.X;
            var right = _scanLine.End.X;
            ResultValues = GetResults(oneDimensionalAperture.Name, left, right);
        }

        public void Accept(OneDimensionalAutoAperture oneDimensionalAutoAperture)
        {
            var left = _scanLine.Start.X;
            var right = _scanLine.End.X;
            ResultValues = GetResults(oneDimensionalAutoAperture.Name, left, right);
        }

        public void Accept(FullAperture fullAperture)
        {
            var left = _scanLine.Start.X;
            var right = _scanLine.End.X;
            ResultValues = GetResults(fullAperture.Name, left, right);
        }

        /// <summary>
        /// Produces four values: the absolute left and right positions, and each of them divided by
        /// the full data span length. For example, left 25 and right 75 over a span of 100 give
        /// 0.25 and 0.75. Because the division is done in double, a zero-length span yields
        /// infinity or NaN rather than throwing.
        /// </summary>
        private IReadOnlyList<IResultValue> GetResults(ApertureName aperture, int left, int right)
        {
            var dataLength = _scanLine.GetFullDataSpan().Length;
            var leftNormalized = left / (double)dataLength;
            var rightNormalized = right / (double)dataLength;
            return new IResultValue[]
            {
                ResultValue.Create(ResultIdentifiers.ApertureLeftAbsolute.ForAperture(aperture), left),
                ResultValue.Create(ResultIdentifiers.ApertureLeftNormalizedPercentage.ForAperture(aperture), leftNormalized),
                ResultValue.Create(ResultIdentifiers.ApertureRightAbsolute.ForAperture(aperture), right),
                ResultValue.Create(ResultIdentifiers.ApertureRightNormalizedPercentage.ForAperture(aperture), rightNormalized),
            };
        }

        internal void UpdateScanLines(IScanLineCollection scanLineCollection)
        {
            // Only the first scan line of the collection is used.
            _scanLine = scanLineCollection[0];
        }
    }

    public sealed class ApertureCalculation : IDisposable
    {
        private readonly IAperture _aperture;
        private readonly ApertureResultCreator _apertureResultCreator;
        private readonly IApertureScanLineBuilder _apertureScanLineBuilder;
        private readonly IResultCalculation _calculationGraph;
        private IScanLineCollection _scanLineCollection;

        public ApertureCalculation(IAperture aperture, IApertureScanLineBuilder apertureScanLineBuilder, IResultCalculation calculationGraph)
        {
            _aperture = aperture ?? throw new ArgumentNullException("aperture");
            _apertureScanLineBuilder = apertureScanLineBuilder ?? throw new ArgumentNullException("apertureScanLineBuilder");
            _calculationGraph = calculationGraph ?? throw new ArgumentNullException("calculationGraph");
            _apertureResultCreator = new ApertureResultCreator();
        }

        public void Dispose()
        {
            _scanLineCollection?.Dispose();
            _calculationGraph.Dispose();
        }

        public void Calculate(IResultValueCollection resultValues, IReadOnlyCalculationSettings calculationSettings)
        {
            // The visit fills the creator's ResultValues, which the next line reads. The aperture
            // decides which Accept overload runs.
            _aperture.Visit(_apertureResultCreator);
            resultValues.AddRange(_apertureResultCreator.ResultValues);
            _calculationGraph.Calculate(_aperture.Name, resultValues, calculationSettings);
        }

        public void ReceiveData(IProcessedData data)
        {
            // This class owns the collection, so the old one is disposed before it is replaced.
            _scanLineCollection?.Dispose();
            _scanLineCollection = _apertureScanLineBuilder.CreateScanLineCollection(data, _aperture);
            _apertureResultCreator.UpdateScanLines(_scanLineCollection);
            _calculationGraph.ReceiveData(_scanLineCollection);
        }
    }
}
