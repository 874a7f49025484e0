using System.Linq;
using EvsaLix.Composition;
using EvsaLix.UI.Shell.Composition;
using EvsaLix.UI.Views;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;
using RingCoreProfiler;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.UI.Composition;
using RingCoreProfiler.UI.Shared.Loaders;
using SimpleInjector;
using Xunit;

namespace Fenreria.Tests.RingCore
{
    /// <summary>
    /// The second program's composition host as its start (032) builds it, for a run that another program drives
    /// without a window (the dummy shell): its services over its main trunk and the loaders of the shell assemblies
    /// beside it.
    /// </summary>
    public class RingCoreHostTests
    {
        private static ICompositionHost BuildHost(params string[] arguments) =>
            RingCoreAnalyzerCompositionHostBuilder.BuildRingCoreShell(new CompositionHostBuilder("RingCoreProfiler", arguments)).Build();

        [Fact]
        public void TheHostComposesTheTrunksServicesAndTheShellAssemblysLoaders_WithoutAWindow()
        {
            using (var host = BuildHost("--IsAutomated=true", "--IsHeadless=true"))
            {
                var graph = host.Graph;
                Assert.False(graph.GetInstance<IShell>().TryPerformOnDataContext<object>(_ => { }));

                // The root composition: the program's main trunk and the ring-core engine's objects under it.
                var trunk = Assert.IsType<RingCoreProfilerCLT>(graph.GetInstance<ICoreLogicTrunk>());
                var engine = trunk.GetInterface<ISupportGetInterfaceX>("RESULT_ENGINE");
                Assert.Same(engine.GetInterfaceX("RING_CORE_APERTURE_SETTINGS"), graph.GetInstance<IRingCoreApertureSettings>());
                Assert.Same(engine.GetInterfaceX("CROSS_SECTION"), graph.GetInstance<ICrossSection>());

                // The data source controller over the trunk's data source trunk, which offers no source while no
                // console service runs.
                var controller = graph.GetInstance<IDataSourceController>();
                Assert.Same(controller, graph.GetInstance<IDataSourceController>());
                Assert.Null(controller.CurrentDataSource);
                Assert.Same(trunk.GetInterface<ICoreLogicTrunk>("DATA_SOURCE_TRUNK").GetInterfaceX("SOURCE_SELECT_CONNECT"), graph.GetInstance<ISourceSelectConnect>());

                // The loaders of RingCoreProfiler.UI.Shared.dll, found beside the program.
                var loaders = graph.GetAll<RibbonUILoader>().Select(l => l.GetType()).ToList();
                Assert.Contains(typeof(PersistenceBackstageLoader), loaders);
                Assert.Contains(typeof(OptionsUILoader), loaders);
            }
        }

        [Fact]
        public void ALoaderWhoseDependencyIsMissing_IsReportedWhenTheShellTakesTheLoaders()
        {
            var builder = new CompositionHostBuilder("RingCoreProfiler");
            using (var host = builder.LoadShellAssemblies(new Wildcard("Fenreria.Tests.dll")).Build())
            {
                var error = Assert.Throws<ActivationException>(() => host.Graph.GetAll<RibbonUILoader>());
                Assert.Contains(nameof(IMissingService), error.Message);
            }
        }

        [Fact]
        public void AnOptionIsReadFromTheConfiguration_AndKeepsItsDefaultWhenAbsent()
        {
            SplashOptions Splash(params string[] arguments)
            {
                using (var host = new CompositionHostBuilder("RingCoreProfiler", arguments).UseOptions<SplashOptions>().Build())
                {
                    return host.Graph.GetInstance<SplashOptions>();
                }
            }

            Assert.False(Splash().ShowSplash);
            Assert.True(Splash("--SplashOptions:ShowSplash=true").ShowSplash);
        }
    }

    public interface IMissingService
    {
    }

    /// <summary>
    /// A loader of a shell assembly that needs a service that nothing registers.
    /// </summary>
    public class LoaderWithMissingService : RibbonUILoader
    {
        public LoaderWithMissingService(IMissingService service)
        {
        }

        public override System.Threading.Tasks.Task Load(IRibbonUIBuilder builder) => System.Threading.Tasks.Task.CompletedTask;
    }
}
