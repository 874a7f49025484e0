/*
 * Adds a ribbon group bound to HeatSimSettingsViewModel to the shared Calculations page. It does
 * this through the BuildWithCalculationsPage extension defined beside
 * OpticalScalingSettingsLoader.
 */
using System.Threading.Tasks;
using EvsaLix.UI.Views;

using RingCoreProfiler.Computation.UI.Templates;
using RingCoreProfiler.Computation.UI.ViewModels;

namespace RingCoreProfiler.Computation.UI.Loaders
{
    public class HeatSimSettingsLoader: RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithCalculationsPage(async pb =>
            {
                // The key "HeatSimSettings" is distinct from the other Calculations groups' keys.
                // Sort order 1 sits against 2 and 3 in the optical scaling and power/energy
                // loaders.
                await pb.BuildGroup<HeatSimSettingsViewModel>(
                    "HeatSimSettings",
                    gb => gb.WithSortOrder(1)
                            .WithTemplate(ComputationUITemplates.HeatSimSettings)
                            .WithCaption("Heat Simulation"))
                        .ConfigureAwait(false);
            })
            .ConfigureAwait(false);
        }
    }
}
