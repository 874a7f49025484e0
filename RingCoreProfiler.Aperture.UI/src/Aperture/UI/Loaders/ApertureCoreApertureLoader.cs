/*
 * Adds one group, captioned "Manual Aperture" with sort order 1, to the aperture ribbon page,
 * pairing the aperture settings view model with its settings template.
 */
using System.Threading.Tasks;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using RingCoreProfiler.Aperture.UI.Templates;
using RingCoreProfiler.Aperture.UI.ViewModels;

namespace RingCoreProfiler.Aperture.UI.Loaders;

public class ApertureCoreApertureLoader : RibbonUILoader
{
    public override async Task Load(IRibbonUIBuilder builder)
    {
        await builder.BuildWithAperturePage(async pb =>
        {
            await pb.BuildGroup<ApertureSettingsViewModel>("ManualAperture", gb =>
            {
                gb.WithSortOrder(1)
                    .WithTemplate(ApertureUITemplates.ApertureSetttings)
                    .WithCaption("Manual Aperture");
            }).ConfigureAwait(false);
        }).ConfigureAwait(false);
    }
}
