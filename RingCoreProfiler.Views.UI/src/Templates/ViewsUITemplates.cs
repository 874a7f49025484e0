/*
 * Builds one static UI template per view from a XAML resource in this assembly's Templates folder;
 * each is created when the class is first used.
 */
using System;
using EvsaLix.UI.Templating;

namespace RingCoreProfiler.Views.UI.Templates;

public static class ViewsUITemplates
{
    /// <summary>
    /// Pack URI base; each template appends its property name and .xaml, so Results loads
    /// Templates/Results.xaml.
    /// </summary>
    const string UI_Source = "pack://application:,,,/RingCoreProfiler.Views.UI;component/Templates/";

    public static UITemplate DeviceSelection { get; } = UITemplate.FromUri(new Uri(UI_Source + nameof(DeviceSelection) + ".xaml", UriKind.Absolute));
    public static UITemplate BeamDisplay2D { get; } = UITemplate.FromUri(new Uri(UI_Source + nameof(BeamDisplay2D) + ".xaml", UriKind.Absolute));
    public static UITemplate Results { get; } = UITemplate.FromUri(new Uri(UI_Source + nameof(Results) + ".xaml", UriKind.Absolute));
    public static UITemplate PolarDisplay { get; } = UITemplate.FromUri(new Uri(UI_Source + nameof(PolarDisplay) + ".xaml", UriKind.Absolute));
}
