/*
 * Registers the computation UI's three settings view models (heat simulation, optical scaling,
 * power and energy) with the composition graph through RegisterSingleton. Configure is empty, so
 * all registration happens in Compose.
 */
using EvsaLix.Composition;
using Microsoft.Extensions.Configuration;
using RingCoreProfiler.Computation.UI.ViewModels;

namespace RingCoreProfiler.Computation.UI
{
    public class ComputationUICompositionSource : ICompositionSource
    {
        #region ICompositionSource Members

        public void Configure(CompositionGraph graph, IConfiguration configuration)
        {
            //nothing to configure
        }

        public void Compose(CompositionGraph graph, IConfiguration configuration)
        {            
            graph.RegisterSingleton<HeatSimSettingsViewModel>();
            graph.RegisterSingleton<OpticalScalingSettingsViewModel>();
            graph.RegisterSingleton<PowerEnergyViewModel>();
        }
        #endregion
    }
}
