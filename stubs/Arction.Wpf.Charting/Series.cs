// Stand-in for Arction's XY series (Arction.Wpf.Charting, not served): point-line series that hold
// their points and solve for Y at an X, line collections of free segments, constant lines across
// the Y axis and cursors along the X axis, as 080 and 084 draw them. Constant lines and cursors that
// allow user interaction can be dragged; their value changes are raised as events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Series;
using Arction.Wpf.Charting.Titles;
using ViewXYView = Arction.Wpf.Charting.Views.ViewXY.ViewXY;

namespace Arction.Wpf.Charting.Series
{
    public abstract class SeriesBase
    {
        public ChartTitle Title { get; } = new ChartTitle();

        public LineStyle LineStyle { get; } = new LineStyle();

        public bool Visible { get; set; } = true;

        public bool AllowUserInteraction { get; set; } = true;
    }
}

namespace Arction.Wpf.Charting.SeriesXY
{
    public enum LineSeriesSolveStatus
    {
        OK,
        Success = OK,
        OutOfRange,
    }

    public enum CursorStyle { Line }

    public class LineSeriesValueSolveResult
    {
        public LineSeriesSolveStatus SolveStatus { get; internal set; }

        public double YMin { get; internal set; }

        public double YMax { get; internal set; }
    }

    public class BeforeSeriesRenderingEventArgs : EventArgs
    {
    }

    public class ValueChangedEventArgs : EventArgs
    {
        internal ValueChangedEventArgs(double newValue)
        {
            NewValue = newValue;
        }

        public double NewValue { get; }

        /// <summary>Set by a handler to skip drawing the change.</summary>
        public bool CancelRendering { get; set; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        internal PositionChangedEventArgs(double newValue)
        {
            NewValue = newValue;
        }

        public double NewValue { get; }

        /// <summary>Set by a handler to skip drawing the change.</summary>
        public bool CancelRendering { get; set; }
    }

    public class TrackPoint
    {
        public Color Color1 { get; set; } = Colors.Red;
    }

    /// <summary>A free line from (AX, AY) to (BX, BY) in axis values.</summary>
    public struct SegmentLine
    {
        public double AX;
        public double AY;
        public double BX;
        public double BY;
    }

    public abstract class SeriesBaseXY : SeriesBase
    {
        internal SeriesBaseXY(ViewXYView view, AxisX axisX, AxisY axisY)
        {
            View = view;
            AxisX = axisX;
            AxisY = axisY;
        }

        public delegate void BeforeSeriesRenderingEventHandler(object sender, BeforeSeriesRenderingEventArgs e);

        /// <summary>Raised just before the series is drawn.</summary>
        public event BeforeSeriesRenderingEventHandler BeforeSeriesRendering;

        internal ViewXYView View { get; }

        internal AxisX AxisX { get; }

        internal AxisY AxisY { get; set; }

        internal void Render(LightningChart canvas)
        {
            if (!Visible)
            {
                return;
            }

            BeforeSeriesRendering?.Invoke(this, new BeforeSeriesRenderingEventArgs());
            Draw(canvas);
        }

        internal abstract void Draw(LightningChart canvas);

        internal Point ToPixel(double x, double y) => new Point(AxisX.ValueToCoord(x, true), AxisY.ValueToCoord(y, true));
    }

    public class PointLineSeries : SeriesBaseXY
    {
        private readonly List<SeriesPoint> _points = new List<SeriesPoint>();

        private SeriesPoint[] _array;

        public PointLineSeries(ViewXYView view, AxisX axisX, AxisY axisY)
            : base(view, axisX, axisY)
        {
        }

        /// <summary>The index of the Y axis that the series is drawn against.</summary>
        public int AssignYAxisIndex
        {
            get => View.YAxes.IndexOf(AxisY);
            set => AxisY = View.YAxes[value];
        }

