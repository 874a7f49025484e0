using System;
using System.Collections.Generic;
using System.Diagnostics;
using BG.DataSourceManager;
using BG.Setup;
using Fenreria.DataSource;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Remoting;
using Fenreria.Source.PGR2.API;
using Fenreria.Tests.ConsoleService;
using Fenreria.Tests.DataSource;
using Fenreria.TreePattern.Interfaces;
using FlyCapture2Managed;
using Xunit;

namespace Fenreria.Tests.Cameras
{
    /// <summary>
    /// The cameras as a user of the main program meets them: its data source trunk (033) with 003's finder over
    /// the trunk's own, as the core (004) joins them, against the console service, whose data servers take the
    /// stand-ins' settings (the README's) from its environment. No key licenses a camera here.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class MainProgramCameraTests : IDisposable
    {
        private readonly PortSettings _ports = new PortSettings(start: PortSettings.DefaultChannelPort);
        private readonly ProgramProduct _product = new ProgramProduct(ProgramRunner.BinFolder);
        private readonly DataSourceCoreLogicTrunk _trunk;
        private readonly IDataSourceFinder _dataServersFinder;
        private readonly IRemotingChannel _channel;
        private ConsoleServiceProcess _service;

        public MainProgramCameraTests()
        {
            _trunk = _product.NewDataSourceTrunk();
            _channel = _trunk.GetInterface<IChannelBuilder>("CHANNEL_BUILDER").BuildChannel("BeamGage");
            _dataServersFinder = _trunk.GetInterface<IDataSourceFinder>("DATA_SOURCE_FINDER");
            // The core's order: the main program's finder wraps the data servers' finder and
            // replaces it under the same name. _dataServersFinder keeps the inner one, whose
            // LastEnumeratedDataSources holds every camera found, listed or not.
            _trunk.AddInterfaceX("DATA_SOURCE_FINDER", new BGDataSourceFinder(_dataServersFinder, _product, null));
        }

        private ISourceSelectConnect Select => _trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");

        /// <summary>
        /// Deselects while the console service still runs. The ports are freed last, after the
        /// trunk, the channel and the program that used them.
        /// </summary>
        public void Dispose()
        {
            Select.SelectDataSource(null);
            _service?.Dispose();
            _trunk.Dispose();
            _channel.Dispose();
            _product.Dispose();
            _ports.Dispose();
        }

        /// <summary>
        /// Each kind's plug-in, the stand-in's settings and whether 003's list holds its model: it holds none of
        /// the Quabevel models that 046 gives a camera id, nor of the names that 105 gives its FireWire cameras.
        /// </summary>
        public static TheoryData<string, string, bool> Cameras => new TheoryData<string, string, bool>
        {
            { "Fenreria.Source.QuabevelCamera.dll", "LUCAMAPI_SERIAL=30517", false },
            { "Fenreria.Source.PGRCamera.dll", "", false },
            { "Fenreria.Source.SPCamera.dll", "SPAPIDLL_SERIAL=62001;SPAPIDLL_MODEL=SP932U", true },
            { "Fenreria.Source.TalnezoCamera.dll", "XENETH_SERIAL=12345", true },
            { "Fenreria.Source.PGR2.dll", "FLYCAPTURE2_MODEL=SP920", true },
            { "Fenreria.Source.Vimba.dll", "", true },
            { "Fenreria.Source.Pyrocam.III.dll", "", true },
            { "Fenreria.Source.AlliedVision.dll", "PVDOTNET_VENDOR=Allied Vision Technologies;PVDOTNET_MODEL=Goldeye G-008;PVDOTNET_SERIAL=AV0012345", true },
            { "Fenreria.Source.Elreno.dll", "PVDOTNET_VENDOR=Elreno;PVDOTNET_MODEL=LW11058;PVDOTNET_SERIAL=EL0067", true },
            { "Fenreria.Source.Swir.dll", "PVDOTNET_VENDOR=SWIR Vision Systems;PVDOTNET_MODEL=Acuros CQD 640;PVDOTNET_SERIAL=SW0042", true },
            { "Fenreria.Source.Pyrocam.IV.dll", "PVDOTNET_VENDOR=Fenreria;PVDOTNET_MODEL=Pyrocam_IV;PVDOTNET_SERIAL=40123", true },
        };

        [Theory]
        [MemberData(nameof(Cameras))]
        public void EachCameraKind_ListedByTheMainProgram_Connects_IsRefusedByItsLicenceCheck_AndItsDataServerEndsWhenAnotherSourceIsSelected(string plugin, string settings, bool listed)
        {
            var camera = Connect(plugin, settings, listed);
            AssertRefusedByItsLicence();
            // Exactly one data server runs at this point, the connected camera's.
            var dataServer = Process.GetProcessById(Assert.Single(new ConsoleChannel().GetServiceAgent().ActiveDataServers).ProcessId);

            // Selecting the simulated source is what must end the camera's data server.
            Select.SelectDataSource(Assert.Single(_dataServersFinder.LastEnumeratedDataSources, s => s.DataSourceName == "BeamMaker"));

            // A server that outlives the 20 s wait is killed, so no process lingers into later
            // tests. The service's output then goes with the failure.
            var exited = dataServer.WaitForExit(20000);
            if (!exited) dataServer.Kill();
            Assert.True(exited, "the camera's data server still runs:\n" + _service.Output);
            // Reselecting starts a new data server for the camera. Its licence is still refused.
            Select.SelectDataSource(camera);
            Assert.Equal(camera.SerialNumber, Select.DataSourceInfo.SerialNumber);
            AssertRefusedByItsLicence();
        }

        private void AssertRefusedByItsLicence()
        {
            var refused = Assert.Throws<InvalidDataSourceException>(() => _trunk.GetInterface<ISourceStartStop>("START_STOP_SOURCE").Start());
            Assert.Equal("License is invalid for the selected Data Source", refused.Message);
            // An unlicensed source shows the licence panel and no other.
            var panels = BeamGageDataSourceManager.SourcePanels(Select.RawDataSourceTrunk, _product.ApplicationType, false, out _);
            Assert.Equal(new List<DataSourceRibbonPanels> { DataSourceRibbonPanels.LICENSE_RIBBON_PANEL }, panels);
        }

        [Fact]
        public void AnExposureThatThePGR2CameraRefuses_ReachesTheMainProgramAsTheSdksError()
        {
            Connect("Fenreria.Source.PGR2.dll", "FLYCAPTURE2_MODEL=SP920", true);
            // The camera's exposure control is reached through the raw trunk of the selected
            // source.
            var egb = (IEGB)Select.RawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString());

            var error = Assert.Throws<PGR2Exception>(() => egb.Exposure = 5000);

            Assert.Equal(ErrorType.InvalidParameter, Assert.IsType<FC2Exception>(error.InnerException).Type);
        }

        /// <summary>
        /// Starts the console service with the stand-in's settings (NAME=value;…), has the main program list
        /// the sources and selects the plug-in's one camera among those that the data server found.
        /// </summary>
        private IDSInfo Connect(string plugin, string settings, bool listed)
        {
            // An empty settings string gives no variables, as RemoveEmptyEntries drops it.
            _service = new ConsoleServiceProcess(settings.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            // Enumerates through the main program's finder. Its result decides `listed`, while the
            // single camera below comes from the data servers' own list.
            var sources = _trunk.GetInterface<IDataSourceFinder>("DATA_SOURCE_FINDER").EnumerateDataSources();
            var camera = Assert.Single(_dataServersFinder.LastEnumeratedDataSources, s => s.FileName == plugin);
            Assert.Equal(listed, sources.Contains(camera));

            Select.SelectDataSource(camera);

            Assert.Equal(camera.SerialNumber, Select.DataSourceInfo.SerialNumber);
            return camera;
        }
    }
}
