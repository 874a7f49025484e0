/*
 * Registers the three data-source view models as singletons in the composition graph, so each
 * later resolution of one of them returns the same instance. Configure registers nothing, and all
 * registration happens in Compose.
 */
using EvsaLix.Composition;
using EvsaLix.UI.Controllers;
using EvsaLix.UI.Themes;

using Microsoft.Extensions.Configuration;

using RingCoreProfiler.DataSource.UI.ViewModels;

using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.DataSource.UI
{
    /// <summary>
    /// Composition source registering RingCoreProfiler DataSource UI services.
    /// </summary>
    public class DataSourceUICompositionSource : ICompositionSource
    {
        public void Configure(CompositionGraph graph, IConfiguration configuration)
        {
        }

        public void Compose(CompositionGraph graph, IConfiguration configuration)
        {
            // As a singleton, every consumer of the device selection view model resolves the same
            // object.
            graph.RegisterSingleton<DeviceSelectionViewModel>();
            graph.RegisterSingleton<UltracalGroupViewModel>();
            graph.RegisterSingleton<AutoXGroupViewModel>();
        }
    }
}
