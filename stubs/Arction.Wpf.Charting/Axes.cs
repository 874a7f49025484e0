// Stand-in for Arction's chart axes (Arction.Wpf.Charting, not served): the range of an axis, the
// mapping between its values and the plot's pixels, number or time labels, custom ticks, and the
// RangeChanged event when its range is set. Used by 080 and 084.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Arction.Wpf.Charting.Titles;
using ViewXYView = Arction.Wpf.Charting.Views.ViewXY.ViewXY;

namespace Arction.Wpf.Charting.Axes
{
    public enum AxisValueType { Number, DateTime }

    public class RangeChangedEventArgs : EventArgs
    {
        internal RangeChangedEventArgs(AxisBase axis, double newMin, double newMax)
        {
            Axis = axis;
            NewMin = newMin;
            NewMax = newMax;
        }

        public AxisBase Axis { get; }

        public double NewMin { get; }

        public double NewMax { get; }

        public bool CancelRendering { get; set; }
    }

    public class CustomAxisTick
    {
        public CustomAxisTick(AxisBase axis, double axisValue, string labelText)
        {
            AxisValue = axisValue;
            LabelText = labelText;
        }

        public double AxisValue { get; set; }

        public string LabelText { get; set; }
    }

    public class GridOptions
    {
        public Color Color { get; set; } = Colors.Gray;

        public bool Visible { get; set; } = true;
    }

    public class TickStyle
    {
        public bool Visible { get; set; } = true;
    }

    public class AxisUnits
    {
        public string Text { get; set; }
    }

    public abstract class AxisBase
    {
        private static readonly DateTime Origin = new DateTime(1, 1, 1);

        internal AxisBase(ViewXYView view)
        {
            View = view;
        }

        public delegate void RangeChangedEventHandler(object sender, RangeChangedEventArgs e);

        /// <summary>Raised when SetRange, Fit or ZoomToFit change the range.</summary>
        public event RangeChangedEventHandler RangeChanged;

        internal ViewXYView View { get; }

        internal abstract bool IsHorizontal { get; }

        public double Minimum { get; set; }

        public double Maximum { get; set; } = 10;

        public AxisValueType ValueType { get; set; }

        public ChartTitle Title { get; } = new ChartTitle { Visible = true };

        public AxisUnits Units { get; } = new AxisUnits();

        public GridOptions MajorGrid { get; } = new GridOptions();

        public TickStyle MinorDivTickStyle { get; } = new TickStyle();

        public bool AutoFormatLabels { get; set; } = true;

        public string LabelsNumberFormat { get; set; }

        public string LabelsTimeFormat { get; set; } = "HH:mm:ss";

        public double LabelsAngle { get; set; }

        public bool CustomTicksEnabled { get; set; }

        public List<CustomAxisTick> CustomTicks { get; } = new List<CustomAxisTick>();

        public void SetRange(double minimum, double maximum)
        {
            if (minimum == Minimum && maximum == Maximum)
            {
                return;
            }

            Minimum = minimum;
            Maximum = maximum;
            var args = new RangeChangedEventArgs(this, minimum, maximum);
            RangeChanged?.Invoke(this, args);
            if (!args.CancelRendering)
            {
                View.Chart.Invalidate();
            }
        }

        /// <summary>Sets the range to the values of the visible series on this axis, widened by marginPercent on each side.</summary>
        public void Fit(double marginPercent, out bool changed, bool throwChangedEvent, bool onlyInVisibleX)
        {
            var x = View.XAxes[0];
            var values = View.PointLineSeries
                .Where(s => s.Visible && (IsHorizontal ? s.AxisX == this : s.AxisY == this))
                .SelectMany(s => s.Points)
                .Where(p => !onlyInVisibleX || (p.X >= x.Minimum && p.X <= x.Maximum))
                .Select(p => IsHorizontal ? p.X : p.Y)
                .ToList();
            changed = false;
            if (values.Count == 0)
            {
                return;
            }

            var margin = (values.Max() - values.Min()) * marginPercent / 100;
            var minimum = values.Min() - margin;
            var maximum = values.Max() + margin;
            if (maximum == minimum)
            {
                maximum = minimum + 1;
            }

            changed = minimum != Minimum || maximum != Maximum;
            if (throwChangedEvent)
            {
                SetRange(minimum, maximum);
            }
            else
            {
                Minimum = minimum;
                Maximum = maximum;
                View.Chart.Invalidate();
            }
        }

