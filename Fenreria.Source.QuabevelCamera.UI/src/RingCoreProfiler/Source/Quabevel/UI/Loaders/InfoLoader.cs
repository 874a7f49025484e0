/*
 * Adds a "Camera Info" group to the data source page, bound to QuabevelInfoViewModel and drawn
 * with the assembly's Info template. The caption is a literal string, not a resource.
 */
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Views;
using RingCoreProfiler.Source.Quabevel.UI.ViewModels;
using RingCoreProfiler.Source.Quabevel.UI.Templates;

namespace RingCoreProfiler.Source.Quabevel.UI.Loaders
{
    public class InfoLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pageBuilder =>
            {
                // The built group is held in a local and then returned, because the page builder
                // callback must hand back the group builder.
                var infoBuilder =
                    pageBuilder.BuildGroup<QuabevelInfoViewModel>("InfoGroup", groupBuilder =>
                        groupBuilder
                            .ConfigureGroup(v =>
                            {
                                v.IsVisible = true;
                            })
                            .WithCaption("Camera Info")
                            .WithTemplate(QuabevelUITemplates.Info)
                            .WithSortOrder(103));

                return infoBuilder;
            })
            .ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
