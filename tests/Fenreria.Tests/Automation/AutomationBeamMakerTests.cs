using System;
using Fenreria.Automation;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Tests.BeamMaker;
using Fenreria.Tests.Shared;
using Fenreria.TreePattern;
using Xunit;

namespace Fenreria.Tests.Automation
{
    /// <summary>
    /// The automation's simulated cameras (075) as another program asks for them: the simulated beam source is the
    /// selected source of the main program's data source trunk, and the automation's beam maker sets its format.
    /// </summary>
    public class AutomationBeamMakerTests
    {
        [Fact]
        public void ASimulatedPyrocamIV_GivesTheSourceItsFormat_320By320Pixels_Unbinned_16Bits()
        {
            var source = BeamGeneratorTests.CreateTrunk();
            var selection = new SourceSelection { RawDataSourceTrunk = source };
            selection.SelectDataSource(new DataSourceInfo(Environment.MachineName, "BeamMaker", "0", "Fenreria.Source.BeamMaker.dll", "BeamMaker"));
            var dataSource = new CoreLogicTrunk();
            dataSource.AddInterfaceX("SOURCE_SELECT_CONNECT", selection);
            var core = new CoreLogicTrunk();
            core.AddInterfaceX("DATA_SOURCE_TRUNK", dataSource);
            var beamMaker = new AutomationBeamMaker(core);
            var raw = (IRawDataSource)source.GetInterfaceX("RAW_DATA_SOURCE");

            foreach (var camera in new[] { AutomationBeamMakerCameras.PYROCAM_IV, AutomationBeamMakerCameras.NOISY_PYROCAM_IV })
            {
                raw.SetFrameFormatByName("250X250:1b:12bpp");
                beamMaker.SimulateCamera(camera);

                Assert.Equal("320X320:1s:16bpp", raw.CurrentFrameFormatName);
                Assert.Equal(16, raw.CurrentFrameFormat.BitsPerPixel);
            }
        }
    }
}
