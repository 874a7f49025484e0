/*
 * Adds a blooming correction group to the ribbon's data source page when this on-demand loader
 * runs. The group is bound to BloomingCorrectionViewModel and drawn with the assembly's own
 * BloomingCorrection template. Its visibility comes from the view model instead of being fixed to
 * true.
 */
using System.Threading.Tasks;
using EvsaLix.UI.Views;
using RingCoreProfiler.Source.Quabevel.UI.ViewModels;
using RingCoreProfiler.Source.Quabevel.UI.Templates;

namespace RingCoreProfiler.Source.Quabevel.UI.Loaders
{
    public class BloomingCorrectionLoader : OnDemandRibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildWithDataSourcePage(pageBuilder =>
            {
                return pageBuilder.BuildGroup<BloomingCorrectionViewModel>(
                    "BloomingCorrectionGroup",
                    groupBuilder =>
                    {
                        groupBuilder
                            .ConfigureGroup(v =>
                            {
                                // The view model sets IsVisible only in its constructor, from
                                // whether the point spread coordinator supports blooming
                                // correction, so the group is hidden where that support is absent.
                                v.IsVisible = v.Content.IsVisible;
                            })
                            .WithCaption("Blooming Correction")
                            .WithTemplate(QuabevelUITemplates.BloomingCorrection)
                            .WithSortOrder(16);
                    });
            })
            .ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
