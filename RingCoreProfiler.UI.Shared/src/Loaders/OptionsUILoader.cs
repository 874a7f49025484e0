/*
 * Adds an options backstage tab with two groups, colour theme and window layout, each with its own
 * view model and the shared options template.
 */
using EvsaLix.UI;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using System;
using System.Threading.Tasks;

namespace RingCoreProfiler.UI.Shared.Loaders
{
    public class OptionsUILoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithOptionsBackstageTab(async tb =>
            {
                // Sort orders 1 and 2 put theme above layout. The groups are built one after the
                // other, and each is awaited before the next.
                await tb.BuildGroup<ThemeOptionsGroupViewModel>("ThemeOptions", gb =>
                {
                    gb.WithCaption(SPResource.ColorTheme)
                        .WithSortOrder(1)
                        .WithTemplate(EvsaLix.UI.Templates.ClientUITemplates.Options);
                }).ConfigureAwait(false);

                await tb.BuildGroup<DockLayoutOptionsViewModel>("LayoutOptions", gb =>
                {
                    gb.WithCaption(SPResource.WindowLayout)
                        .WithSortOrder(2)
                        .WithTemplate(EvsaLix.UI.Templates.ClientUITemplates.Options);
                }).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
