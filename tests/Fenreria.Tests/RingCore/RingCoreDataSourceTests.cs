using System;
using System.Collections.Concurrent;
using System.Linq;
using EvsaLix.Application;
using EvsaLix.Composition;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Shell.Composition;
using EvsaLix.UI.ViewModels.Ribbon;
using EvsaLix.UI.Views;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.Tests.ConsoleService;
using Fenreria.Tests.DataServer;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using RingCoreProfiler;
using RingCoreProfiler.DataSource;
using RingCoreProfiler.DataSource.UI.Loaders;
using RingCoreProfiler.Interfaces.DataSource;
using RingCoreProfiler.UI.Composition;
using Xunit;

namespace Fenreria.Tests.RingCore
{
    /// <summary>
    /// The second program's data source trunk (023) under its main trunk (047), reaching the data servers that the
    /// console service starts from bin/ for the program's own product, whose registry entry the test writes; and the
    /// screens that its shell builds over it.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class RingCoreDataSourceTests : IDisposable
    {
        /// <summary>
        /// xUnit runs the tests of one collection one after another, so these never contend for the
        /// same ports.
        /// </summary>
        private readonly PortSettings _ports = new PortSettings(start: PortSettings.DefaultChannelPort);
        private readonly ProductKey _product;
        private readonly RingCoreProfilerCLT _program = new RingCoreProfilerCLT();
        private readonly ConsoleServiceProcess _service = new ConsoleServiceProcess();

        public RingCoreDataSourceTests()
        {
            var application = EvsaLixApplication.FindApplicationInfo();
            // The product's registry entry is keyed by bin/, the data server version and the
            // application's prefix. It is removed in Dispose.
            _product = new ProductKey(ProgramRunner.BinFolder, Version.Parse(application.GetDataServerVersion()), application.Prefix);
        }

        private ICoreLogicTrunk Trunk => _program.GetInterface<ICoreLogicTrunk>("DATA_SOURCE_TRUNK");

        /// <summary>
        /// The source is deselected first, while the console service still runs. Then the service,
        /// the trunk, the registry entry and the ports are disposed, in that order.
        /// </summary>
        public void Dispose()
        {
            Trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT").SelectDataSource(null);
            _service.Dispose();
            ((IDisposable)Trunk).Dispose();
            _product.Dispose();
            _ports.Dispose();
        }

        [Fact]
        public void TheSimulatorMakesTheSimulatedSourceARingAndCoreBeam_WhoseFramesComeThroughTheDataServer()
        {
            var finder = Trunk.GetInterface<IDataSourceFinder>("DATA_SOURCE_FINDER");
            Assert.IsType<RingCoreDataSourceFinder>(finder);
            var beamMaker = Assert.Single(finder.EnumerateDataSources(), s => s.DataSourceName == "BeamMaker");
            var simulator = Trunk.GetInterface<IRingCoreSimulator>("RINGCORESIMULATOR");
            Trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT").SelectDataSource(beamMaker);
            // Selecting the BeamMaker source sets the simulator up, and 0.8 is the intensity it
            // has then.
            Assert.Equal(0.8, simulator.Intensity);

            var frames = new BlockingCollection<IRawFrame>();
            Trunk.GetInterface<IConsumer>("CONSUMER").NewFrame += frames.Add;
            Trunk.GetInterface<ISourceStartStop>("START_STOP_SOURCE").Start();
            // 30 s allows for the data server starting. The service's output goes into the message
            // when no frame comes.
            Assert.True(frames.TryTake(out var frame, TimeSpan.FromSeconds(30)), "no frame came:\n" + _service.Output);

            Assert.Equal((800, 800, DataEncoding.L16_12), (frame.Width, frame.Height, frame.BitEncoding));
            var pixels = new ushort[800 * 800];
            // The L16_12 pixels are copied as 16-bit values, 800 * 800 of them.
            Buffer.BlockCopy(frame.Data, 0, pixels, 0, pixels.Length * sizeof(ushort));
            // Across the middle row of the Laguerre-Gauss beam (L 0, P 1): a core in the middle, a dark circle about
            // it and a ring beyond, some 140 pixels out, on each side.
            Func<int, int, double> mean = (from, to) => pixels.Skip(400 * 800 + from).Take(to - from).Average(p => p);
            // Row 400 starts at 400 * 800. The windows are offsets along that row: core 380 to 420
            // about the centre, ring 250 to 290 and 510 to 550 (about 130 out), gap 320 to 340 and
            // 460 to 480.
            var core = mean(380, 420);
            // Taking the minimum over the two ring windows and the maximum over the two gaps makes
            // both sides of the beam pass.
            var ring = Math.Min(mean(250, 290), mean(510, 550));
            var gap = Math.Max(mean(320, 340), mean(460, 480));
            Assert.True(core > ring && ring > 2 * gap, $"core {core}, ring {ring}, between them {gap}");
        }

        [Fact]
        public void SelectingTheConnectedSourceAgain_ByItsNameSerialAndModel_EndsTheChangeItAnnounces()
        {
            var select = Trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");
            var beamMaker = Assert.Single(Trunk.GetInterface<IDataSourceFinder>("DATA_SOURCE_FINDER").EnumerateDataSources(), s => s.DataSourceName == "BeamMaker");
            select.SelectDataSource(beamMaker);
            int changing = 0, changed = 0;
            var router = new DataSourceChangeRouter();
            router.DSChanging += sender => changing++;
            router.DSChanged += sender => changed++;
            // The callback is added after the first selection, so only the reselection is counted.
            select.AddCallback(router);

            // A new info equal only in name, serial and model still matches the connected source.
            // The change it announces ends once.
            select.SelectDataSource(new DataSourceInfo(beamMaker.DataSourceName, beamMaker.SerialNumber, beamMaker.ModelNumber));

            Assert.Equal((1, 1), (changing, changed));
        }

        /// <summary>
        /// The shell's pass over the loaders of the assemblies beside the program, as its ribbon shell runs them on its
        /// builder: AutoX's group at start, the Vimba camera's groups (048, and 022's exposure group of any source) when
        /// it connects, taken away when it is disconnected. The templates' pack URIs are WPF's scheme, which WPF registers.
        /// </summary>
        [Fact]
        public void TheShellLoadsItsLoadersAtStart_AndACamerasOnDemandLoadersWhenItConnects()
        {
            if (!UriParser.IsKnownScheme("pack"))
            {
                // Register throws when the scheme is already known, so it is registered only once
                // per process. -1 gives it no default port.
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            }

            using (var host = RingCoreAnalyzerCompositionHostBuilder.BuildRingCoreShell(new CompositionHostBuilder("RingCoreProfiler", new[] { "--IsAutomated=true", "--IsHeadless=true" })).Build())
            {
                var graph = host.Graph;
                var ribbon = new RibbonHostViewModel();
                // Only the on-demand loaders and the start-time group loader are run.
                var loaders = new RibbonLoaders(graph.GetAll<RibbonUILoader>().Where(l => l is OnDemandRibbonUILoader || l is AutoXGroupLoader).ToList(),
                    new RibbonUIBuilder(ribbon, graph.GetInstance, graph.GetInstance<IPersisterSelector>()));
                Func<string[]> groups = () => ribbon.Ribbon.Pages.Single(p => p.Name == "DataSource").Groups.Select(g => g.Name).ToArray();
                // The load is blocked on so that the groups exist before they are read.
                loaders.LoadAsync().GetAwaiter().GetResult();
                Assert.Equal(new[] { "AutoXGroup" }, groups());

                var controller = graph.GetInstance<IDataSourceController>();
                var camera = ((IDataSourceFinder)graph.GetInstance<ITrunkFactory>().GetTrunk(CoreLogicType.DataSource).GetInterfaceX("DATA_SOURCE_FINDER"))
                    .EnumerateDataSources().Single(s => s.DataSourceName == "SP504S");
                // Each connection's loaders run to completion inside the notification. Disposing
                // the subscription at the end of the block stops it.
                using (graph.GetAll<IOnDemandLoaderTrigger>().Single().SourceConnected.Subscribe(takes => loaders.ConnectAsync(takes).GetAwaiter().GetResult()))
                {
                    controller.ConnectToDataSource(camera);
                    // The camera's groups follow the start group, in this order.
                    Assert.Equal(new[] { "AutoXGroup", "FrameFormatGroup", "EGBGroup", "GammaGroup", "TriggerGroup", "InfoGroup" }, groups());
                    Assert.IsType<FrameFormatViewModel>(ribbon.Ribbon.Pages.Single(p => p.Name == "DataSource").Groups.OfType<RibbonGroupViewModel<FrameFormatViewModel>>().Single().Content);

                    controller.DisconnectDataSource();
                    // Disconnecting takes the camera's groups away and leaves the start group.
                    Assert.Equal(new[] { "AutoXGroup" }, groups());
                }
            }
        }
    }
}
