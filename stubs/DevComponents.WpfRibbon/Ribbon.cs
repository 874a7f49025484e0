// Stand-in for DevComponents' WPF ribbon (DevComponents.WpfRibbon, not served): the ribbon itself, a
// tab control of RibbonTabs that can be minimized to its tab strip, and the colour keys of its
// resources, as the parts call them (017 reads the ribbon and its tabs for its report, 094's
// ButtonFormatter overrides the button colours under these keys).
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WpfRibbon
{
    /// <summary>The ribbon: its tabs side by side; minimized, only the tab strip shows.</summary>
    public class Ribbon : TabControl
    {
        public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register(
            nameof(IsMinimized), typeof(bool), typeof(Ribbon), new PropertyMetadata(false, (d, e) => ((Ribbon)d).ShowSelectedContent()));

        public bool IsMinimized
        {
            get => (bool)GetValue(IsMinimizedProperty);
            set => SetValue(IsMinimizedProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShowSelectedContent();
        }

        private void ShowSelectedContent()
        {
            if (GetTemplateChild("PART_SelectedContentHost") is UIElement content)
            {
                content.Visibility = IsMinimized ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }

    /// <summary>A tab of the ribbon; its content holds the tab's ribbon bars.</summary>
    public class RibbonTab : TabItem
    {
    }

    /// <summary>Keys of the ribbon's colour resources, used with ComponentResourceKey(typeof(Ribbon), …).</summary>
    public enum RibbonColors
    {
        ButtonWithBackgroundBackground,
        ButtonWithBackgroundBorder,
        ButtonWithBackgroundBorderLight,
        ButtonWithBackgroundTopHighlight,
        ButtonWithBackgroundBottomHighlight,
        ButtonHoverBackground,
        WindowActiveInnerBorder,
        WindowActiveSystemButtonHoverBorderInner,
    }
}
