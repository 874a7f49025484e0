using System.Collections.Generic;

namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Pleora portion of an enumeration parameter - an object when read from the device returns a list
    /// of IPleoraEnumEntry.  Each acts as children of the enumeration and provide values back to the device in that
    /// manner.
    ///</summary>
    ///
    /// <methodology>
    ///  Hide's guts of GenICam complexity,
    ///</methodology>
    public interface IPleoraEnumParameter
    {
        /// <summary>
        /// Inspect a Single Enum
        /// </summary>
        int Value { get; set; }

        /// <summary>
        /// Obtain a list of all the enums
        /// </summary>
        List<IPleoraEnumEntry> PossibleValues { get; }
    }
}
