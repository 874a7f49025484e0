// Stand-in for Arction's LightningChart (Arction.Wpf.Charting, not served): a canvas that holds one
// XY view with its axes, point-line series, line collections, constant lines, cursors and
// annotations, and draws them with WPF shapes and text after each update. Cursors and constant lines
// that allow it can be dragged with the mouse. The deployment key is kept as given: the stand-in has
// none of the vendor's licensing. Used by 080 (beam profile graph) and 084 (histogram, strip charts).
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views.ViewXY;

namespace Arction.Wpf.Charting
{
    public enum ColorTheme { Light, LightGray }

    public enum GradientFill { Solid, Linear }

    public enum TextShadowStyle { None, Off }

    public enum LineAntialias { Normal, None }

    /// <summary>Line patterns; any other value is drawn dotted.</summary>
    public enum LinePattern { Solid, Dot, Dashed }

    public struct SeriesPoint
    {
        public SeriesPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public class AfterRenderingEventArgs : EventArgs
    {
    }

    public class ChartRenderOptions
    {
        public int FrameRateLimit { get; set; }
    }

    public class WpfFont
    {
        public WpfFont(System.Drawing.FontFamily family, float size, System.Drawing.FontStyle style)
        {
            Family = new FontFamily(family.Name);
            Size = size;
            Bold = (style & System.Drawing.FontStyle.Bold) != 0;
        }

        internal WpfFont()
        {
            Family = new FontFamily("Segoe UI");
            Size = 12;
        }

        public FontFamily Family { get; set; }

        public double Size { get; set; }

        public bool Bold { get; set; }
    }

    /// <summary>A background: one colour, or a linear gradient to GradientColor at GradientDirection degrees.</summary>
    public class Fill
    {
        public Color Color { get; set; } = Colors.White;

        public Color GradientColor { get; set; } = Colors.White;

        public double GradientDirection { get; set; }

        public GradientFill GradientFill { get; set; }

        internal Brush ToBrush() => GradientFill == GradientFill.Linear
            ? new LinearGradientBrush(Color, GradientColor, GradientDirection)
            : (Brush)new SolidColorBrush(Color);
    }

    public class LineStyle
    {
        public Color Color { get; set; } = Colors.Black;

        public double Width { get; set; } = 1;

        public LinePattern Pattern { get; set; }

        public LineAntialias AntiAliasing { get; set; }

        internal T Apply<T>(T shape) where T : System.Windows.Shapes.Shape
        {
            shape.Stroke = new SolidColorBrush(Color);
            shape.StrokeThickness = Math.Max(0, Width);
            if (Pattern != LinePattern.Solid)
            {
                shape.StrokeDashArray = Pattern == LinePattern.Dashed ? new DoubleCollection { 4, 2 } : new DoubleCollection { 1, 2 };
            }

            if (AntiAliasing == LineAntialias.None)
            {
                RenderOptions.SetEdgeMode(shape, EdgeMode.Aliased);
            }

            return shape;
        }
    }

    public class TextShadow
    {
        public TextShadowStyle Style { get; set; }
    }

    public class LightningChart : Canvas
    {
        private static string _deploymentKey;

        private int _updateDepth;

        private bool _renderQueued;

        private IDraggable _dragged;

        public LightningChart()
        {
            ViewXY = new ViewXY(this);
            ClipToBounds = true;
            SizeChanged += (sender, e) => Invalidate();
        }

        public delegate void AfterRenderingEventHandler(object sender, AfterRenderingEventArgs e);

        /// <summary>Raised after each drawing of the chart.</summary>
        public event AfterRenderingEventHandler AfterRendering;

        public string ChartName { get; set; }

        /// <summary>
        /// Held but never applied in this stub, so colours come only from each item's own settings;
        /// Arction's chart restyles its parts by the theme.
        /// </summary>
        public ColorTheme ColorTheme { get; set; }

        public ChartTitle Title { get; } = new ChartTitle { Visible = true };

        public Fill ChartBackground { get; } = new Fill();

        public ViewXY ViewXY { get; }

        /// <summary>
        /// Held but never read in this stub: each change queues one redraw on the dispatcher, with
        /// no cap on frames per second as in Arction's chart.
        /// </summary>
        public ChartRenderOptions ChartRenderOptions { get; } = new ChartRenderOptions { FrameRateLimit = 60 };

        public static void SetDeploymentKey(string key)
        {
            _deploymentKey = key;
        }

        /// <summary>Holds drawing until the matching EndUpdate.</summary>
        public void BeginUpdate()
        {
            _updateDepth++;
        }

        public void EndUpdate()
        {
            if (_updateDepth > 0 && --_updateDepth == 0)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// This stub shows no preview window as Arction's chart does: it opens the print dialog
        /// and, if confirmed, prints the chart as it stands.
        /// </summary>
        public void PrintPreview()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintVisual(this, ChartName ?? "Chart");
            }
        }

        /// <summary>Draws the chart again once the dispatcher gets to it, unless an update is open.</summary>
        internal void Invalidate()
        {
            if (_updateDepth > 0 || _renderQueued)
            {
                return;
            }

            _renderQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Render));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var at = e.GetPosition(this);
            _dragged = ViewXY.Draggables().FirstOrDefault(d => d.IsNear(at));
            if (_dragged != null)
            {
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            _dragged?.DragTo(e.GetPosition(this));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_dragged != null)
            {
                _dragged = null;
                ReleaseMouseCapture();
            }
        }

        private void Render()
        {
            _renderQueued = false;
            Children.Clear();
            Background = ChartBackground.ToBrush();
            ViewXY.Render(this);
            if (Title.Visible && !string.IsNullOrEmpty(Title.Text))
            {
                var title = Title.CreateText(Title.Text);
                title.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                SetLeft(title, Math.Max(0, (ActualWidth - title.DesiredSize.Width) / 2));
                SetTop(title, 4);
                Children.Add(title);
            }

            AfterRendering?.Invoke(this, new AfterRenderingEventArgs());
        }
    }

    /// <summary>A chart item that the mouse can move.</summary>
    internal interface IDraggable
    {
        bool IsNear(Point point);

        void DragTo(Point point);
    }
}
