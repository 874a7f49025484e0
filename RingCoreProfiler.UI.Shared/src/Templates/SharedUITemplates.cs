/*
 * Exposes the Persistence.xaml template from this assembly through a pack URI, created once when
 * the class initializes.
 */
using EvsaLix.UI.Templating;
using System;

namespace RingCoreProfiler.UI.Shared.Templates
{
    public static class SharedUITemplates
    {
        public static UITemplate Persistence { get; } = UITemplate.FromUri(new Uri(
         "pack://application:,,,/RingCoreProfiler.UI.Shared;component/Templates/Persistence.xaml"
        , UriKind.Absolute));

    }
}
