/*
 * Exposes two XAML templates as static UITemplate properties, each built once from an absolute
 * pack URI into this assembly's Templates folder.
 */
using System;
using EvsaLix.UI.Templating;
using RingCoreProfiler.Aperture.UI.ViewModels;

namespace RingCoreProfiler.Aperture.UI.Templates
{
    public static class ApertureUITemplates
    {
        private const string UI_Source = "pack://application:,,,/RingCoreProfiler.Aperture.UI;component/Templates/";

        public static UITemplate AutoAperture { get; } = UITemplate.FromUri(new Uri(UI_Source + "AutoAperture.xaml", UriKind.Absolute));
        
        public static UITemplate ApertureSetttings { get; } = UITemplate.FromUri(new Uri(UI_Source + "ApertureSettings.xaml", UriKind.Absolute));
    }
}
