/*
 * Registers a tooltip builder backed by this assembly's resource manager during the ribbon
 * pre-load phase; the main load phase adds nothing.
 */
#nullable enable

using System.Threading.Tasks;
using EvsaLix.UI.Views;
using RingCoreProfiler.Aperture.UI.Properties;

namespace RingCoreProfiler.Aperture.UI
{
    public class ApertureUILoader : RibbonUILoader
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
