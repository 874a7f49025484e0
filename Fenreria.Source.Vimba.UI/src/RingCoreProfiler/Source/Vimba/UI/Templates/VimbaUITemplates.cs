/*
 * Holds the pack URI of the Info.xaml template, resolved once into a static property.
 */
using System;
using EvsaLix.UI.Templating;
using Fenreria.Interfaces;

namespace RingCoreProfiler.Source.Vimba.UI.Templates
{
	public static class VimbaUITemplates
	{
		public static UITemplate Info { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.Source.Vimba.UI;component/Templates/Info.xaml", UriKind.Absolute));

	}
}
