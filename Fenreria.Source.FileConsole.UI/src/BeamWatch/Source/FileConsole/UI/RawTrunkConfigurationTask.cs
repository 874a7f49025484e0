using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.FileConsole;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Views.DataSource;

namespace BeamWatch.Source.FileConsole.UI
{
    /// <summary>
    /// Task that ensures that the BeamWatch framestepper is quick to update when used
    /// </summary>
    public class RawTrunkConfigurationTask : IDataSourceLoadTask
    {
        private readonly ITrunkFactory _trunkFactory;

        public RawTrunkConfigurationTask(ITrunkFactory trunkFactory)
        {
            if (trunkFactory == null)
            {
                throw new ArgumentNullException(nameof(trunkFactory));
            }

            _trunkFactory = trunkFactory;
        }

        /// <summary>
        /// Must run after both trunks exist, since it copies raw trunk interfaces onto the core
        /// trunk and reads the core's playback rate.
        /// </summary>
        public void Run()
        {
            var raw = _trunkFactory.GetTrunk(CoreLogicType.RawTrunk);
            var core = _trunkFactory.GetTrunk(CoreLogicType.CoreTrunk);

            // Ensure the Frame process is sitting on top of the TriggerFrameGrab functionality
            core.AddInterfaceX(DataSourceInterfaces.CoreTriggerFrameGrab.ToString(), raw.GetInterfaceX(DataSourceInterfaces.CoreTriggerFrameGrab.ToString()));
            // The core trunk reuses the raw trunk's instances for trigger grab and frame
            // processing, so both trunks act on the same objects.
            core.AddInterfaceX(DataSourceInterfaces.CoreFrameProcessing.ToString(), raw.GetInterfaceX(DataSourceInterfaces.CoreFrameProcessing.ToString()));

            // We need to setup the Playback Rate to manual so that the framestepper doesnt continue after stoping
            var rate = core.GetInterface<IPlaybackRate>(FileConsoleInterfaces.CorePlaybackRateAccess.ToString());
            // Setting the rate to manual keeps the stepper from continuing after it is stopped.
            rate.Manual = true;
        }
    }
}
