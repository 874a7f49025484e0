/*
 * Holds the Temperature template, built once from a pack URI that points into this assembly's
 * Templates/Temperature.xaml resource.
 */
using System;
using EvsaLix.UI.Templating;

namespace BeamWatch.Source.Quabevel.UI.Templates
{
    public static class QuabevelCameraUITemplates
    {
        public static UITemplate Temperature { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/Fenreria.Source.QuabevelCamera.UI;component/Templates/Temperature.xaml", UriKind.Absolute));
    }
}
