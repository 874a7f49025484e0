// Stand-in for Arction's XY annotations (Arction.Wpf.Charting, not served): a text box at a location
// with a line or an arrow to a target point, as 080's caliper and 084's strip chart readout use
// them. An annotation that allows dragging moves its box with the mouse.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Arction.Wpf.Charting.Axes;
using ViewXYView = Arction.Wpf.Charting.Views.ViewXY.ViewXY;

namespace Arction.Wpf.Charting.Annotations
{
    public enum AnnotationStyle { PointLine, Arrow }

    public enum AnnotationXYSizing { Automatic }

    public enum ArrowStyle { None, FilledSmall }

    /// <summary>How the box's location is given: by LocationAxisValues, or by LocationRelativeOffset in pixels from the target.</summary>
    public enum CoordinateSystem { RelativeCoordinatesToTarget, RelativeCoordinatesToAxes }

    public class PointDouble
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    public class AnnotationTextStyle
    {
        public Color Color { get; set; } = Colors.Black;

        public WpfFont Font { get; set; } = new WpfFont();
    }

    public class AnnotationXY : IDraggable
    {
        private readonly ViewXYView _view;

        private readonly AxisX _axisX;

        private readonly AxisY _axisY;

        private Rect _box;

        public AnnotationXY(ViewXYView view, AxisX axisX, AxisY axisY)
        {
            _view = view;
            _axisX = axisX;
            _axisY = axisY;
        }

        public string Text { get; set; }

        public bool Visible { get; set; } = true;

        public AnnotationStyle Style { get; set; }

        public ArrowStyle ArrowStyleBegin { get; set; }

        public ArrowStyle ArrowStyleEnd { get; set; }

        public CoordinateSystem LocationCoordinateSystem { get; set; }

        public AnnotationXYSizing Sizing { get; set; }

        public AnnotationTextStyle TextStyle { get; } = new AnnotationTextStyle();

        public LineStyle ArrowLineStyle { get; } = new LineStyle();

        public Fill Fill { get; } = new Fill();

        public bool BorderVisible { get; set; } = true;

        public bool AllowDragging { get; set; }

        /// <summary>
        /// Held but never read in this stub, so only the box follows the mouse; in Arction's chart,
        /// setting it lets the user move the annotation's target point as well.
        /// </summary>
        public bool AllowAnchorAdjust { get; set; }

        /// <summary>Where the location falls within the box, as fractions of its width and height.</summary>
        public PointDouble Anchor { get; } = new PointDouble { X = 0.5, Y = 0.5 };

        public PointDouble TargetAxisValues { get; } = new PointDouble();

        public PointDouble LocationAxisValues { get; } = new PointDouble();

        public PointDouble LocationRelativeOffset { get; } = new PointDouble();

        private Point Target => new Point(_axisX.ValueToCoord(TargetAxisValues.X, true), _axisY.ValueToCoord(TargetAxisValues.Y, true));

        private Point Location => LocationCoordinateSystem == CoordinateSystem.RelativeCoordinatesToTarget
            ? Target + new Vector(LocationRelativeOffset.X, LocationRelativeOffset.Y)
            : new Point(_axisX.ValueToCoord(LocationAxisValues.X, true), _axisY.ValueToCoord(LocationAxisValues.Y, true));

        bool IDraggable.IsNear(Point point) => Visible && AllowDragging && _box.Contains(point);

        void IDraggable.DragTo(Point point)
        {
            var target = Target;
            LocationRelativeOffset.X = point.X - target.X;
            LocationRelativeOffset.Y = point.Y - target.Y;
            _axisX.CoordToValue(point.X, out var x, true);
            _axisY.CoordToValue(point.Y, out var y, true);
            LocationAxisValues.X = x;
            LocationAxisValues.Y = y;
            _view.Chart.Invalidate();
        }

        internal void Render(LightningChart canvas)
        {
            if (!Visible)
            {
                return;
            }

            var target = Target;
            var location = Location;
            canvas.Children.Add(ArrowLineStyle.Apply(new Line { X1 = location.X, Y1 = location.Y, X2 = target.X, Y2 = target.Y }));
            if (Style == AnnotationStyle.Arrow)
            {
                AddArrowHead(canvas, location, target, ArrowStyleEnd);
                AddArrowHead(canvas, target, location, ArrowStyleBegin);
            }

            var text = new TextBlock
            {
                Text = Text ?? string.Empty,
                Foreground = new SolidColorBrush(TextStyle.Color),
                FontFamily = TextStyle.Font.Family,
                FontSize = TextStyle.Font.Size,
                FontWeight = TextStyle.Font.Bold ? FontWeights.Bold : FontWeights.Normal,
            };
            var box = new Border
            {
                Child = text,
                Background = Fill.ToBrush(),
                BorderBrush = BorderVisible ? Brushes.Gray : null,
                BorderThickness = new Thickness(BorderVisible ? 1 : 0),
                Padding = new Thickness(3),
            };
            box.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            _box = new Rect(new Point(location.X - Anchor.X * box.DesiredSize.Width, location.Y - Anchor.Y * box.DesiredSize.Height), box.DesiredSize);
            LightningChart.SetLeft(box, _box.Left);
            LightningChart.SetTop(box, _box.Top);
            canvas.Children.Add(box);
        }

        private void AddArrowHead(LightningChart canvas, Point from, Point to, ArrowStyle style)
        {
            var direction = to - from;
            if (style == ArrowStyle.None || direction.Length == 0)
            {
                return;
            }

            direction.Normalize();
            var side = new Vector(-direction.Y, direction.X) * 3;
            var back = to - direction * 8;
            canvas.Children.Add(new Polygon
            {
                Points = new PointCollection { to, back + side, back - side },
                Fill = new SolidColorBrush(ArrowLineStyle.Color),
            });
        }
    }
}
