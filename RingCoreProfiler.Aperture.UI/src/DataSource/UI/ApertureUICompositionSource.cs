/*
 * Composition source for the aperture UI. Compose registers both aperture view models as
 * singletons, so each resolves to one shared instance, and Configure adds nothing to the graph.
 */
using EvsaLix.Composition;
using Microsoft.Extensions.Configuration;
using RingCoreProfiler.Aperture.UI.ViewModels;

namespace RingCoreProfiler.DataSource.UI
{
    public class ApertureUICompositionSource : ICompositionSource
    {
        public void Configure(CompositionGraph graph, IConfiguration configuration)
        {
        }

        public void Compose(CompositionGraph graph, IConfiguration configuration)
        {
            graph.RegisterSingleton<AutoRingCoreApertureViewModel>();
            graph.RegisterSingleton<ApertureSettingsViewModel>();
        }
    }
}
