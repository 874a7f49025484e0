/*
 * Registers the services and view models of the views module in the composition graph, each as a
 * singleton. Configure adds nothing. Compose builds the beam display adapter through a factory. It
 * registers the remaining services by type: the beam display settings, the 2D beam display view
 * model, the results and polar view models, and the power and energy controller.
 */
#region Using directives

using EvsaLix.Composition;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.BeamDisplay;
using Microsoft.Extensions.Configuration;
using RingCoreProfiler.Views.UI.Adapters;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.Views.UI.ViewModels;
using SimpleInjector;
using Fenreria.Interfaces.DataSource;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Results;

#endregion

namespace RingCoreProfiler.Views.UI
{
    public class ViewsUICompositionSource : ICompositionSource
    {
        #region ICompositionSource Implementation

        public void Configure(CompositionGraph graph, IConfiguration configuration)
        {
        }

        public void Compose(CompositionGraph graph, IConfiguration configuration)
        {
            // A factory is needed because the adapter's constructor takes a cross section, a
            // results provider and a frame-computer manager; the factory resolves these from the
            // same graph.
            graph.RegisterSingleton<IBeamDisplayAdapter>(() =>
                new RingCoreBeamDisplayAdapter(
                    graph.GetInstance<ICrossSection>(),
                    graph.GetInstance<IResultsProvider>(),
                    graph.GetInstance<IManageFrameComputersImmediate>()));

            graph.RegisterSingleton<IBeamDisplaySettings, BeamDisplaySettings>();

            // 2D Beam Display ViewModel
            graph.RegisterSingleton<BeamDisplay2DViewModel>();

            // RingCore-specific ViewModels
            graph.RegisterSingleton<ResultsViewModel>();
            graph.RegisterSingleton<PolarDisplayViewModel>();

            // Power and Energy Meter Controller
            graph.RegisterSingleton<IPowerEnergyController, PowerEnergyController>();
        }

        #endregion
    }
}
