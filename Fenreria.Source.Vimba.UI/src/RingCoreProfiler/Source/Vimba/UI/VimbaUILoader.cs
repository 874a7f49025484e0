/*
 * Loads no ribbon content; its only work is in PreLoad, which registers a tooltip builder that
 * draws its text from Resource.ResourceManager.
 */
using System.Threading.Tasks;
using EvsaLix.UI.Views;
using EvsaLix.UI.Client;

namespace RingCoreProfiler.Source.Vimba.UI
{
	public class VimbaUILoader : RibbonUILoader
	{
		public override Task Load (IRibbonUIBuilder builder)
		{
			return Task.CompletedTask;
		}

		public override Task PreLoad (IRibbonUIBuilder builder)
		{
            // Global tooltips
            builder.AddToolTipBuilder(new ResourceToolTipBuilder(Resource.ResourceManager));

            return Task.CompletedTask;
		}
	}
}
