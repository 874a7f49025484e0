/*
 * Supplies a fixed list of product model names as the model filter for a
 * FilteringDataSourceFinder, which wraps another data source finder and a logger.
 */
using System.Collections.Generic;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;

namespace RingCoreProfiler.DataSource
{
    /// <summary>
    /// ModelFilter returns the static Models list itself rather than a copy, so every instance
    /// hands out the same list.
    /// </summary>
    public class RingCoreDataSourceFinder : FilteringDataSourceFinder
    {
        // fields ------------------------------------------------------------

        /// <summary>
        /// all the supported product models
        /// </summary>

        public static readonly List<string> Models = new List<string>()
        {
            "BeamMaker",
            "SP204S",
            "SP402S",
            "SP932U",
            "SP504S"
        };

        // ctors -------------------------------------------------------------

        public RingCoreDataSourceFinder(IDataSourceFinder dataSourceFinder,
            IAppLogger logger) :
            base(dataSourceFinder, logger)
        { }

        ///<inheritdoc/>
        public override IList<string> ModelFilter() => Models;
    }
}