        public void InvalidateCustomTicks() => View.Chart.Invalidate();

        /// <summary>The pixel of a value within the chart.</summary>
        public double ValueToCoord(double value, bool useDIP)
        {
            // useDIP is ignored in this stub and the result is always in the canvas's own units,
            // whereas Arction returns screen pixels when useDIP is false.
            var area = View.PlotArea;
            var fraction = Maximum == Minimum ? 0 : (value - Minimum) / (Maximum - Minimum);
            return IsHorizontal ? area.Left + fraction * area.Width : area.Bottom - fraction * area.Height;
        }

        /// <summary>The value at a pixel within the chart.</summary>
        public bool CoordToValue(double coord, out double value, bool useDIP)
        {
            var area = View.PlotArea;
            var fraction = IsHorizontal ? (coord - area.Left) / area.Width : (area.Bottom - coord) / area.Height;
            value = Minimum + fraction * (Maximum - Minimum);
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>The axis value of a time: seconds since the first day of year 1.</summary>
        public double DateTimeToAxisValue(DateTime dateTime) => (dateTime - Origin).TotalSeconds;

        public DateTime AxisValueToDateTime(double value) => Origin.AddSeconds(value);

        public string TimeString(double value, string format) => AxisValueToDateTime(value).ToString(format);

        internal void Render(LightningChart canvas, Rect area)
        {
            var ticks = CustomTicksEnabled
                ? CustomTicks.Where(t => t.AxisValue >= Math.Min(Minimum, Maximum) && t.AxisValue <= Math.Max(Minimum, Maximum))
                    .Select(t => Tuple.Create(t.AxisValue, t.LabelText))
                : Enumerable.Range(0, 6).Select(i => Minimum + (Maximum - Minimum) * i / 5).Select(v => Tuple.Create(v, Label(v)));
            foreach (var tick in ticks)
            {
                var at = ValueToCoord(tick.Item1, true);
                if (MajorGrid.Visible)
                {
                    canvas.Children.Add(IsHorizontal
                        ? new Line { X1 = at, X2 = at, Y1 = area.Top, Y2 = area.Bottom, Stroke = new SolidColorBrush(MajorGrid.Color) }
                        : new Line { X1 = area.Left, X2 = area.Right, Y1 = at, Y2 = at, Stroke = new SolidColorBrush(MajorGrid.Color) });
                }

                var label = new TextBlock { Text = tick.Item2, LayoutTransform = new RotateTransform(LabelsAngle) };
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                LightningChart.SetLeft(label, IsHorizontal ? at - label.DesiredSize.Width / 2 : area.Left - label.DesiredSize.Width - 4);
                LightningChart.SetTop(label, IsHorizontal ? area.Bottom + 4 : at - label.DesiredSize.Height / 2);
                canvas.Children.Add(label);
            }

            if (Title.Visible && !string.IsNullOrEmpty(Title.Text))
            {
                var title = Title.CreateText(Title.Text);
                if (!IsHorizontal)
                {
                    title.LayoutTransform = new RotateTransform(-90);
                }

                title.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                LightningChart.SetLeft(title, IsHorizontal ? area.Left + (area.Width - title.DesiredSize.Width) / 2 : Math.Max(0, area.Left - 40 - Title.DistanceToAxis));
                LightningChart.SetTop(title, IsHorizontal ? area.Bottom + 20 + Title.DistanceToAxis : area.Top + (area.Height - title.DesiredSize.Height) / 2);
                canvas.Children.Add(title);
            }
        }

        private string Label(double value)
        {
            if (ValueType == AxisValueType.DateTime)
            {
                return TimeString(value, LabelsTimeFormat);
            }

            return value.ToString(AutoFormatLabels || string.IsNullOrEmpty(LabelsNumberFormat) ? "G4" : LabelsNumberFormat);
        }
    }

    public class AxisX : AxisBase
    {
        internal AxisX(ViewXYView view)
            : base(view)
        {
        }

        internal override bool IsHorizontal => true;
    }

    public class AxisY : AxisBase
    {
        internal AxisY(ViewXYView view)
            : base(view)
        {
        }

        internal override bool IsHorizontal => false;
    }
}
