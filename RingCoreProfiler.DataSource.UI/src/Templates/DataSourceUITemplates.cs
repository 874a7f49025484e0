/*
 * Exposes this assembly's XAML templates as pack URIs built from one base path; each is created
 * once, during type initialization.
 */
using System;
using EvsaLix.UI.Templating;

namespace RingCoreProfiler.DataSource.UI.Templates {
    public static class DataSourceUITemplates {
        /// <summary>
        /// Ends in a slash so each file name appends directly, giving for example
        /// ".../Templates/AutoX.xaml".
        /// </summary>
        private const string UI_Source = "pack://application:,,,/RingCoreProfiler.DataSource.UI;component/Templates/";

        public static UITemplate DeviceSelection { get; } =
            UITemplate.FromUri(new Uri(UI_Source + "DeviceSelection.xaml"));

        public static UITemplate Ultracal { get; } = 
            UITemplate.FromUri(new Uri(UI_Source + "Ultracal.xaml"));

        public static UITemplate AutoX { get; } =
            UITemplate.FromUri(new Uri(UI_Source + "AutoX.xaml"));
    }
}
