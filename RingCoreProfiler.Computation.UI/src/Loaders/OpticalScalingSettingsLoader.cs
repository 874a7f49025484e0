/*
 * Adds the optical scaling ribbon group and defines BuildWithCalculationsPage, which all three
 * loaders here use to reach one Calculations page. The helper requests the page keyed
 * "Calculations" and passes IfCreated a callback that sets the caption, sort order 4, key tip "C"
 * and group visibility. It awaits that call and only then runs the caller's group-building action,
 * so each loader's group goes onto that page.
 */
using System;
using System.Threading.Tasks;

using EvsaLix.UI;
using EvsaLix.UI.Views;

using RingCoreProfiler.Computation.UI.Templates;
using RingCoreProfiler.Computation.UI.ViewModels;

namespace RingCoreProfiler.Computation.UI.Loaders
{
    public class OpticalScalingSettingsLoader: RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithCalculationsPage(async pb =>
            {
                // Sort order 2 places this group between the heat simulation group (1) and the
                // power/energy group (3).
                await pb.BuildGroup<OpticalScalingSettingsViewModel>(
                    "Optical Scale",
                    gb => gb.WithSortOrder(2)
                            .WithTemplate(ComputationUITemplates.OpticalScalingSetttings)
                            .WithCaption(SPResource.OpticalScaling))
                        .ConfigureAwait(false);
            })
            .ConfigureAwait(false);
        }
    }

    static class OpticalScalingSettingsLoaderExtensions
    {
        public static async Task BuildWithCalculationsPage(this IRibbonUIBuilder builder, Func<IRibbonPageBuilder, Task> pageBuildAction)
        {
            // Both arguments are checked before BuildPage is called. Because the method is async,
            // a null faults the returned task with ArgumentNullException.
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (pageBuildAction == null)
                throw new ArgumentNullException(nameof(pageBuildAction));

            await builder.BuildPage(
                "Calculations",
                async pageBuilder =>
                {
                    // Page-level settings are awaited before the caller's action runs, so groups
                    // are built after the page's own configuration step.
                    await
                        pageBuilder.IfCreated(b =>
                                   {
                                       // RememberGroupVisibility receives the outer ribbon builder
                                       // captured from the extension's argument, not the page
                                       // builder b.
                                       b.WithCaption(SPResource.Calculations)
                                        .WithSortOrder(4)
                                        .WithKeyTip("C")
                                        .RememberGroupVisibility(builder);
                                       return Task.CompletedTask;
                                   })
                                   .ConfigureAwait(false);

                    await pageBuildAction(pageBuilder).ConfigureAwait(false);
                }
            ).ConfigureAwait(false);
        }
    }
}
