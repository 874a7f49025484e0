/*
 * Adds a trigger group to the data-source ribbon page and, from inside the group setup, a matching
 * status item on the left side of the status bar. Both use the shared Trigger template and the
 * same TriggerViewModel content. The content setup hides the input-polarity, output-trigger and
 * input-delay controls.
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
    public class VimbaTriggerLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pageBuilder =>
                pageBuilder.BuildGroup<TriggerViewModel>("TriggerGroup", groupBuilder =>
                {
                    groupBuilder.ConfigureGroup(v =>
                    {
                        v.IsVisible = true;
                        // Passing v.Content makes the status item show the same view model
                        // instance the group edits, so both display one state.
                        builder.BuildStatusItem("VimbaTriggerStatus", RibbonStatusSide.Left, v.Content,  si => si.WithSortOrder(2).WithTemplate(ClientProfilingUITemplates.Trigger));
                    }).WithCaption(SPResource.Trigger)
                    .WithTemplate(ClientProfilingUITemplates.Trigger)
                    .WithSortOrder(102);
                    groupBuilder.ConfigureContent(vm =>
                    {
                        vm.HideTriggerInPolarity = true;
                        vm.HideOutTrigger = true;
                        vm.HideTriggerInDelay = true;
                    });
                })).ConfigureAwait(false);
        }
    }
}
