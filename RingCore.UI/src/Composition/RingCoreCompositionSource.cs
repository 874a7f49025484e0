using EvsaLix;
using EvsaLix.Composition;
using EvsaLix.Extensions;
using EvsaLix.UI.Results;
using Microsoft.Extensions.Configuration;
using RingCoreProfiler.DataSource.UI;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.ResultEngine;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Shell.Composition;
using Fenreria.UI.Client.Controllers;
using RingCoreProfiler.Interfaces.UI;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Configuration;
using Fenreria.Setup;

namespace RingCoreProfiler.UI.Composition
{
  /// <summary>
  /// This class configures the graph with the necessary factories that should not be exposed
  /// under normal circumstances, but we need them for internal composition.  It basically
  /// outlines the dependency graph for internal modules that need to expose and accept specific dependencies.
  /// it also configures the results engine so we can use it in states that are not
  /// initialized with profiling data.
  ///
  /// Before any outbound interfaces are requested, the instance trunk and the configurator
  /// are created and put together.  These happen to be singletons, so they are always around for
  /// any user that requests anything.  the instance trunk provides all of the interfaces that
  /// are exported when the trunk is configured.
  /// </summary>
  /// <seealso cref="EvsaLix.Composition.ICompositionSource" />
  public class RingCoreCompositionSource : ICompositionSource
  {
    /// <summary>
    /// Registers the result filter, the trunk and the interfaces exported by the trunk.
    /// </summary>
    /// <param name="graph">The composition graph.</param>
    /// <param name="configuration">The configuration.</param>
    public void Compose(CompositionGraph graph, IConfiguration configuration)
    {
      // Register the result filter.
      _ = graph.RegisterSingleton<IResultFilter, ResultFilter>();

      // Register the trunk and the configurator.
      _ = graph.RegisterCompositionSource<TrunkDependencyConfigurator<RingCoreProfilerCLT>>(configuration);

      // Each interface is fetched lazily from the trunk on first resolve. The trunk must be able
      // to provide RESULT_ENGINE by then, and the key strings must match what it exports.
      _ = graph.RegisterSingleton(() => this.GetResultEngine(graph).GetInterface<ICoreAperture>("CORE_APERTURE"));
      _ = graph.RegisterSingleton(() => this.GetResultEngine(graph).GetInterface<IRingAperture>("RING_APERTURE"));
      _ = graph.RegisterSingleton(() => this.GetResultEngine(graph).GetInterface<IRingCoreApertureSettings>("RING_CORE_APERTURE_SETTINGS"));
      _ = graph.RegisterSingleton(() => this.GetResultEngine(graph).GetInterface<ICrossSection>("CROSS_SECTION"));
      _ = graph.RegisterSingleton(() => this.GetResultEngine(graph).GetInterface<IEnergyMonitor>("ENERGY_MONITOR"));
      // These two come from DATA_SOURCE_TRUNK rather than the result engine.
      _ = graph.RegisterSingleton(() => this.GetDataSourceTrunk(graph).GetInterface<IBloomingCorrection>("BLOOMING_CORRECTION"));
      _ = graph.RegisterSingleton(() => this.GetDataSourceTrunk(graph).GetInterface<IPointSpreadCoordinator>("POINT_SPREAD_COORDINATOR"));
    }

    /// <summary>
    /// Nothing is configured here; all registration happens in Compose.
    /// </summary>
    public void Configure(CompositionGraph compositionGraph, IConfiguration configuration)
    {
    }

    /// <summary>
    /// This is looked up on every call, but each caller is a singleton factory, so it runs once per
    /// interface.
    /// </summary>
    private ISupportGetInterfaceX GetResultEngine(CompositionGraph compositionGraph)
    {
      return compositionGraph.GetInstance<ICoreLogicTrunk>().GetInterface<ISupportGetInterfaceX>("RESULT_ENGINE");
    }

    private ISupportGetInterfaceX GetDataSourceTrunk(CompositionGraph compositionGraph)
    {
      return compositionGraph.GetInstance<ICoreLogicTrunk>().GetInterface<ISupportGetInterfaceX>("DATA_SOURCE_TRUNK");
    }
  }
}
