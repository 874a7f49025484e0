using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvsaLix.Profiling;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    /// <summary>
    /// A unit of result calculation: it receives the scan lines of an aperture and adds its values.
    /// </summary>
    public interface IResultCalculation : IDisposable
    {
        /// <summary>
        /// True when the last calculation ran on the data last received.
        /// </summary>
        bool IsUpToDate { get; }

        void Invalidate();

        void Calculate(ApertureName apertureName, IResultValueCollection resultValues, IReadOnlyCalculationSettings calculationSettings);

        void ReceiveData(IScanLineCollection data);
    }

    /// <summary>
    /// Where a calculation runs. The engine's names and the library attributes' names stand for the
    /// same three graphs.
    /// </summary>
    public enum CalculationMode
    {
        FrameInfo,
        PerAperture,
        CrossAperture,
        /// <summary>
        /// A calculation of the older result factory, created on demand.
        /// </summary>
        Dynamic,
        FullFrame = FrameInfo,
        Aperture = PerAperture,
        FullFrameCross = CrossAperture,
    }

    /// <summary>
    /// Calculates the results of one frame of processed data.
    /// </summary>
    public interface IResultEngine
    {
        /// <summary>
        /// Runs the full frame, aperture and cross aperture calculations, then the statistics.
        /// </summary>
        Task<IResultValueCollection> CalculateResults(IProcessedData data);

        event AsyncEventHandler CalculationsChanged;
    }

    /// <summary>
    /// Receives the values of each frame.
    /// </summary>
    public interface IResultValuesHandler
    {
        ValueTask HandleValues(IResultValueCollection resultValues);
    }

    /// <summary>
    /// Hands result values on to the handlers subscribed to it.
    /// </summary>
    public interface IResultsFlow : IAsyncDisposable
    {
        /// <summary>
        /// Disposing the returned object ends the subscription.
        /// </summary>
        Task<IAsyncDisposable> Subscribe(IResultValuesHandler handler);
    }

    /// <summary>
    /// Order in which result values handlers are called.
    /// </summary>
    public static class ResultValueHandlingSequences
    {
        /// <summary>
        /// Translation runs before the handlers that show values, so they see the new units.
        /// </summary>
        public static readonly Sequence Translation = Sequence.First;
    }

    public class CalculationException : Exception
    {
        public CalculationException(string message) : base(message)
        {
        }
    }

    public class ResultDependencyMissingException : Exception
    {
        public ResultDependencyMissingException(string message) : base(message)
        {
        }
    }

    public class ResultValuesHandlingException : Exception
    {
        public ResultValuesHandlingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A result value that could not be written or read; the identifier is set when it was known.
    /// </summary>
    public class ResultValueMessagePackException : Exception
    {
        public ResultValueMessagePackException(string message) : base(message)
        {
        }

        public ResultValueMessagePackException(string message, ResultValueIdentifier resultValueIdentifier, Exception innerException)
            : base(message, innerException)
        {
            ResultValueIdentifier = resultValueIdentifier;
        }

        public ResultValueIdentifier ResultValueIdentifier { get; }
    }
}
