using System;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.Tests.ConsoleService;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.DataSource
{
    /// <summary>
    /// The main program's data source trunk (033), as its data source manager (086) makes it, reaching
    /// the data servers through the console service that runs here, for a product whose registry
    /// entry names bin/, where the source plug-ins are built: the simulated beam source, and the GigE
    /// camera core, whose stand-in camera calls for no plug-in unless told.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class DataSourceTrunkTests : IDisposable
    {
        private readonly PortSettings _ports = new PortSettings(start: PortSettings.DefaultChannelPort);
        private readonly ProgramProduct _product = new ProgramProduct(ProgramRunner.BinFolder);
        private readonly Manager _manager;
        private readonly IRemotingChannel _channel;
        private readonly ConsoleServiceProcess _service = new ConsoleServiceProcess();

        public DataSourceTrunkTests()
        {
            _manager = new Manager(_product.MainTrunk);
            // The program opens its channel for the data servers' callbacks as it starts (004).
            _channel = Trunk.GetInterface<IChannelBuilder>("CHANNEL_BUILDER").BuildChannel("BeamGage");
        }

        private ICoreLogicTrunk Trunk => (ICoreLogicTrunk)_manager.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));

        private ISourceSelectConnect SourceSelectConnect => Trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");

        public void Dispose()
        {
            _manager.Dispose();
            _service.Dispose();
            _channel.Dispose();
            _product.Dispose();
            _ports.Dispose();
        }

        [Fact]
        public void UnconnectedSetup_ListsTheSourcesOfADataServerThatTheConsoleServiceStarts_AndTakesNoSimulatedOne()
        {
            var finder = Trunk.GetInterface<IDataSourceFinder>("DATA_SOURCE_FINDER");

            // A setup saved with no source connected: the selection lists the sources and takes the
            // first camera among them, not the simulated source or a file.
            ((IPersistentUpdate)SourceSelectConnect).UpdateState(((IPersistent)SourceSelectConnect).GetState());

            var simulated = Assert.Single(finder.LastEnumeratedDataSources, s => s.DataSourceName == "BeamMaker");
            Assert.Equal("Fenreria.Source.BeamMaker.dll", simulated.FileName);
            Assert.NotEqual("BeamMaker", SourceSelectConnect.DataSourceInfo?.DataSourceName);
        }

        [Fact]
        public void SelectingASourceThatNoDataServerServes_FailsAfterLookingForALikeOne()
        {
            var failures = 0;
            var router = new DataSourceChangeRouter();
            router.DSChangeFailed += sender => failures++;
            SourceSelectConnect.AddCallback(router);
            var camera = new DataSourceInfo(Environment.MachineName, "SP932U", "4711", "Fenreria.Source.SPCamera.dll", "SP932U");

            var error = Assert.Throws<ProviderUnavailableException>(() => SourceSelectConnect.SelectDataSource(camera));

            Assert.Equal("Load Failure of Data Source. Default B/W data source loads. Select Data Source ...> Load to continue", error.Message);
            Assert.Empty(SourceSelectConnect.CompatibleDataSources);
            Assert.Null(SourceSelectConnect.DataSourceInfo);
            Assert.Equal(1, failures);
        }

        /// <summary>
        /// The launcher that the selection hands each connected source's trunk has no trunk of its own:
        /// it starts the program on a process object of its own and tells its exit code.
        /// </summary>
        [Fact]
        public void TheLauncherHandedToAConnectedSource_StartsAProgramWithoutATrunk()
        {
            var launcher = new ExecutableLauncher();

            Assert.True(launcher.Launch("true"));
            Assert.False(launcher.Launch("false"));
            Assert.Equal("Process returned the a non-zero exitcode: 1", launcher.FailureDescription);
        }

        /// <summary> The data source manager of the main program, without its user interface. </summary>
        private sealed class Manager : DataSourceManager
        {
            public Manager(ISupportGetInterfaceX mainTrunk) : base(mainTrunk)
            {
            }

            protected override void HandleLoadSourceControls(string sourceUIAssembly)
            {
            }

            public override IPersistentStateDictionary DSVisibleRibbons(IBeamGage bg) => null;
        }
    }
}
