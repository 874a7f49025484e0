/*
 * Adds a frame format group to the data source page that is always visible. It is bound to
 * FrameFormatViewModel and uses the shared client profiling FrameFormat template with a resource
 * caption.
 */
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Views;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.Source.Quabevel.UI.Loaders
{
    public class FrameFormatLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pageBuilder =>
            {
                return pageBuilder.BuildGroup<FrameFormatViewModel>("FrameFormatGroup", groupBuilder =>
                {
                    groupBuilder.ConfigureGroup(v =>
                        {
                            v.IsVisible = true;
                        })
                        .WithCaption(SPResource.FrameFormat)
                        .WithTemplate(ClientProfilingUITemplates.FrameFormat)
                        .WithSortOrder(4);
                });
            }).ConfigureAwait(false);
        }
    }
}
