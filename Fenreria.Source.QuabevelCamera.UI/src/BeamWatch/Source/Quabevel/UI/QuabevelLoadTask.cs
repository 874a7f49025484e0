/*
 * Runs when a data source loads. It sets the observed trunk's bits-per-pixel and black level to 12
 * and turns on the Shifted calculation setting. Both interfaces are fetched by name from the same
 * trunk on each run.
 */
using System;
using BeamWatch.Shared;
using EvsaLix.Results;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Views.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern.Interfaces;

namespace BeamWatch.Source.Quabevel.UI
{
    public class QuabevelLoadTask : IDataSourceLoadTask
    {
        readonly ICalculationSettingsContainer _settingsContainer;
        readonly ITrunkFactory _trunkFactory;

        /// <summary>
        /// Both dependencies are required; a null argument throws ArgumentNullException.
        /// </summary>
        public QuabevelLoadTask(ITrunkFactory trunkFactory, ICalculationSettingsContainer settingsContainer)
        {
            _trunkFactory = trunkFactory ?? throw new System.ArgumentNullException(nameof(trunkFactory));
            _settingsContainer = settingsContainer ?? throw new ArgumentNullException(nameof(settingsContainer));
        }

        public void Run()
        {
            IBitsPerPixel bitsPerPixel = _trunkFactory.GetTrunk(CoreLogicType.Observed).GetInterface<IBitsPerPixel>(nameof(RawDataSourceInterfaces.IBitsPerPixel));
            // The value is written only when it differs, so a setting that already matches is left
            // untouched.
            if (bitsPerPixel.BitsPerPixel != 12)
            {
                bitsPerPixel.BitsPerPixel = 12;
            }

            IEGB egbInterface = _trunkFactory.GetTrunk(CoreLogicType.Observed).GetInterface<IEGB>(nameof(RawDataSourceInterfaces.IEGB));

            if (egbInterface.Blacklevel != 12)
            {
                egbInterface.Blacklevel = 12;
            }

            // This runs on every call, whatever the two checks above found.
            _settingsContainer.ChangeSettingValue(BeamWatchProgrammableSettings.Shifted, true);
        }
    }
}
