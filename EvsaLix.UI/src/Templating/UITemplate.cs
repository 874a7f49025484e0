using System;

namespace EvsaLix.UI.Templating
{
    /// <summary>
    /// The view of a screen part: the XAML resource, by its pack URI, that the shell loads to draw the part's view
    /// model. The XAML is read only when the shell shows the part.
    /// </summary>
    public sealed class UITemplate
    {
        private UITemplate(Uri source)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public Uri Source { get; }

        public static UITemplate FromUri(Uri source) => new UITemplate(source);

        public override string ToString() => Source.ToString();
    }
}
