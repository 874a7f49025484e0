using System;
using System.Collections.Concurrent;
using System.Linq;
using EvsaLix.Application;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Tests.ConsoleService;
using Fenreria.Tests.DataServer;
using Fenreria.TreePattern.Interfaces;
using RingCoreProfiler;
using RingCoreProfiler.DataSource;
using RingCoreProfiler.Interfaces.DataSource;
using Xunit;

namespace Fenreria.Tests.RingCore
{
    /// <summary>
    /// The second program's data source trunk (023) under its main trunk (047), reaching the data servers that the
    /// console service starts from bin/ for the program's own product, whose registry entry the test writes.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class RingCoreDataSourceTests : IDisposable
    {
        private readonly PortSettings _ports = new PortSettings(start: PortSettings.DefaultChannelPort);
        private readonly ProductKey _product;
        private readonly RingCoreProfilerCLT _program = new RingCoreProfilerCLT();
        private readonly ConsoleServiceProcess _service = new ConsoleServiceProcess();

        public RingCoreDataSourceTests()
        {
            var application = EvsaLixApplication.FindApplicationInfo();
            _product = new ProductKey(ProgramRunner.BinFolder, Version.Parse(application.GetDataServerVersion()), application.Prefix);
        }

        private ICoreLogicTrunk Trunk => _program.GetInterface<ICoreLogicTrunk>("DATA_SOURCE_TRUNK");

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
            Assert.Equal(0.8, simulator.Intensity);

            var frames = new BlockingCollection<IRawFrame>();
            Trunk.GetInterface<IConsumer>("CONSUMER").NewFrame += frames.Add;
            Trunk.GetInterface<ISourceStartStop>("START_STOP_SOURCE").Start();
            Assert.True(frames.TryTake(out var frame, TimeSpan.FromSeconds(30)), "no frame came:\n" + _service.Output);

            Assert.Equal((800, 800, DataEncoding.L16_12), (frame.Width, frame.Height, frame.BitEncoding));
            var pixels = new ushort[800 * 800];
            Buffer.BlockCopy(frame.Data, 0, pixels, 0, pixels.Length * sizeof(ushort));
            // Across the middle row of the Laguerre-Gauss beam (L 0, P 1): a core in the middle, a dark circle about
            // it and a ring beyond, some 140 pixels out, on each side.
            Func<int, int, double> mean = (from, to) => pixels.Skip(400 * 800 + from).Take(to - from).Average(p => p);
            var core = mean(380, 420);
            var ring = Math.Min(mean(250, 290), mean(510, 550));
            var gap = Math.Max(mean(320, 340), mean(460, 480));
            Assert.True(core > ring && ring > 2 * gap, $"core {core}, ring {ring}, between them {gap}");
        }
    }
}
