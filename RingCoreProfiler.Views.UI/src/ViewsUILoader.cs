/*
 * A ribbon loader that builds nothing on the ribbon and, in PreLoad, registers a tooltip builder
 * that reads its text from this assembly's resources.
 */
#region Using directives

using EvsaLix.UI.Views;
using RingCoreProfiler.Views.UI.Properties;
using System.Threading.Tasks;

#endregion

namespace RingCoreProfiler.Views.UI
{
    public class ViewsUILoader : RibbonUILoader
    {
        #region RibbonUILoader Overrides

        public override Task Load(IRibbonUIBuilder builder)
        {
            return Task.CompletedTask;
        }

        public override Task PreLoad(IRibbonUIBuilder builder)
        {
            builder.AddToolTipBuilder(new ResourceToolTipBuilder(Resources.ResourceManager));

            return Task.CompletedTask;
        }

        #endregion
    }
}