        public SeriesPoint[] Points
        {
            get => _array ?? (_array = _points.ToArray());
            set
            {
                _points.Clear();
                _points.AddRange(value ?? new SeriesPoint[0]);
                Changed();
            }
        }

        public int PointCount => _points.Count;

        public void AddPoints(SeriesPoint[] points, bool invalidateChart)
        {
            _points.AddRange(points);
            _array = null;
            if (invalidateChart)
            {
                View.Chart.Invalidate();
            }
        }

        public void Clear()
        {
            _points.Clear();
            Changed();
        }

        /// <summary>Removes the points whose X is below the given value.</summary>
        public void DeletePointsBeforeX(double x)
        {
            _points.RemoveAll(p => p.X < x);
            Changed();
        }

        /// <summary>
        /// The Y at an X within the points, on the line between the two points around it; where
        /// several points share that X, YMin and YMax span their values.
        /// </summary>
        public LineSeriesValueSolveResult SolveYValueAtXValue(double x)
        {
            var result = new LineSeriesValueSolveResult { SolveStatus = LineSeriesSolveStatus.OutOfRange };
            var same = _points.Where(p => p.X == x).Select(p => p.Y).ToList();
            if (same.Count > 0)
            {
                result.SolveStatus = LineSeriesSolveStatus.OK;
                result.YMin = same.Min();
                result.YMax = same.Max();
                return result;
            }

            for (var i = 1; i < _points.Count; i++)
            {
                var a = _points[i - 1];
                var b = _points[i];
                if ((a.X < x && x < b.X) || (b.X < x && x < a.X))
                {
                    result.SolveStatus = LineSeriesSolveStatus.OK;
                    result.YMin = result.YMax = a.Y + (b.Y - a.Y) * (x - a.X) / (b.X - a.X);
                    return result;
                }
            }

            return result;
        }

        internal override void Draw(LightningChart canvas)
        {
            var line = LineStyle.Apply(new Polyline());
            foreach (var point in _points)
            {
                line.Points.Add(ToPixel(point.X, point.Y));
            }

            canvas.Children.Add(line);
        }

        private void Changed()
        {
            _array = null;
            View.Chart.Invalidate();
        }
    }

    public class LineCollection : SeriesBaseXY
    {
        private SegmentLine[] _lines = new SegmentLine[0];

        public LineCollection(ViewXYView view, AxisX axisX, AxisY axisY)
            : base(view, axisX, axisY)
        {
        }

        public SegmentLine[] Lines
        {
            get => _lines;
            set
            {
                _lines = value ?? new SegmentLine[0];
                View.Chart.Invalidate();
            }
        }

        /// <summary>Draws the lines again after their values were changed in place.</summary>
        public void InvalidateData() => View.Chart.Invalidate();

        internal override void Draw(LightningChart canvas)
        {
            foreach (var segment in _lines)
            {
                var a = ToPixel(segment.AX, segment.AY);
                var b = ToPixel(segment.BX, segment.BY);
                canvas.Children.Add(LineStyle.Apply(new Line { X1 = a.X, Y1 = a.Y, X2 = b.X, Y2 = b.Y }));
            }
        }
    }

    /// <summary>A horizontal line at a value of the Y axis.</summary>
    public class ConstantLine : SeriesBase, IDraggable
    {
        private readonly AxisY _axisY;

        private double _value;

        public ConstantLine(ViewXYView view, AxisX axisX, AxisY axisY)
        {
            _axisY = axisY;
            Title.Visible = false;
        }

        public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs e);

        /// <summary>Raised when the value changes, set or dragged.</summary>
        public event ValueChangedEventHandler ValueChanged;

        /// <summary>Drawn before the series when true.</summary>
        public bool Behind { get; set; } = true;

        public double Value
        {
            get => _value;
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                var args = new ValueChangedEventArgs(value);
                ValueChanged?.Invoke(this, args);
                if (!args.CancelRendering)
                {
                    _axisY.View.Chart.Invalidate();
                }
            }
        }

