/*
 * Adds an always-visible trigger group to the data source page, bound to TriggerViewModel with the
 * shared Trigger template. While the group is configured, the same view model also feeds a
 * left-side status bar item. Two trigger options are hidden on the content.
 */
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Templating;
using EvsaLix.UI.Views;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.Source.Quabevel.UI.Loaders
{
    public class QuabevelTriggerLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pageBuilder =>
            {
                return pageBuilder.BuildGroup<TriggerViewModel>("TriggerGroup", groupBuilder =>
                {
                    groupBuilder.ConfigureGroup(v =>
                        {
                            v.IsVisible = true;
                            // The status item is built inside the group configuration callback and
                            // reuses v.Content. The ribbon group and the status bar therefore show
                            // one TriggerViewModel instance, both with the Trigger template.
                            builder.BuildStatusItem("QuabevelTriggerStatus", RibbonStatusSide.Left, v.Content,
                                si =>
                                {
                                    si.WithSortOrder(2)
                                      .WithTemplate(ClientProfilingUITemplates.Trigger);

                                });
                        })
                        .WithCaption(SPResource.Trigger)
                        .WithTemplate(ClientProfilingUITemplates.Trigger)
                        .WithSortOrder(102);
                    
                    
                    // ConfigureContent sets two flags on the view model, HideTriggerInPolarity and
                    // HideOutTrigger. The group and status item templates can then leave out those
                    // trigger options.
                    groupBuilder.ConfigureContent(vm =>
                    {
                        vm.HideTriggerInPolarity = true;
                        vm.HideOutTrigger = true;
                    });

                });
            }).ConfigureAwait(false);
        }
    }
}
