using System.Threading.Tasks;

using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Templating;
using EvsaLix.UI.Views;

using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.UI.Loaders
{
    /// <summary>
    /// Replaces the core FrameBufferViewModel status bar content with a custom template
    /// that keeps the "add frame to buffer" slider visible while capturing.
    /// </summary>
    public class FrameBufferLoader : RibbonUILoader
    {
        public override async Task Load(IRibbonUIBuilder builder)
        {
            await builder.BuildStatusItem<FrameBufferViewModel>(
                "RingCoreFrameBufferStatus",
                RibbonStatusSide.Right,
                sb =>
                {
                    sb.ConfigureContent(vm =>
                    {
                        // Keeps the capture slider visible while capturing; the rest of the status
                        // content stays as configured by the core FrameBufferViewModel.
                        vm.HideSliderWhileCapturing = false;
                    });

                    // Sort order 100 places this item among the right-side status items; the
                    // template is what shows the slider.
                    sb.WithSortOrder(100)
                      .WithTemplate(ClientProfilingUITemplates.FrameBuffer);
                }).ConfigureAwait(false);
        }
    }
}
