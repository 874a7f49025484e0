/*
 * Holds an immutable description of one result: its name, group, library, ISO flag and reference,
 * and whether statistics are supported.
 */
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Result.Factory
{
    /// <summary>
    /// As a struct, default(ResultInfo) bypasses both constructors and leaves every string null and
    /// every flag false.
    /// </summary>
    public struct ResultInfo : IResultInfo
    {
        /// <summary>
        /// Delegates to the full constructor with ISO set to false and ISOReference set to null.
        /// </summary>
        public ResultInfo(string name,
                          string group,
                          string library,
                          bool statisticsSupported) : this(name, group, library, false, null, statisticsSupported)
        {
        }

        public ResultInfo(string name,
                          string group,
                          string library,
                          bool iso,
                          string isoReference,
                          bool statisticsSupported)
        {
            Name = name;
            Group = group;
            Library = library;

            ISO = iso;
            ISOReference = isoReference;
            StatisticsSupported = statisticsSupported;
        }

        /// <summary>
        /// Get-only properties can be assigned only in the constructors, so values never change
        /// after construction.
        /// </summary>
        public string Name { get; }
        public bool   ISO { get; }
        public string ISOReference { get; }
        public bool   StatisticsSupported { get; }
        public string Library { get; }
        public string Group { get; }
    }
}
