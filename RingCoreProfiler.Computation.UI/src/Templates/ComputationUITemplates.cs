/*
 * Exposes three shared UI templates, each loaded once when the class is first initialized from a
 * XAML resource. Each resource's absolute WPF pack URI is the assembly's Templates folder plus a
 * file name, and every later read of a getter returns that same instance.
 */
using EvsaLix.UI.Templating;
using System;

namespace RingCoreProfiler.Computation.UI.Templates
{
    public static class ComputationUITemplates
    {
        private const string UI_Source = "pack://application:,,,/RingCoreProfiler.Computation.UI;component/Templates/";

        public static UITemplate HeatSimSettings { get; } =
            UITemplate.FromUri(new Uri(UI_Source + "HeatSimSettings.xaml", UriKind.Absolute));

        public static UITemplate OpticalScalingSetttings { get; } =
            UITemplate.FromUri(new Uri(UI_Source + "OpticalScalingSettings.xaml", UriKind.Absolute));

        public static UITemplate PowerEnergySettings { get; } =
            UITemplate.FromUri(new Uri(UI_Source + "PowerEnergySettings.xaml", UriKind.Absolute));

    }
}
