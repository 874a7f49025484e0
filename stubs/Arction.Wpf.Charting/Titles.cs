// Stand-in for Arction's chart titles (Arction.Wpf.Charting, not served): the title of the chart,
// of an axis, of a series or of a constant line, as 080 and 084 set them.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Arction.Wpf.Charting.Titles
{
    public class ChartTitle
    {
        public string Text { get; set; }

        public bool Visible { get; set; }

        public Color Color { get; set; } = Colors.Black;

        public WpfFont Font { get; set; } = new WpfFont();

        public TextShadow Shadow { get; } = new TextShadow();

        public bool AllowDragging { get; set; }

        public bool AllowUserInteraction { get; set; }

        /// <summary>Distance in pixels between an axis and its title.</summary>
        public double DistanceToAxis { get; set; } = 4;

        internal TextBlock CreateText(string text) => new TextBlock
        {
            Text = text,
            Foreground = new SolidColorBrush(Color),
            FontFamily = Font.Family,
            FontSize = Font.Size,
            FontWeight = Font.Bold ? FontWeights.Bold : FontWeights.Normal,
        };
    }
}
