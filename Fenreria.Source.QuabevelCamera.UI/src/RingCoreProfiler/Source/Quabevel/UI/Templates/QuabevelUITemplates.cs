/*
 * Holds two XAML UI templates, created once from absolute pack URIs in this assembly's Templates
 * folder. InfoLoader uses the camera info template and BloomingCorrectionLoader uses the blooming
 * correction template.
 */
using System;
using EvsaLix.UI.Templating;

namespace RingCoreProfiler.Source.Quabevel.UI.Templates
{
    public static class QuabevelUITemplates
    {
        public static UITemplate Info { get; } =
            UITemplate.FromUri(new Uri(
                "pack://application:,,,/Fenreria.Source.QuabevelCamera.UI;component/Templates/Info.xaml",
                UriKind.Absolute));
        public static UITemplate BloomingCorrection { get; } =
            UITemplate.FromUri(new Uri(
                "pack://application:,,,/Fenreria.Source.QuabevelCamera.UI;component/Templates/BloomingCorrection.xaml",
                UriKind.Absolute));
    }
}
