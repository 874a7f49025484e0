/*
 * Adds an aperture group to a ribbon page keyed "Aperture". Load passes a group-building callback
 * to BuildWithAperturePage, which checks both arguments and then calls BuildPage. Inside BuildPage
 * it passes the page's caption, sort order 2, key tip "A" and group-visibility setting to
 * IfCreated, then runs the callback.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.Composition;
using EvsaLix.UI;
using EvsaLix.UI.Views;
using RingCoreProfiler.Aperture.UI.Templates;
using RingCoreProfiler.Aperture.UI.ViewModels;
using SimpleInjector;

namespace RingCoreProfiler.Aperture.UI.Loaders
{
    public class AutoRingCoreApertureLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithAperturePage(async pb =>
                {
                    // The group is typed to AutoRingCoreApertureViewModel, which
                    // ApertureUICompositionSource registers as a singleton, and it uses the
                    // AutoAperture template.
                    await pb.BuildGroup<AutoRingCoreApertureViewModel>("AutoRingApertureViewModel", gb => gb
                            .WithSortOrder(0)
                            .WithTemplate(ApertureUITemplates.AutoAperture))
                        .ConfigureAwait(false);
                })
                .ConfigureAwait(false);
        }
    }
    internal static class AutoRingCoreApertureLoaderExtensions
    {
        public static async Task BuildWithAperturePage(this IRibbonUIBuilder builder, Func<IRibbonPageBuilder, Task> pageBuildAction)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (pageBuildAction == null)
            {
                throw new ArgumentNullException(nameof(pageBuildAction));
            }
            // The IfCreated call is awaited before pageBuildAction runs, so the page settings are
            // applied before any caller groups are added.
            await builder.BuildPage("Aperture", async pageBuilder =>
            {
                await pageBuilder.IfCreated(b => b
                    .WithCaption(SPResource.Apertures)
                    .WithSortOrder(2)
                    .WithKeyTip("A")
                    .RememberGroupVisibility(builder)).ConfigureAwait(false);

                await pageBuildAction(pageBuilder).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
