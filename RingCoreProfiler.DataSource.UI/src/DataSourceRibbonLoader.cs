/*
 * Adds a data-source page to the ribbon holding one group bound to DeviceSelectionViewModel,
 * captioned "Data Source" and drawn with the device selection template. When that group's content
 * is configured, the view model instance it receives is also shown as a left-side status item with
 * the same template. The ribbon group and the status bar therefore display one shared instance.
 * Both awaits use ConfigureAwait(false).
 */
using System;
using System.Threading.Tasks;

using EvsaLix.UI;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Views;

using RingCoreProfiler.DataSource.UI.ViewModels;
using RingCoreProfiler.DataSource.UI.Templates;

using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Client.Templates;

namespace RingCoreProfiler.DataSource.UI
{
    /// <summary>
    /// Ribbon loader that adds a DataSource tab with DeviceSelectionViewModel
    /// and a matching device selection status item.
    /// </summary>
    public class DataSourceRibbonLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(async pb =>
            {
                await pb.BuildGroup<DeviceSelectionViewModel>(
                    SPResource.SourceInfo,
                    gb =>
                    {
                        gb.WithSortOrder(1)
                          .WithTemplate(DataSourceUITemplates.DeviceSelection)
                          .WithCaption("Data Source");

                        // The status item is built inside this callback because it needs the vm
                        // instance the group was given. It passes that instance straight to
                        // BuildStatusItem.
                        gb.ConfigureContent(vm =>
                        {
                            builder.BuildStatusItem<DeviceSelectionViewModel>(
                                "RingCoreDataSourceStatus",
                                RibbonStatusSide.Left,
                                vm,
                                itemBuilder => itemBuilder.WithTemplate(DataSourceUITemplates.DeviceSelection));
                        }).WithSortOrder(1);
                    }).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
