/*
 * Hooks the beam maker into ribbon UI loading: PreLoad gives the builder a tooltip builder drawn
 * from the client resource manager, and Load adds nothing further.
 */
using RingCoreProfiler.Source.BeamMaker.UI.ViewModels;
using EvsaLix.UI.Client;
using EvsaLix.UI.Templating;
using EvsaLix.UI.ViewModels;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.UI.Views;

namespace RingCoreProfiler.Source.BeamMaker.UI
{
    public class BeamMakerUILoader : RibbonUILoader
    {
        public override Task Load(IRibbonUIBuilder builder)
        {
            // Returns an already finished task, so callers awaiting Load continue at once without
            // any ribbon items being added.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Registers tooltips from the client resource manager before any ribbon content is built.
        /// </summary>
        public override Task PreLoad(IRibbonUIBuilder builder)
        {
            builder.AddToolTipBuilder(new ResourceToolTipBuilder(EvsaLix.UI.Client.Resource.ResourceManager));
            return Task.CompletedTask;
        }
    }
}
