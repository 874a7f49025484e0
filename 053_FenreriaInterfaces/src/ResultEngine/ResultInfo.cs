using System;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// This is the kind of value a result holds. It lets display and conversion code pick units,
    /// for example POWER against LENGTH against PERCENT.
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// NONE is the default (zero) value, so an uninitialised ResultType reads as NONE.
        /// </summary>
        NONE,
        POWER,
        PE,
        FLUENCE,
        COORD_X,
        COORD_Y,
        DEGREES,
        ANGLE,
        PERCENT,
        PE_PERCENT,
        DISTANCE,
        LENGTH,
        /// <summary>
        /// This differs from LENGTH by not being scaled, so it should not pass through the optical
        /// scale multiplier.
        /// </summary>
        LENGTH_NOT_SCALED,
        AREA,
        INT,
        DATE_TIME,
        OBJECT,
        STERADIAN,
        BPP,

        // The name that the second program's result listeners (018) use for results with an object value.
        OValues = OBJECT
    }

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
