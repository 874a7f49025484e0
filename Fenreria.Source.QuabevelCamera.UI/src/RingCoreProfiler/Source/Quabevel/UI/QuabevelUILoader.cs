/*
 * Eager, not on-demand, ribbon loader. Load adds nothing. PreLoad registers a tooltip builder that
 * reads tooltip text from this assembly's resource manager.
 */
using System.Threading.Tasks;
using EvsaLix.UI.Client;
using EvsaLix.UI.Views;
using ReactiveUI;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.Source.Quabevel.UI
{
    public class QuabevelUILoader : RibbonUILoader
    {
        public override Task Load(IRibbonUIBuilder builder)
        {
            return Task.CompletedTask;
        }

        public override Task PreLoad(IRibbonUIBuilder builder)
        {
            builder.AddToolTipBuilder(new ResourceToolTipBuilder(Resource.ResourceManager));
            return Task.CompletedTask;
        }
    }
}
