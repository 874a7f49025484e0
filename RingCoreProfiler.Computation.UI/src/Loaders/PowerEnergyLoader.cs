/*
 * Adds the power/energy ribbon group, bound to PowerEnergyViewModel, to the Calculations page by
 * awaiting BuildWithCalculationsPage with a group-building lambda.
 */
using System.Threading.Tasks;
using EvsaLix.UI.Views;

using RingCoreProfiler.Computation.UI.Templates;
using RingCoreProfiler.Computation.UI.ViewModels;

using EvsaLix.UI;

namespace RingCoreProfiler.Computation.UI.Loaders
{
    public class PowerEnergyLoader: RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithCalculationsPage(async pb =>
            {
                // Sort order 3 follows the heat simulation (1) and optical scaling (2) groups. The
                // caption comes from an SPResource string, apart from the key "Power/Energy".
                await pb.BuildGroup<PowerEnergyViewModel>(
                    "Power/Energy",
                    gb => gb.WithSortOrder(3)
                            .WithTemplate(ComputationUITemplates.PowerEnergySettings)
                            .WithCaption(SPResource.PowerEnergyResultGroupName))
                        .ConfigureAwait(false);
            })
            .ConfigureAwait(false);
        }
    }
}
