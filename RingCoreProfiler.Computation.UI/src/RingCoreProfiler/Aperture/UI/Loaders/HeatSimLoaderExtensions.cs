/*
 * Provides an extension that runs a caller-supplied build step on the ribbon page named
 * "Calculations". Before that step runs, the page's caption, sort order 2 and key tip "C" are
 * applied through IfCreated.
 */
using EvsaLix.UI;
using EvsaLix.UI.Views;
using System;
using System.Threading.Tasks;

namespace RingCoreProfiler.Aperture.UI.Loaders
{
    internal static class HeatSimLoaderExtensions
    {
        public static async Task BuildWithCalculationsPage(this IRibbonUIBuilder builder, Func<IRibbonPageBuilder, Task> pageBuildAction)
        {
            // Both arguments are checked before BuildPage is called, so a null argument throws
            // ArgumentNullException without touching the ribbon.
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));       

            if (pageBuildAction == null)
                throw new ArgumentNullException(nameof(pageBuildAction));

            // Heat Sim
            await builder.BuildPage("Calculations", async (pageBuilder) =>
            {
                await pageBuilder.IfCreated(b => { b.WithCaption(SPResource.Calculations).WithSortOrder(2).WithKeyTip("C").RememberGroupVisibility(builder); return Task.CompletedTask; }).ConfigureAwait(false);
                // The caller's action is awaited after the page settings, inside the same
                // BuildPage callback.
                await pageBuildAction(pageBuilder).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
