using System;

namespace Fenreria.Interfaces.ResultEngine
{
    // The kind of value a result holds is EvsaLix.Results.ResultType, which the results and their
    // libraries use; the older twin of it that stood here is in ResultType.cs, out of the build (README).

    /// <summary>
    /// A Wrapper class. Wraps things like ResultChange, ResultItem, ResultChild, XyzResultalgorithm,
    /// and XyzResultProvider into a single object. 
    /// </summary>
    /// <remarks>
    /// So you can watch any of those items, or all of them at the same time.
    /// </remarks>
    public interface IResultInfo
    {
        /// <summary>
        /// The Name is expected to match a constant in ResultNames or
        /// PositionalStabilityResultNames when it is used with GetResult.
        /// </summary>
        String Name { get; }
        String Group { get; }

        /// <summary>
        /// The ISO flag marks results tied to a standard. ISOReference goes with it and is only
        /// meaningful when ISO is true.
        /// </summary>
        Boolean ISO { get; }
        String ISOReference { get; }

        /// <summary>
        /// When this is false, the statistics names (Min, Max, Mean, StdDev, SampleSize) should not
        /// be requested for this result.
        /// </summary>
        Boolean StatisticsSupported { get; }

        String Library { get; }
    }
}
