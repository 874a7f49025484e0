/*
 * A ribbon loader whose only work happens in PreLoad, which adds a tool-tip builder backed by the
 * assembly's resource manager; Load adds nothing and returns an already completed task.
 */
using System.Threading.Tasks;
using EvsaLix.Composition;
using EvsaLix.UI;
using EvsaLix.UI.Views;
using RingCoreProfiler.Computation.UI.Properties;

namespace RingCoreProfiler.Computation.UI
{
    public class ComputationUILoader : RibbonUILoader
    {
        public override Task Load(IRibbonUIBuilder builder)
        {
            return Task.CompletedTask;
        }

        public override Task PreLoad(IRibbonUIBuilder builder)
        {
            builder.AddToolTipBuilder(new ResourceToolTipBuilder(Resources.ResourceManager));
            return Task.CompletedTask;
        }
    }
}
