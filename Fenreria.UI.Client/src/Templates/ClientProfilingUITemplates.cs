/*
 * Exposes a fixed set of UI templates, one per XAML resource in this assembly's Templates folder.
 * Each property uses an auto-property initializer, so every template is built once when the class
 * is first initialized, and each read returns that same instance.
 */
using System;
using EvsaLix.UI.Templating;

namespace Fenreria.UI.Client.Templates
{
	public static class ClientProfilingUITemplates
	{
		public static UITemplate Diagnostics { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/Diagnostics.xaml", UriKind.Absolute));
		public static UITemplate EGB { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/EGB.xaml", UriKind.Absolute));
		public static UITemplate FrameBuffer { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/FrameBuffer.xaml", UriKind.Absolute));
		public static UITemplate FrameData { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/FrameData.xaml", UriKind.Absolute));
		public static UITemplate FrameFormat { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/FrameFormat.xaml", UriKind.Absolute));
		public static UITemplate Gamma { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/Gamma.xaml", UriKind.Absolute));
		public static UITemplate Licensing { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/Licensing.xaml", UriKind.Absolute));
		public static UITemplate Logging { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/Logging.xaml", UriKind.Absolute));
		public static UITemplate Options { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/Options.xaml", UriKind.Absolute));
		public static UITemplate Processing { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/Processing.xaml", UriKind.Absolute));
		public static UITemplate SaveLoad { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/SaveLoad.xaml", UriKind.Absolute));
		public static UITemplate Statistics { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/Statistics.xaml", UriKind.Absolute));
		public static UITemplate Trigger { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/Trigger.xaml", UriKind.Absolute));
		public static UITemplate Ultracal { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.UI.Client;component/Templates/Ultracal.xaml", UriKind.Absolute));
	}
}
