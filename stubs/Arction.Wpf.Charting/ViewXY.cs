// Stand-in for Arction's XY view (Arction.Wpf.Charting, not served): the plot area of the chart
// inside its margins, with its axes and the items drawn on them, as 080 and 084 set them up. The
// zoom and pan options and the legend are held as set; the stand-in zooms only through the axes'
// ranges.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using Arction.Wpf.Charting.Annotations;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Views;

namespace Arction.Wpf.Charting.Views
{
    public class ZoomPanOptions
    {
        public LineStyle ZoomRectLine { get; } = new LineStyle();

        public Views.ViewXY.UserInteractiveDeviceButtonAction DevicePrimaryButtonAction { get; set; }

        public Views.ViewXY.UserInteractiveDeviceButtonAction DeviceSecondaryButtonAction { get; set; }

        public Views.ViewXY.WheelZooming WheelZooming { get; set; }

        public Views.ViewXY.PanDirection PanDirection { get; set; }

        public Views.ViewXY.RectangleZoomMode RectangleZoomMode { get; set; }
    }

    public class AxisLayout
    {
        public bool XAxisTitleAutoPlacement { get; set; }

        public bool YAxisTitleAutoPlacement { get; set; }

        public bool AutoAdjustMargins { get; set; }
    }

    public class LegendBoxXY
    {
        public bool Visible { get; set; } = true;
    }
}

namespace Arction.Wpf.Charting.Views.ViewXY
{
    public enum RectangleZoomMode { AutomaticXY, XAxisOnly }

    public enum UserInteractiveDeviceButtonAction { None, Zoom, Pan, RectangleZooming, Panning }

    public enum WheelZooming { Vertical, HorizontalAndVertical, Wholeview }

    public enum PanDirection { Both, Horizontal, Vertical }

    public class ViewXY
    {
        internal ViewXY(LightningChart chart)
        {
            Chart = chart;
            XAxes.Add(new AxisX(this));
            YAxes.Add(new AxisY(this));
        }

        internal LightningChart Chart { get; }

        public Fill GraphBackground { get; } = new Fill();

        public List<LegendBoxXY> LegendBoxes { get; } = new List<LegendBoxXY> { new LegendBoxXY() };

        public ZoomPanOptions ZoomPanOptions { get; } = new ZoomPanOptions();

        public AxisLayout AxisLayout { get; } = new AxisLayout();

        public List<AxisX> XAxes { get; } = new List<AxisX>();

        public List<AxisY> YAxes { get; } = new List<AxisY>();

        public List<PointLineSeries> PointLineSeries { get; } = new List<PointLineSeries>();

        public List<LineCollection> LineCollections { get; } = new List<LineCollection>();

        public List<ConstantLine> ConstantLines { get; } = new List<ConstantLine>();

        public List<LineSeriesCursor> LineSeriesCursors { get; } = new List<LineSeriesCursor>();

        public List<AnnotationXY> Annotations { get; } = new List<AnnotationXY>();

        /// <summary>Space between the chart's edges and the plot area, in pixels.</summary>
        public Thickness Margins { get; set; } = new Thickness(60, 30, 20, 50);

        /// <summary>The plot area within the chart.</summary>
        internal Rect PlotArea => new Rect(
            Margins.Left,
            Margins.Top,
            System.Math.Max(1, Chart.ActualWidth - Margins.Left - Margins.Right),
            System.Math.Max(1, Chart.ActualHeight - Margins.Top - Margins.Bottom));

        /// <summary>Sets every axis to the range of the series' points.</summary>
        public void ZoomToFit()
        {
            var points = PointLineSeries.Where(s => s.Visible).SelectMany(s => s.Points).ToList();
            if (points.Count == 0)
            {
                return;
            }

            foreach (var axis in XAxes)
            {
                axis.SetRange(points.Min(p => p.X), points.Max(p => p.X));
            }

            foreach (var axis in YAxes)
            {
                axis.Fit(0, out _, true, false);
            }
        }

        internal IEnumerable<IDraggable> Draggables() =>
            LineSeriesCursors.Cast<IDraggable>().Concat(ConstantLines).Concat(Annotations);

        internal void Render(LightningChart canvas)
        {
            var area = PlotArea;
            var background = new Rectangle { Width = area.Width, Height = area.Height, Fill = GraphBackground.ToBrush() };
            LightningChart.SetLeft(background, area.Left);
            LightningChart.SetTop(background, area.Top);
            canvas.Children.Add(background);
            foreach (var axis in XAxes.Cast<AxisBase>().Concat(YAxes))
            {
                axis.Render(canvas, area);
            }

            foreach (var line in ConstantLines.Where(l => l.Behind))
            {
                line.Render(canvas, area);
            }

            foreach (var collection in LineCollections)
            {
                collection.Render(canvas);
            }

            foreach (var series in PointLineSeries)
            {
                series.Render(canvas);
            }

            foreach (var line in ConstantLines.Where(l => !l.Behind))
            {
                line.Render(canvas, area);
            }

            foreach (var cursor in LineSeriesCursors)
            {
                cursor.Render(canvas, area);
            }

            foreach (var annotation in Annotations)
            {
                annotation.Render(canvas);
            }
        }
    }
}
