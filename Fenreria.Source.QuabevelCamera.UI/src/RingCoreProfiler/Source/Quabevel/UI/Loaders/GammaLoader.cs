/*
 * Adds a gamma group to the data source page that is always visible. It is bound to
 * GammaViewModel, with the shared client profiling Gamma template and a resource caption.
 */
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Views;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.Source.Quabevel.UI.Loaders
{
    public class GammaLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pageBuilder =>
            {
                return pageBuilder.BuildGroup<GammaViewModel>("GammaGroup", groupBuilder =>
                {
                    groupBuilder.ConfigureGroup(v =>
                        {
                            v.IsVisible = true;
                        })
                        .WithCaption(SPResource.Gamma)
                        .WithTemplate(ClientProfilingUITemplates.Gamma)
                        .WithSortOrder(5);
                });
            }).ConfigureAwait(false);
        }
    }
}
