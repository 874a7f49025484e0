using System;
using System.Drawing;
using System.Threading.Tasks;
using EvsaLix.DataSource;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// A frame after processing, with the metadata of how it was taken and processed.
    /// </summary>
    public interface IProcessedData
    {
        IDataMetadata Metadata { get; }
    }

    /// <summary>
    /// The next handler of processed data in the chain.
    /// </summary>
    public delegate ValueTask ProcessedDataHandlerDelegate(IProcessedData processedData);

    public interface IProcessedDataHandler
    {
        ValueTask HandleData(IProcessedData processedData, ProcessedDataHandlerDelegate next);
    }

    /// <summary>
    /// A line of samples of a frame; Start and End are the frame coordinates of the part of it that
    /// lies in an aperture.
    /// </summary>
    public interface IScanLine
    {
        Point Start { get; }

        Point End { get; }

        /// <summary>
        /// All the samples of the line, across the whole frame.
        /// </summary>
        ReadOnlySpan<int> GetFullDataSpan();
    }

    /// <summary>
    /// The scan lines of an aperture. Each holder borrows it and disposes its borrow; the lines are
    /// released with the last one.
    /// </summary>
    public interface IScanLineCollection : IDisposable
    {
        IScanLine this[int index] { get; }

        IScanLineCollection Borrow();
    }
}
