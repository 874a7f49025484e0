/*
 * Contributes no ribbon content in Load. Its only work is in PreLoad, which adds a tool-tip
 * builder backed by this assembly's resource manager so tool-tip text can be looked up from those
 * resources.
 */
using System.Threading.Tasks;

using EvsaLix.UI.Views;

using RingCoreProfiler.DataSource.UI.Properties;
using RingCoreProfiler.DataSource.UI.Templates;
using RingCoreProfiler.DataSource.UI.ViewModels;

using Fenreria.Interfaces.DataSourceManager;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Templates;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.DataSource.UI
{
    /// <summary>
    /// RingCoreProfiler DataSource UI loader. Registers the resource based tool tips.
    /// </summary>
    public class DataSourceUILoader : RibbonUILoader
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
