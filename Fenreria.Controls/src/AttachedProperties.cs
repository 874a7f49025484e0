using System.Windows;

namespace Fenreria.Controls
{
    /// <summary>
    /// Properties that any element can hold for the program.
    /// </summary>
    public static class AttachedProperties
    {
        /// <summary>
        /// The help topic's bookmark for an element (its What's This), such as "SourceCameraTrigger".
        /// </summary>
        public static readonly DependencyProperty WhatsThisBookmark = DependencyProperty.RegisterAttached(
            "WhatsThisBookmark", typeof(string), typeof(AttachedProperties), new PropertyMetadata(null));
    }
}
