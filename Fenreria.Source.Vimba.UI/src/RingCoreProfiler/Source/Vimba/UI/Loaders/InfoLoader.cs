/*
 * Adds a Camera Info group to the data-source ribbon page, bound to VimbaInfoViewModel and
 * rendered with the Info.xaml template from VimbaUITemplates.
 */
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using EvsaLix.UI.ViewModels;

using EvsaLix.UI;
using EvsaLix.UI.Ribbon;
using EvsaLix.UI.Templating;
using EvsaLix.UI.Views;


using Fenreria.UI.Client.ViewModels;
using RingCoreProfiler.Source.Vimba.UI.ViewModels;
using RingCoreProfiler.Source.Vimba.UI.Templates;

namespace RingCoreProfiler.Source.Vimba.UI.Loaders
{
	public class InfoLoader : OnDemandRibbonUILoader
	{
		public override async Task Load(IRibbonUIBuilder builder)
		{
			await builder.BuildWithDataSourcePage(pageBuilder =>
				pageBuilder.BuildGroup<VimbaInfoViewModel>("InfoGroup", groupBuilder =>
				   groupBuilder.ConfigureGroup(v =>
				   {
					   v.IsVisible = true;
				   }).WithCaption("Camera Info")
				   .WithTemplate(VimbaUITemplates.Info)
				   .WithSortOrder(103))).ConfigureAwait(false);
		}
	}
}
