/*
 * Adds an Ultracal status item on the left side of the ribbon status area, with sort order 2,
 * rendered with the client-profiling Ultracal template and bound to UltracalViewModel.
 */
using System.Threading.Tasks;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Views;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.DataSource.UI.Loaders {
    public class UltracalStatusLoader : RibbonUILoader {
        public override async Task Load(IRibbonUIBuilder builder) {
            await builder.BuildStatusItem<UltracalViewModel>("UltracalStatus",
                        RibbonStatusSide.Left,
                        sb => { sb.WithSortOrder(2).WithTemplate(ClientProfilingUITemplates.Ultracal); })
                .ConfigureAwait(false);
        }
    }
}
