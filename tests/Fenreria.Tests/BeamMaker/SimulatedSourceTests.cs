using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Setup;
using Fenreria.Tests.ConsoleService;
using Fenreria.Tests.DataSource;
using Fenreria.Tests.Setup;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.BeamMaker
{
    /// <summary>
    /// The simulated beam source as a user runs it: the console service starts data servers from the
    /// product root that the registry names, here bin/, where the source plug-ins are built; the main
    /// program's data source trunk (033) lists, selects and starts the source through them.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class SimulatedSourceTests : IDisposable
    {
        private readonly PortSettings _ports = new PortSettings(start: PortSettings.DefaultChannelPort);
        private readonly ProgramProduct _product = new ProgramProduct(ProgramRunner.BinFolder);
        private readonly DataSourceCoreLogicTrunk _trunk;
        private readonly IRemotingChannel _channel;
        private readonly ConsoleServiceProcess _service = new ConsoleServiceProcess();

        public SimulatedSourceTests()
        {
            _trunk = _product.NewDataSourceTrunk();
            // The main program's channel, on which the console service and data servers call it back.
            _channel = _trunk.GetInterface<IChannelBuilder>("CHANNEL_BUILDER").BuildChannel("BeamGage");
        }

        public void Dispose()
        {
            _trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT").SelectDataSource(null);
            _service.Dispose();
            _trunk.Dispose();
            _channel.Dispose();
            _product.Dispose();
            _ports.Dispose();
        }

        /// <summary>
        /// A setup saved while the simulated source is connected, as the data source manager (086)
        /// saves and loads the trunk's state: AutoX's state among it goes to a setup file and, read
        /// back, the state connects the source again with its settings.
        /// </summary>
        [Fact]
        public void ASetupWithTheSourceConnected_IsSavedWithAutoXsState_AndConnectsTheSourceAgainWithItsSettings()
        {
            // The program keeps the source plug-ins beside it: the source's state names their types.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                new AssemblyName(e.Name).Name == "Fenreria.Source.BeamMaker" ? Assembly.LoadFrom(Path.Combine(ProgramRunner.BinFolder, "Fenreria.Source.BeamMaker.dll")) : null;
            var select = _trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");
            var beamMaker = _trunk.GetInterface<IDataSourceFinder>("DATA_SOURCE_FINDER").EnumerateDataSources().Single(s => s.DataSourceName == "BeamMaker");
            select.SelectDataSource(beamMaker);
            BeamMakerOf(select).XLoc = 0.25;
            var persister = SetupFileTests.NewPersister();
            persister.Set(Path.Combine(ProgramRunner.NewTempFolder(), "connected.bgSetup"));

            Assert.Equal(PersisterStatus.GOOD, persister.WriteSetup(_trunk.GetState()));
            select.SelectDataSource(null);
            var setup = new PersistentStateDictionary();
            Assert.Equal(PersisterStatus.GOOD, persister.ReadSetup(setup));
            _trunk.SetState(setup);
            ((IPersistentUpdate)select).UpdateState((IPersistentStateDictionary)setup["SOURCE_SELECT_CONNECT"]);

            var autoX = (IPersistentStateDictionary)setup["AUTOX"];
            Assert.Equal((false, true), ((bool)autoX["ON"], (bool)autoX["ENABLED"]));
            Assert.Equal(beamMaker, select.DataSourceInfo);
            Assert.Equal(0.25, BeamMakerOf(select).XLoc);
        }

        private static IBeamMaker BeamMakerOf(ISourceSelectConnect select) => (IBeamMaker)select.RawDataSourceTrunk.GetInterfaceX("BEAMMAKER");

        [Fact]
        public void TheDataServerListsTheSimulatedSource_WhichSendsTheClientTheFramesOfItsSettings()
        {
            var select = _trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");
            var sources = _trunk.GetInterface<IDataSourceFinder>("DATA_SOURCE_FINDER").EnumerateDataSources();
            var beamMaker = Assert.Single(sources, s => s.DataSourceName == "BeamMaker");
            Assert.Equal("Fenreria.Source.BeamMaker.dll", beamMaker.FileName);

            select.SelectDataSource(beamMaker);
            Assert.Equal(beamMaker, select.DataSourceInfo);
            // Settings go to the source in its data server: a Gaussian a quarter across, half way up.
            var source = select.RawDataSourceTrunk;
            var hermite = (IHermite)source.GetInterfaceX("HERMITE");
            hermite.MTerms = 0;
            hermite.NTerms = 0;
            ((IBeamMaker)source.GetInterfaceX("BEAMMAKER")).XLoc = 0.25;
            var frames = new BlockingCollection<IRawFrame>();
            var consumer = _trunk.GetInterface<IConsumer>("CONSUMER");
            consumer.NewFrame += frames.Add;
            _trunk.GetInterface<ISourceStartStop>("START_STOP_SOURCE").Start();

            ulong previous = 0;
            for (var i = 0; i < 2; i++)
            {
                Assert.True(frames.TryTake(out var frame, TimeSpan.FromSeconds(30)), "no frame came:\n" + _service.Output);
                Assert.True(frame.SequenceID > previous);
                previous = frame.SequenceID;
                Assert.Equal((250, 250, DataEncoding.L16_12), (frame.Width, frame.Height, frame.BitEncoding));
                var pixels = new ushort[250 * 250];
                Buffer.BlockCopy(frame.Data, 0, pixels, 0, pixels.Length * sizeof(ushort));
                var brightest = Array.IndexOf(pixels, pixels.Max());
                // Noise moves the brightest pixel about the centre (column 62, row 124).
                Assert.InRange(brightest % 250, 58, 66);
                Assert.InRange(brightest / 250, 120, 128);
            }
        }
    }
}
