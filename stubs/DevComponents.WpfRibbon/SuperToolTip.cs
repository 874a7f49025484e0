// Stand-in for DevComponents' SuperToolTip (DevComponents.WpfRibbon, not served): a tool tip that
// shows a bold header above its content. Used by 073 077 081 084 087 092 094 095 098 101 113 121.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DevComponents.WpfRibbon
{
    public class SuperToolTip : ToolTip
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(SuperToolTip));

        private static readonly ControlTemplate HeaderAndContent = CreateTemplate();

        public SuperToolTip()
        {
            Template = HeaderAndContent;
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        private static ControlTemplate CreateTemplate()
        {
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, nameof(Header));
            header.SetValue(TextElement.FontWeightProperty, FontWeights.Bold);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            var stack = new FrameworkElementFactory(typeof(StackPanel));
            stack.AppendChild(header);
            stack.AppendChild(content);
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.InfoBrush);
            border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(Border.PaddingProperty, new Thickness(4));
            border.AppendChild(stack);
            return new ControlTemplate(typeof(SuperToolTip)) { VisualTree = border };
        }
    }
}
