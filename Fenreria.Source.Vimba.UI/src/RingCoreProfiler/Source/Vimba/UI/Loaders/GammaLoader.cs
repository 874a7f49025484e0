/*
 * Adds a gamma group to the data-source ribbon page, bound to GammaViewModel, captioned from the
 * resource strings and drawn with the shared Gamma template.
 */
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using EvsaLix.UI.ViewModels;

using EvsaLix.UI;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Templating;
using EvsaLix.UI.Views;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Client.Templates;

namespace RingCoreProfiler.Source.Vimba.UI.Loaders
{
    public class GammaLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pageBuilder =>
                pageBuilder.BuildGroup<GammaViewModel>("GammaGroup", groupBuilder =>
                    groupBuilder.ConfigureGroup(v =>
                    {
                        v.IsVisible = true;
                    }).WithCaption(SPResource.Gamma)
                    .WithTemplate(ClientProfilingUITemplates.Gamma)
                    .WithSortOrder(101))).ConfigureAwait(false);
        }
    }
}
