/*
 * Supplies the camera model names that the filtering data source finder accepts, with a shorter
 * list when the application runs as a microscope. The constructor hands the wrapped finder and
 * logger to the base class and keeps the application info. ModelFilter reads the application type
 * on every call, so the list follows the type current at that moment.
 */
using System.Collections.Generic;
using EvsaLix.Application;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;

namespace BG.Setup
{
    public class BGDataSourceFinder : FilteringDataSourceFinder
    {
        /// <summary>
        /// Read only inside ModelFilter, to pick which model list to return.
        /// </summary>
        private readonly IApplicationInfo _applicationInfo;
        public BGDataSourceFinder(IDataSourceFinder dataSourceFinder, IApplicationInfo applicationInfo, IAppLogger logger) : base(dataSourceFinder, logger)
        {
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// Builds a new list on every call. For any application type other than Microscope it
        /// returns the full list of names.
        /// </summary>
        public override IList<string> ModelFilter()
        {
            var supportedModels = new List<string>
            {
                "FileConsole",
                "BeamMaker",
                "SP300",
                "SP928",
                "SP907",
                "SP920",
                "SP920S",
                "SP920G",
                "SP504S",
                "LT665",
                "LW11050",
                "LW11058",
                "SP932U",
                "SP203P",
                "SP204S",
                "SP402S",
                "SP403P",
                "SP301Q",
                "OSI_182000",
                "Pyrocam_III_HR",
                "Pyrocam_IV",
                "Pyrocam_IVs",
                "TalneZo-XEVA",
                "TalneZo-XS",
                "SP1201",
                "SP1203",
                "ZockCamera"
            };

            // A microscope application replaces the whole list with six models rather than adding
            // to it.
            if (_applicationInfo.ApplicationType == ApplicationTypes.Microscope)
            {
                supportedModels = new List<string>
                {
                    "BeamMaker",
                    "SP203P",
                    "SP932U",
                    "SP928",
                    "SP920S",
                    "SP907"
                };
            }

            return supportedModels;
        }
    }
}
