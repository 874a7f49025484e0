/*
 * Adds the licensing group to the data source ribbon page with sort order 3, and lets the view
 * model, not user preference, decide whether it is shown.
 */
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Views;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.DataSource.UI.Loaders
{
    public class LicensingLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pb => pb.BuildGroup<LicensingViewModel>("LicensingGroup", gb =>
                {
                    // StartWith supplies the current IsVisible ahead of any VisibleChange, so the
                    // group gets its initial visibility without waiting for the first change.
                    gb.WithCaption(SPResource.Licensing)
                        .WithSortOrder(3)
                        .WithTemplate(ClientProfilingUITemplates.Licensing)
                        .ConfigureGroup(g => { g.AllowPreferredVisibility = false; })
                        .ConfigureContent(vm => { gb.TriggerVisibility(vm.VisibleChange.StartWith(vm.IsVisible)); });
                }))
                .ConfigureAwait(false);
        }
    }
}
