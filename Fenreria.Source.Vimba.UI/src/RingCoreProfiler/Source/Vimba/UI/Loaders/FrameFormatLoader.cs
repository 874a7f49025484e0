/*
 * Adds a frame-format group to the data-source ribbon page, bound to FrameFormatViewModel,
 * captioned from the resource strings and drawn with the shared FrameFormat template at a fixed
 * sort order.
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
using Fenreria.UI.Client.Templates;

namespace RingCoreProfiler.Source.Vimba.UI.Loaders
{
	public class FrameFormatLoader : OnDemandRibbonUILoader
	{
		public override async Task Load(IRibbonUIBuilder builder) {
			await builder.BuildWithDataSourcePage(pageBuilder =>
				pageBuilder.BuildGroup<FrameFormatViewModel>("FrameFormatGroup", groupBuilder =>
	       		groupBuilder.ConfigureGroup(v => {
		       			// The group is made visible on every configuration pass; nothing in the
		       			// callback reads the view model's state.
		       			v.IsVisible = true;
		       		}).WithCaption(SPResource.FrameFormat)
					.WithTemplate(ClientProfilingUITemplates.FrameFormat)
		       		.WithSortOrder(5))).ConfigureAwait(false);
		}
	}
}
