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
        BPP
    }
}
