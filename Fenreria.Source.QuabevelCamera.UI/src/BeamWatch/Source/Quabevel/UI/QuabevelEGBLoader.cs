/*
 * Adds an exposure group to the data source ribbon page. The group is shown by default, and its
 * visibility is saved and restored through the persister under the path Ribbon/<group name>, key
 * Visible, with true as the default.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Views;
using BeamWatch.UI.Shared.Templates;
using BeamWatch.UI.Shared.ViewModels;
using EvsaLix.UI.ViewModels;
using EvsaLix.Configuration;

namespace BeamWatch.Source.Quabevel.UI
{
    public class QuabevelEGBLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pb => pb.BuildGroup<BeamWatchExposureViewModel>("EGBGroup", gb => gb.ConfigureGroup(v =>
            {
                v.IsVisible = true;

                // The persistence subscription is disposed with the group's content, so it lives
                // only as long as that content.
                builder.PersisterSelector.DataSource.Subscribe(
                    SettingPath.Create("Ribbon", v.Name), 
                    "Visible", 
                    () => v.IsVisible, 
                    visible => v.IsVisible = visible,
                    true)
                    .DisposeWith(v.Content);
            }).WithCaption(SPResource.Exposure).WithSortOrder(100).WithTemplate(SharedUITemplates.Exposure))).ConfigureAwait(false);
        }

    }
}
