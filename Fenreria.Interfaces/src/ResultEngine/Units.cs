using System.Linq;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// This enum is persisted, so if you change this, be sure to
    /// check/update all of your persisted data. For instance, if this
    /// changes, you must have some way to have backward compatability. Or
    /// you risk a crash when it tries to deserialize into the wrong type.
    /// </summary>
    /// <remarks>Copied from FenreriaTwo.Core Result.cs</remarks>
    public enum PowerUnits
    {
        /// <summary>
        /// The values start at 1, so 0 is not a valid unit. A default(PowerUnits) means an unset
        /// value. The values are persisted, so order and numbers must not shift.
        /// </summary>
        pW = 1,
        nW,
        mW,
        uW,
        W,
        kW,
        MW
    }

    /// <summary>
    /// This enum is persisted, so if you change this, be sure to
    /// check/update all of your persisted data. For instance, if this
    /// changes, you must have some way to have backward compatability. Or
    /// you risk a crash when it tries to deserialize into the wrong type.
    /// </summary>
    /// <remarks>Copied from FenreriaTwo.Core Result.cs</remarks>
    public enum LengthUnits
    {
        /// <summary>
        /// This starts at 1 like PowerUnits. nm was appended last, so its stored value is 8, not
        /// its position by size. New units must go at the end.
        /// </summary>
        Pixels = 1,
        um,
        mm,
        cm,
        m,
        inch,
        mils,
        nm
    }
}