        bool IDraggable.IsNear(Point point) =>
            Visible && AllowUserInteraction && Math.Abs(_axisY.ValueToCoord(Value, true) - point.Y) <= 4;

        void IDraggable.DragTo(Point point)
        {
            if (_axisY.CoordToValue(point.Y, out var value, true))
            {
                Value = value;
            }
        }

        internal void Render(LightningChart canvas, Rect area)
        {
            if (!Visible)
            {
                return;
            }

            var y = _axisY.ValueToCoord(Value, true);
            canvas.Children.Add(LineStyle.Apply(new Line { X1 = area.Left, X2 = area.Right, Y1 = y, Y2 = y }));
            if (Title.Visible && !string.IsNullOrEmpty(Title.Text))
            {
                var title = Title.CreateText(Title.Text);
                LightningChart.SetLeft(title, area.Left + 4);
                LightningChart.SetTop(title, y - 18);
                canvas.Children.Add(title);
            }
        }
    }

    /// <summary>A vertical line at a value of the X axis.</summary>
    public class LineSeriesCursor : IDraggable
    {
        private readonly ViewXYView _view;

        private readonly AxisX _axisX;

        private double _value;

        public LineSeriesCursor(ViewXYView view, AxisX axisX)
        {
            _view = view;
            _axisX = axisX;
        }

        public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);

        /// <summary>Raised when the cursor moves, set or dragged.</summary>
        public event PositionChangedEventHandler PositionChanged;

        public LineStyle LineStyle { get; } = new LineStyle();

        public TrackPoint TrackPoint { get; } = new TrackPoint();

        public CursorStyle Style { get; set; }

        /// <summary>A dragged cursor moves to the nearest X of a visible series' points.</summary>
        public bool SnapToPoints { get; set; }

        public bool AllowDragging { get; set; } = true;

        public bool AllowUserInteraction { get; set; } = true;

        public bool Visible { get; set; } = true;

        public double ValueAtXAxis
        {
            get => _value;
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                var args = new PositionChangedEventArgs(value);
                PositionChanged?.Invoke(this, args);
                if (!args.CancelRendering)
                {
                    _view.Chart.Invalidate();
                }
            }
        }

        bool IDraggable.IsNear(Point point) =>
            Visible && AllowUserInteraction && AllowDragging && Math.Abs(_axisX.ValueToCoord(ValueAtXAxis, true) - point.X) <= 4;

        void IDraggable.DragTo(Point point)
        {
            if (!_axisX.CoordToValue(point.X, out var value, true))
            {
                return;
            }

            if (SnapToPoints)
            {
                var xs = _view.PointLineSeries.Where(s => s.Visible).SelectMany(s => s.Points).Select(p => p.X).ToList();
                if (xs.Count > 0)
                {
                    value = xs.OrderBy(x => Math.Abs(x - value)).First();
                }
            }

            ValueAtXAxis = value;
        }

        internal void Render(LightningChart canvas, Rect area)
        {
            if (!Visible)
            {
                return;
            }

            var x = _axisX.ValueToCoord(ValueAtXAxis, true);
            canvas.Children.Add(LineStyle.Apply(new Line { X1 = x, X2 = x, Y1 = area.Top, Y2 = area.Bottom }));
            foreach (var series in _view.PointLineSeries.Where(s => s.Visible))
            {
                var solved = series.SolveYValueAtXValue(ValueAtXAxis);
                if (solved.SolveStatus == LineSeriesSolveStatus.OK)
                {
                    var point = new Ellipse { Width = 6, Height = 6, Fill = new SolidColorBrush(TrackPoint.Color1) };
                    LightningChart.SetLeft(point, x - 3);
                    LightningChart.SetTop(point, series.AxisY.ValueToCoord((solved.YMin + solved.YMax) / 2, true) - 3);
                    canvas.Children.Add(point);
                }
            }
        }
    }
}
