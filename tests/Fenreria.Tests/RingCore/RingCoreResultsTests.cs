using System;
using System.Linq;
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.DataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Result.Factory;
using Fenreria.Tests.ResultEngine;
using Fenreria.Tests.Shared;
using Fenreria.TreePattern;
using Fenreria.UI.Client.Results;
using RingCoreProfiler.DataSource.UI;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.ResultEngine;
using Xunit;

namespace Fenreria.Tests.RingCore
{
    /// <summary>
    /// The results as the second program's results view and polar display (049) reach them: the results provider over
    /// a main trunk's ring-core engine and translator, with the program's result filter.
    /// </summary>
    public class RingCoreResultsTests
    {
        [Fact]
        public void TheResultsViewOffersTheRingResultsFirst_AndARowsListenerShowsTheRingsDiameterAfterAFrame()
        {
            var frameComputers = new ResultEngineTests.FrameComputers();
            var dataSourceTrunk = new CoreLogicTrunk();
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), new SourceSelection());
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString(), frameComputers);
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.PROCESSOR.ToString(), new ResultEngineTests.Processor());
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString(), new ResultsLibrariesTests.RunningSource());
            dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString(), new FrameBuffer(null, null));
            var engine = new RingCoreResultEngine(dataSourceTrunk, new ResultFactory(EvsaLixApplication.FindApplicationInfo()));
            var trunk = new CoreLogicTrunk();
            trunk.AddInterfaceX("RESULT_ENGINE", engine);
            trunk.AddInterfaceX("RESULT_TRANSLATOR", new RingCoreResultTranslatorCLT(engine));
            var provider = new ResultsProvider(trunk, new ResultFilter());

            var offered = provider.GetAllResultInfo().Select(r => r.Identifier.Name).ToList();
            Assert.Equal(RingCoreResultNames.RING_FITTED_CENTER_X, offered.First());
            Assert.Contains(RingCoreResultNames.RING_DIAMETER, offered);

            var calculated = 0;
            using (provider.ResultsCalculated.Subscribe(_ => calculated++))
            using (var diameter = provider.GetTranslatedListener(new ResultValueIdentifier(RingCoreResultNames.RING_DIAMETER), true))
            using (var ringTotal = provider.GetTranslatedListener(new ResultValueIdentifier(RingCoreResultNames.RING_TOTAL_PE), true))
            using (var coreTotal = provider.GetTranslatedListener(new ResultValueIdentifier(RingCoreResultNames.CORE_TOTAL_POWER), true))
            {
                // As the results view enables its rows: the ring's and core's totals move the ring and core apertures.
                diameter.Enable();
                ringTotal.Enable();
                coreTotal.Enable();
                // A ring of radius 25 about (48, 48) and a core at its centre, as the engine's own test makes it.
                Func<int, int, double> ring = (x, y) => 255 * Math.Exp(-Math.Pow(Math.Sqrt((x - 48) * (x - 48) + (y - 48) * (y - 48)) - 25, 2) / 4.5);
                var core = ResultsLibrariesTests.Spot(48, 48, 2, 255);
                frameComputers.Compute(ResultsLibrariesTests.Build(96, 96, (x, y) => (int)Math.Round(ring(x, y) + core(x, y)) << 23, encoding: Fenreria.Interfaces.DataEncoding.L8));

                Assert.Equal(1, calculated);
                Assert.Equal(50, diameter.Value.Value, 1);
                Assert.Equal(diameter.Value.Value.ToString(((TranslatedResultListener)diameter).Result.Format), diameter.GetFormattedValue());
            }
        }
    }
}
