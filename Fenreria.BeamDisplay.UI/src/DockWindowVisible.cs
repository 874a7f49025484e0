using System.Windows;
using DevComponents.WpfDock;

namespace Fenreria.BeamDisplay.UI
{
    /// <summary>
    /// Whether a dock window is seen: it is visible, and where it shares a window group with
    /// others, it is the one the group shows. The windows that draw frames skip the frames they
    /// would draw unseen.
    /// </summary>
    public static class DockWindowVisible
    {
        public static bool IsVisible(DockWindow window)
        {
            return window.IsVisible && (window.ParentGroup == null || ReferenceEquals(window.ParentGroup.SelectedItem, window));
        }
    }
}
