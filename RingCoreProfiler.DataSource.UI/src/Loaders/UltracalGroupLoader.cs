/*
 * Registers the Ultracal group on the data source ribbon page under key "UltracalGroup", with sort
 * order 2, the Ultracal caption resource and the Ultracal XAML template, backed by
 * UltracalGroupViewModel.
 */
using EvsaLix.UI;
using EvsaLix.UI.Views;
using RingCoreProfiler.DataSource.UI.Templates;
using RingCoreProfiler.DataSource.UI.ViewModels;
using System.Threading.Tasks;

namespace RingCoreProfiler.DataSource.UI.Loaders {
    public class UltracalGroupLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(async pb =>
            {
                await pb.BuildGroup<UltracalGroupViewModel>("UltracalGroup",
                    gb => { gb.WithSortOrder(2).WithCaption(SPResource.Ultracal).WithTemplate(DataSourceUITemplates.Ultracal); })
                    .ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
