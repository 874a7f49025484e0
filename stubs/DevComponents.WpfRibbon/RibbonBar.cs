// Stand-in for DevComponents' RibbonBar (DevComponents.WpfRibbon, not served): a group of the ribbon
// that lays out its items side by side above its header, with a dialog launcher in its corner.
// The main program's and the cameras' ribbon groups derive from it (017 025 048 059 073 077 081 084
// 087 092 094 097 098 100 101 104 107 113 116 118 120; 004 and 060 walk them).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace DevComponents.WpfRibbon
{
    public class RibbonBar : HeaderedItemsControl
    {
        private static readonly ControlTemplate BarTemplate = CreateTemplate();

        private static readonly ItemsPanelTemplate SideBySide = new ItemsPanelTemplate(CreatePanel());

        public static readonly DependencyProperty DialogLauncherVisibleProperty = DependencyProperty.Register(
            nameof(DialogLauncherVisible), typeof(Visibility), typeof(RibbonBar), new PropertyMetadata(Visibility.Collapsed));

        public RibbonBar()
        {
            Template = BarTemplate;
            ItemsPanel = SideBySide;
        }

        /// <summary>Raised when the dialog launcher in the bar's corner is clicked.</summary>
        public event RoutedEventHandler LaunchDialog
        {
            add
            {
                _launchDialog += value;
                // A bar that handles LaunchDialog shows its launcher.
                DialogLauncherVisible = Visibility.Visible;
            }
            remove => _launchDialog -= value;
        }

        private RoutedEventHandler _launchDialog;

        public Visibility DialogLauncherVisible
        {
            get => (Visibility)GetValue(DialogLauncherVisibleProperty);
            set => SetValue(DialogLauncherVisibleProperty, value);
        }

        private static FrameworkElementFactory CreatePanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return panel;
        }

        private static ControlTemplate CreateTemplate()
        {
            var launcher = new FrameworkElementFactory(typeof(Button));
            launcher.SetValue(DockPanel.DockProperty, Dock.Right);
            launcher.SetValue(ContentControl.ContentProperty, "\u2198");
            launcher.SetBinding(VisibilityProperty, new Binding(nameof(DialogLauncherVisible)) { RelativeSource = RelativeSource.TemplatedParent });
            launcher.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) =>
            {
                var bar = (RibbonBar)((FrameworkElement)sender).TemplatedParent;
                bar._launchDialog?.Invoke(bar, new RoutedEventArgs(ButtonBase.ClickEvent, bar));
            }));
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, nameof(Header));
            header.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            var footer = new FrameworkElementFactory(typeof(DockPanel));
            footer.SetValue(DockPanel.DockProperty, Dock.Bottom);
            footer.AppendChild(launcher);
            footer.AppendChild(header);
            var layout = new FrameworkElementFactory(typeof(DockPanel));
            layout.AppendChild(footer);
            layout.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 1, 0));
            border.SetValue(Border.PaddingProperty, new Thickness(2));
            border.AppendChild(layout);
            return new ControlTemplate(typeof(RibbonBar)) { VisualTree = border };
        }
    }
}
