using System;
using EvsaLix.UI.Templating;

namespace EvsaLix.UI.Templates
{
    /// <summary>
    /// The shell's own templates (XAML in this assembly).
    /// </summary>
    public static class ClientUITemplates
    {
        /// <summary>
        /// Pack URIs into this assembly. LoadTemplate uses only their path, so moving a file or
        /// renaming the assembly means changing them.
        /// </summary>
        public static UITemplate Options { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/EvsaLix.UI;component/Templates/Options.xaml", UriKind.Absolute));

        public static UITemplate DisplayToggle { get; } = UITemplate.FromUri(new Uri("pack://application:,,,/EvsaLix.UI;component/Templates/DisplayToggle.xaml", UriKind.Absolute));
    }
}
