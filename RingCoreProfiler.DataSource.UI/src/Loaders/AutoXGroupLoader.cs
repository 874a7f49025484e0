/*
 * Registers the AutoX group on the data source ribbon page under key "AutoXGroup", with sort order
 * 3, the AutoX caption resource and the AutoX XAML template, bound to AutoXGroupViewModel.
 */
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Views;
using RingCoreProfiler.DataSource.UI.Templates;
using RingCoreProfiler.DataSource.UI.ViewModels;

namespace RingCoreProfiler.DataSource.UI.Loaders {
    public class AutoXGroupLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(async pb =>
            {
                await pb.BuildGroup<AutoXGroupViewModel>("AutoXGroup",
                    gb => { gb.WithSortOrder(3).WithCaption(SPResource.AutoX).WithTemplate(DataSourceUITemplates.AutoX); })
                    .ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
