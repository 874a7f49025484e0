/*
 * Plots one or more result series as a time-based strip chart in a floating WPF window. It also
 * shows running mean, standard deviation, minimum, maximum and sample size for the first series
 * added. Attach must run first: it looks up engine interfaces on a worker thread, subscribes a
 * router to the charts master for sample-size, running-window and reset events, builds the chart,
 * and then registers the window as a floating result container. AddSeries then attaches
 * StripChartSeries objects, which report back through the internal Series* methods; that work and
 * capacity changes are queued onto the UI dispatcher. A line cursor drives an annotation listing
 * each series' value at the cursor time, and closing the window drops every callback and disposes
 * the series on a worker thread.
 */
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Annotations;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Views.ViewXY;
using EvsaLix.Application;
using Fenreria.Controls;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.UI;
using Fenreria.Shared.Routers;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace Fenreria.Charts.UI
{
    /// <summary>
    /// Interaction logic for StripChartWindow.xaml
    /// </summary>
    public partial class StripChartWindow : FloatingResultContainer, INotifyPropertyChanged
    {
        #region Class Accessors

        /// <summary>
        /// Chart description passed to the constructor; its DisplayName and UniqueName feed the
        /// window header, the element Name, the chart title and the chart Uid.
        /// </summary>
        public IChart StripChart { get; set; }

        #endregion Class Accessors

        #region Member Variables

        /// <summary>
        /// Chart control created by CreateChart; it stays null until Attach reaches that step, so
        /// every handler that touches it assumes Attach has run.
        /// </summary>
        internal LightningChart _chart;
        private ISupportInterfaceX _resultEngine;
        private IMasterStatistic _masterStat;
        private IResultTranslator _translator;
        /// <summary>
        /// Timestamp result, registered with a router that has no handlers wired in this class.
        /// </summary>
        internal ITranslatedResult _timestamp;
        private TranslatedResultChangeRouter _dummyTimestampRouter = new TranslatedResultChangeRouter();
        /// <summary>
        /// Series in the order they were added; save and load only use index 0, and statistics are
        /// bound only when the first series arrives.
        /// </summary>
        private List<StripChartSeries> _seriesList = new List<StripChartSeries>();
        private IChartsMaster _chartsMaster;
        private ChartsMasterRouter _chartMasterRouter;
        /// <summary>
        /// Current point limit; the Capacity setter compares against it so an unchanged value does
        /// no chart work.
        /// </summary>
        private int _capacity;
        /// <summary>
        /// Start folder for the save and load dialogs; Attach reads it from application info, and
        /// each picked file replaces it with that file's folder.
        /// </summary>
        private string _defaultDirectory;

        /// <summary>
        /// Statistic results for the first series, resolved in AddSeries; they stay null until
        /// then, which the null-conditional calls in Window_Closing allow for.
        /// </summary>
        private ITranslatedResult _meanTranslatedResult;
        private ITranslatedResult _stdDevTranslatedResult;
        private ITranslatedResult _minTranslatedResult;
        private ITranslatedResult _maxTranslatedResult;
        private ITranslatedResult _sampleSizeTranslatedResult;

        /// <summary>
        /// One router per statistic; each router's ResultChange sets the matching bindable property
        /// below.
        /// </summary>
        private TranslatedResultChangeRouter _meanRouter = new TranslatedResultChangeRouter();
        private TranslatedResultChangeRouter _stdDevRouter = new TranslatedResultChangeRouter();
        private TranslatedResultChangeRouter _minRouter = new TranslatedResultChangeRouter();
        private TranslatedResultChangeRouter _maxRouter = new TranslatedResultChangeRouter();
        private TranslatedResultChangeRouter _sampleSizeRouter = new TranslatedResultChangeRouter();

        /// <summary>
        /// Latest statistic values; null when the result reports no value.
        /// </summary>
        private double? _mean;
        private double? _stdDev;
        private double? _min;
        private double? _max;
        private double? _sampleSize;
        #endregion Member Variables

        #region Constructor

        /// <summary>
        /// Name is the UniqueName with every non-word character replaced by an underscore, plus a
        /// leading underscore; "a.b c" becomes "_a_b_c". The same Name is the suffix for the master
        /// statistic and statistic lookups, so it must not change after Attach.
        /// </summary>
        public StripChartWindow(IChart stripChart)
        {
            InitializeComponent();

            Header = stripChart.DisplayName;
            Name = "_" + System.Text.RegularExpressions.Regex.Replace(stripChart.UniqueName, @"[^\w]", @"_");

            StripChart = stripChart;
        }

        #endregion Constructor

        #region Attach and Init

        /// <summary>
        /// Interface lookups run on the thread pool, and any missing interface throws
        /// InvalidOperationException, which faults the returned task before the chart is built.
        /// </summary>
        public async Task Attach(ISupportGetInterfaceX chartsEngineCLT)
        {
            IResultManager resultManager = null;
            // Name is copied to a local because FrameworkElement.Name, a dependency property, can
            // only be read on the UI thread and is needed inside Task.Run.
            string name = Name;

            await Task.Run(() =>
            {
                IApplicationInfo applicationInfo = chartsEngineCLT.GetInterface<IApplicationInfo>(nameof(Fenreria.Interfaces.Applications.ApplicationInterfaces.APPLICATION_INFO));
                _defaultDirectory = applicationInfo.DataFileInfo.DefaultDirectory;

                resultManager = chartsEngineCLT.GetInterfaceX(ResultManagerInterfaces.RESULT_MANAGER.ToString()) as IResultManager;
                if (resultManager == null)
                {
                    throw new InvalidOperationException("BeamDisplay2DDockWindow was unable to the the resultManager from the trunk");
                }

                _resultEngine = chartsEngineCLT.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportInterfaceX;
                if (_resultEngine == null)
                {
                    throw new InvalidOperationException("StripChartWindow failed to get RESULT_TRANSLATOR from BeamGageTrunk");
                }

                _translator = chartsEngineCLT.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as IResultTranslator;
                if (_translator == null)
                {
                    throw new InvalidOperationException("StripChartWindow failed to get RESULT_TRANSLATOR from BeamGageTrunk");
                }

                ISupportGetInterfaceX chartManager = chartsEngineCLT.GetInterfaceX(Fenreria.Interfaces.Charts.ChartsInterfaces.CHART_MANAGER.ToString()) as ISupportGetInterfaceX;
                if (chartManager == null)
                {
                    throw new InvalidOperationException("StripChartWindow failed to get CHART_MANAGER");
                }

                // The master statistic is looked up as the MASTER_STATISTIC name, a dot and this
                // window's Name, so each window works with its own statistic object.
                _masterStat = _resultEngine.GetInterfaceX(ResultEngineInterfaces.MASTER_STATISTIC.ToString() + "." + name) as IMasterStatistic;
                if (_masterStat == null)
                {
                    throw new InvalidOperationException("StripChartWindow failed to get MasterStatistic: " + name);
                }

                ISupportGetInterfaceX chartEngine = chartManager.GetInterfaceX(ChartsInterfaces.CHART_ENGINE.ToString()) as ISupportGetInterfaceX;
                if (chartEngine == null)
                {
                    throw new InvalidOperationException("StripChartWindow failed to get CHART_ENGINE");
                }

                _chartsMaster = chartEngine.GetInterfaceX(ChartsInterfaces.CHARTS_MASTER.ToString()) as IChartsMaster;
                if (_chartsMaster == null)
                {
                    throw new InvalidOperationException("StripChartWindow failed to get CHARTS_MASTER");
                }

                // Handlers are wired before AddCallback so that events delivered as soon as the
                // router is registered reach them.
                _chartMasterRouter = new ChartsMasterRouter();
                _chartMasterRouter.SampleSizeChange += _chartMasterRouter_SampleSizeChange;
                _chartMasterRouter.EnableSampleSizeChange += _chartMasterRouter_EnableSampleSizeChange;
                _chartMasterRouter.ResetFiredChange += _chartMasterRouter_ResetFiredChange;

                _chartsMaster.AddCallback(_chartMasterRouter);
            });

            // CreateChart builds WPF elements after the await resumes on the caller's context, so
            // Attach has to be awaited from the UI thread.
            CreateChart();

            this.InitializeAsFloatingResultContainer(resultManager, _resultEngine, _translator, _detachCanvas, Colors.Black);

            await Task.Run(() =>
            {
                // Runs only after CreateChart, since the router's sample-size handlers lead to the
                // Capacity setter, which works on _chart.
                _chartsMaster.EventRefresh(_chartMasterRouter);
                // The timestamp is looked up as the RESULT name plus ".frameInfoTimestamp"; if it
                // is missing, the null-conditional call skips registration.
                _timestamp = _translator.GetInterfaceX(ResultTranslatorInterfaces.RESULT.ToString() + ".frameInfoTimestamp") as ITranslatedResult;
                _timestamp?.AddCallback(_dummyTimestampRouter);
            });
        }

        /// <summary>
        /// May run on whichever thread raises the event; Reset itself moves the chart part onto the
        /// dispatcher.
        /// </summary>
        private void _chartMasterRouter_ResetFiredChange()
        {
            Reset();
        }

        /// <summary>
        /// The bool argument is ignored; the current flag is read from the charts master, enabled
        /// selecting RunningWindow and disabled Continuous, and then the point limit is recomputed.
        /// </summary>
        private void _chartMasterRouter_EnableSampleSizeChange(bool b)
        {
            _masterStat.Mode = _chartsMaster.EnableSampleSize ? StatisticMode.RunningWindow : StatisticMode.Continuous;
            UpdateCapacity();
        }

        /// <summary>
        /// The int argument is ignored; FrameCount is copied from the charts master's current
        /// SampleSize, then the point limit is recomputed.
        /// </summary>
        private void _chartMasterRouter_SampleSizeChange(int i)
        {
            _masterStat.FrameCount = _chartsMaster.SampleSize;
            UpdateCapacity();
        }
        #endregion Attach and Init

        #region Window Events

        /// <summary>
        /// Callbacks are removed on a worker thread without waiting, so closing is not delayed;
        /// series are disposed only after the statistic routers are detached.
        /// </summary>
        private void Window_Closing(object sender, global::DevComponents.WpfDock.CancelSourceRoutedEventArgs e)
        {
            Task.Run(() =>
            {
                _timestamp?.RemoveCallback(_dummyTimestampRouter);
                _chartsMaster?.RemoveCallback(_chartMasterRouter);

                _meanTranslatedResult?.RemoveCallback(_meanRouter);
                _maxTranslatedResult?.RemoveCallback(_maxRouter);
                _minTranslatedResult?.RemoveCallback(_minRouter);
                _stdDevTranslatedResult?.RemoveCallback(_stdDevRouter);
                _sampleSizeTranslatedResult?.RemoveCallback(_sampleSizeRouter);

                foreach (StripChartSeries strip in _seriesList)
                {
                    strip.Dispose();
                }
            });
        }

        private void _buttonReset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        /// <summary>
        /// Chart clearing must run on the dispatcher thread; from any other thread it is queued at
        /// Send priority, so the statistic reset below can run before the chart is cleared.
        /// </summary>
        public void Reset(bool keepOneStatValue = false)
        {
            if (Thread.CurrentThread == Application.Current.Dispatcher.Thread)
            {
                ResetChartOnly();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    ResetChartOnly();
                }), DispatcherPriority.Send, null);
            }

            // With keepOneStatValue, FrameCount is shrunk to 1 and restored to the configured
            // SampleSize instead of calling Reset on the master statistic.
            if (keepOneStatValue)
            {
                _masterStat.FrameCount = 1;
                _masterStat.FrameCount = _chartsMaster.SampleSize;
            }
            else
            {
                _masterStat.Reset();
            }
        }

        /// <summary>
        /// Clears every series inside one BeginUpdate/EndUpdate batch, so the chart redraws once,
        /// and refits the view to the emptied data.
        /// </summary>
        private void ResetChartOnly()
        {
            _chart.BeginUpdate();
            foreach (StripChartSeries series in _seriesList)
            {
                series.Reset();
            }
            _chart.ViewXY.ZoomToFit();
            _chart.EndUpdate();
        }

        private void _buttonResetZoom_Click(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher at Send priority because the chart may only be touched on
            // its own thread.
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() => { _chart.ViewXY.ZoomToFit(); }), DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Writes only the first series; with no series the button does nothing.
        /// </summary>
        private void _buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if (_seriesList.Count == 0)
            {
                return;
            }

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.InitialDirectory = _defaultDirectory;
            saveFileDialog.Filter = $"{Properties.Resources.logFiles} (.csv)|*.csv|{Properties.Resources.allFiles} (*.*)|*.*";
            bool? result = saveFileDialog.ShowDialog();
            if ((result == false) || (saveFileDialog.FileName == string.Empty))
            {
                return;
            }

            try
            {
                // The folder is the text before the last backslash, so "D:\logs\run.csv" gives
                // "D:\logs"; a name with no backslash makes Substring throw, which the catch
                // reports and the file is not written.
                _defaultDirectory = saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.LastIndexOf(@"\"));
                _seriesList[0].SaveToFile(saveFileDialog.FileName);
            }
            catch (Exception ex)
            {
                // Any save failure is reported at Information level and the window keeps running.
                ErrorDisplay.DisplayError(ErrorCriticality.Information, ex, ErrorMessage.UnableToSave);
            }
        }

        /// <summary>
        /// Loads into the first series only; nothing happens when no series exists.
        /// </summary>
        private void _buttonLoad_Click(object sender, RoutedEventArgs e)
        {
            if (_seriesList.Count == 0)
            {
                return;
            }

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.DefaultExt = ".csv";
            openFileDialog.FileName = "*.csv";
            openFileDialog.InitialDirectory = _defaultDirectory;
            openFileDialog.Filter = $"{Properties.Resources.logFiles} (.csv)|*.csv|{Properties.Resources.allFiles} (*.*)|*.*";
            bool? result = openFileDialog.ShowDialog();
            if ((result == true) && (openFileDialog.FileName != string.Empty))
            {
                try
                {
                    _defaultDirectory = openFileDialog.FileName.Substring(0, openFileDialog.FileName.LastIndexOf(@"\"));
                    // Clears the chart and statistics first so loaded points are not mixed with
                    // live ones.
                    Reset();
                    LoadSeriesDataResult seriesResult = _seriesList[0].LoadFromFile(openFileDialog.FileName);
                    // Only the two listed outcomes produce a message; every other result is taken
                    // as a successful load.
                    switch (seriesResult)
                    {
                        case LoadSeriesDataResult.InvalidNameOrUnits:
                            ErrorDisplay.DisplayError(ErrorCriticality.Information, new Exception("File contained data for a different result/units."), ErrorMessage.BadDataFile);
                            break;

                        case LoadSeriesDataResult.NoData:
                            ErrorDisplay.DisplayError(ErrorCriticality.Information, new Exception("File contained no valid data."), ErrorMessage.BadDataFile);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ErrorDisplay.DisplayError(ErrorCriticality.Information, ex, ErrorMessage.BadDataFile);
                }
            }
        }

        /// <summary>
        /// Opens the chart library's print preview for the current view.
        /// </summary>
        private void _buttonPrint_Click(object sender, RoutedEventArgs e)
        {
            _chart.PrintPreview();
        }
        #endregion Window Events

        #region Capacity
        /// <summary>
        /// With sample size enabled the limit is the smaller of SampleSize and HARD_CAP: 500 gives
        /// 500, 50000 gives 10000; when disabled it is always 10000.
        /// </summary>
        private void UpdateCapacity()
        {
            Capacity = _chartsMaster.EnableSampleSize ?
                Math.Min(_chartsMaster.SampleSize, HARD_CAP) :
                HARD_CAP;
        }

        /// <summary>
        /// Setting a new value asks every series to check its point count in one chart batch on the
        /// dispatcher; the setter can run on the router's thread, so only the chart work is queued.
        /// </summary>
        public int Capacity
        {
            get
            {
                return _capacity;
            }
            set
            {
                if (value == _capacity)
                {
                    return;
                }

                _capacity = value;

                Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                {
                    _chart.BeginUpdate();
                    foreach (StripChartSeries series in _seriesList)
                    {
                        series.ValidatePointCount();
                    }
                    _chart.EndUpdate();
                }), DispatcherPriority.Send, null);
            }
        }
        #endregion Capacity

        #region Bindings
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised on the thread that called the setter, which for the statistic properties is the
        /// thread delivering router results.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Each statistic setter raises PropertyChanged on every set, even when the value is
        /// unchanged.
        /// </summary>
        public double? Mean
        {
            get { return _mean; }
            set 
            {
                _mean = value;
                OnPropertyChanged("Mean");
            }
        }

        public double? StdDev
        {
            get { return _stdDev; }
            set 
            {
                _stdDev = value;
                OnPropertyChanged("StdDev");
            }
        }

        public double? Min
        {
            get { return _min; }
            set
            {
                _min = value;
                OnPropertyChanged("Min");
            }
        }

        public double? Max
        {
            get { return _max; }
            set
            {
                _max = value;
                OnPropertyChanged("Max");
            }
        }

        /// <summary>
        /// Kept as double? because it arrives through the same double? router callback as the other
        /// statistics.
        /// </summary>
        public double? SampleSize
        {
            get { return _sampleSize; }
            set
            {
                _sampleSize = value;
                OnPropertyChanged("SampleSize");
            }
        }
        #endregion Bindings

        #region Create Chart
        /// <summary>
        /// Upper bound on points kept per series, whatever sample size is configured.
        /// </summary>
        private const int HARD_CAP = 10000;

        /// <summary>
        /// All setup runs inside one BeginUpdate/EndUpdate batch; later code reads XAxes[0],
        /// YAxes[0], Annotations[0] and LineSeriesCursors[0] by index, so all four must exist after
        /// this method.
        /// </summary>
        private void CreateChart()
        {
            _chart = new LightningChart();
            _chart.BeginUpdate();
                        _chart.ChartName = "";
            _chart.ColorTheme = ColorTheme.LightGray;
            _chart.Title.Text = StripChart.DisplayName;
            _chart.Title.Shadow.Style = TextShadowStyle.Off;
            _chart.Title.Color = Colors.DarkSlateGray;
            _chart.Title.AllowDragging = false;
            _chart.Title.AllowUserInteraction = false;

            _chart.ChartBackground.GradientFill = GradientFill.Linear;
            _chart.ChartBackground.GradientColor = Colors.White;
            _chart.ChartBackground.Color = Colors.White;

            var viewXY = _chart.ViewXY;
            viewXY.GraphBackground.Color = Colors.LightGray;
            viewXY.GraphBackground.GradientColor = Colors.White;
            viewXY.GraphBackground.GradientDirection = 270;
            viewXY.GraphBackground.GradientFill = GradientFill.Linear;
            // The legend is hidden; series names appear in the cursor annotation instead.
            viewXY.LegendBoxes[0].Visible = false;

            viewXY.ZoomPanOptions.ZoomRectLine.Color = Colors.Orange;
            viewXY.ZoomPanOptions.ZoomRectLine.Pattern = LinePattern.Dot;
            viewXY.ZoomPanOptions.ZoomRectLine.Width = 2;
            // Primary button drag draws a zoom rectangle, secondary button pans, and the wheel
            // zooms both axes.
            viewXY.ZoomPanOptions.DevicePrimaryButtonAction = UserInteractiveDeviceButtonAction.Zoom;
            viewXY.ZoomPanOptions.DeviceSecondaryButtonAction = UserInteractiveDeviceButtonAction.Pan;
            viewXY.ZoomPanOptions.WheelZooming = WheelZooming.HorizontalAndVertical;
            viewXY.ZoomPanOptions.PanDirection = PanDirection.Both;
            viewXY.ZoomPanOptions.RectangleZoomMode = RectangleZoomMode.AutomaticXY;

            viewXY.AxisLayout.XAxisTitleAutoPlacement = true;
            viewXY.AxisLayout.YAxisTitleAutoPlacement = true;
            viewXY.AxisLayout.AutoAdjustMargins = true;

            var axisX = viewXY.XAxes[0];
            axisX.ValueType = AxisValueType.DateTime;
            axisX.Title.Visible = false;
            axisX.AutoFormatLabels = false;
            // Labels use the current culture's short date pattern, a newline and the time, so
            // en-US shows "M/d/yyyy" above the time.
            axisX.LabelsTimeFormat = $"{System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern}\nHH:mm.ss";
            axisX.LabelsAngle = 90;
            axisX.MajorGrid.Color = Colors.DarkGray;

            var axisY = viewXY.YAxes[0];
            axisY.MajorGrid.Color = Colors.DarkGray;
            axisY.AutoFormatLabels = false;
            axisY.Title.AllowDragging = false;
            axisY.Title.AllowUserInteraction = false;
            axisY.Title.Color = Colors.DarkSlateGray;
            axisY.Title.Shadow.Style = TextShadowStyle.Off;

            // Status box that UpdateCursorResult fills and moves; it is placed relative to its
            // target point and stays hidden until some series has a value at the cursor.
            var annotation = new AnnotationXY(viewXY, viewXY.XAxes[0], viewXY.YAxes[0]);
            annotation.Style = AnnotationStyle.PointLine;
            annotation.LocationCoordinateSystem = CoordinateSystem.RelativeCoordinatesToTarget;
            annotation.LocationRelativeOffset.X = 130;
            annotation.LocationRelativeOffset.Y = -200;
            annotation.Sizing = AnnotationXYSizing.Automatic;
            annotation.TextStyle.Font = new WpfFont(System.Drawing.FontFamily.GenericMonospace, 10, System.Drawing.FontStyle.Regular);
            annotation.TextStyle.Color = Colors.Black;
            annotation.Text = "";
            annotation.AllowDragging = true;
            annotation.Fill.Color = Colors.White;
            var c = Colors.LightBlue;
            // Fill fades from white to light blue at alpha 120 out of 255.
            annotation.Fill.GradientColor = Color.FromArgb(120, c.R, c.G, c.B);
            annotation.BorderVisible = false;
            annotation.Visible = false;

            viewXY.Annotations.Add(annotation);

            // Vertical cursor on the time axis; SnapToPoints makes it jump to the nearest data
            // point when dragged.
            var cursor = new LineSeriesCursor(viewXY, viewXY.XAxes[0]);
            viewXY.LineSeriesCursors.Add(cursor);
            cursor.PositionChanged += cursor_PositionChanged;
            cursor.ValueAtXAxis = 10;
            cursor.LineStyle.Color = Colors.Black;
            cursor.LineStyle.Width = 4;
            cursor.SnapToPoints = true;
            cursor.TrackPoint.Color1 = Colors.DarkRed;

            // The handler unsubscribes itself after the first render, so the annotation is
            // positioned once the chart has a real size.
            _chart.AfterRendering += _chart_AfterRendering;
            // Rendering is capped at 5 frames per second to limit redraw cost while data streams
            // in.
            _chart.ChartRenderOptions.FrameRateLimit = 5;

            _chart.EndUpdate();

            _chart.SizeChanged += _chart_SizeChanged;

            // Uid built from the chart's UniqueName so this chart element can be told apart from
            // those in other windows.
            _chart.Uid = "StipChart_LightningChart_" + StripChart.UniqueName;
            _gridChart.Children.Add(_chart);
        }

        /// <summary>
        /// The annotation is anchored from the plot's pixel height, so it is recomputed whenever
        /// the size changes.
        /// </summary>
        private void _chart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCursorResult();
        }

        private void _chart_AfterRendering(object sender, AfterRenderingEventArgs afterRenderingEventArgs)
        {
            _chart.AfterRendering -= _chart_AfterRendering;
            UpdateCursorResult();
        }

        /// <summary>
        /// CancelRendering avoids a redraw for the move itself; the batch in UpdateCursorResult
        /// renders instead.
        /// </summary>
        private void cursor_PositionChanged(object o, PositionChangedEventArgs positionChangedEventArgs)
        {
            positionChangedEventArgs.CancelRendering = true;
            UpdateCursorResult();
        }

        /// <summary>
        /// Builds one line per series such as "Power: 1.25 W", using "---" when no value exists,
        /// then a time line. The annotation is anchored at the cursor time and at the Y value of
        /// the plot's bottom edge, found by converting height minus bottom margin through the first
        /// Y axis. It is shown only if at least one series had a value.
        /// </summary>
        private void UpdateCursorResult()
        {
            _chart.BeginUpdate();
            var cursor = _chart.ViewXY.LineSeriesCursors[0];
            StringBuilder builder = new StringBuilder();
            string format = "{0}: {1} {2}";
            bool hasAnyValues = false;
            string text = "";

            foreach (StripChartSeries series in _seriesList)
            {
                // Units come from whichever Y axis the series is assigned to, which may differ
                // from the first axis.
                AxisY axisY = _chart.ViewXY.YAxes[series.ChartSeries.AssignYAxisIndex];
                text = "";

                double s;
                if (SolveValueAccurate(series.ChartSeries, cursor.ValueAtXAxis, out s))
                {
                    hasAnyValues = true;
                    text = string.Format(format, series.DisplayName, s.ToString(series.ValueFormat), axisY.Units.Text);
                }
                else
                {
                    text = string.Format(format, series.DisplayName, "---", axisY.Units.Text);
                }
                builder.AppendLine(text);
            }
            builder.AppendLine("Time: " + _chart.ViewXY.XAxes[0].TimeString(cursor.ValueAtXAxis, "HH:mm:ss.ffff"));

            float y = (float)(_chart.RenderSize.Height - _chart.ViewXY.Margins.Bottom);

            double yValue;
            _chart.ViewXY.YAxes[0].CoordToValue(y, out yValue, true);

            AnnotationXY status = _chart.ViewXY.Annotations[0];
            status.TargetAxisValues.X = cursor.ValueAtXAxis;
            status.TargetAxisValues.Y = yValue;
            status.Text = builder.ToString();
            status.Visible = hasAnyValues;

            _chart.EndUpdate();
        }

        /// <summary>
        /// Returns the midpoint of the solved Y range at xValue, so YMin 2 and YMax 4 give 3. Any
        /// exception or non-OK status returns false with yValue 0.
        /// </summary>
        private bool SolveValueAccurate(PointLineSeries pointLineSeries, double xValue, out double yValue)
        {
            yValue = 0;
            try
            {
                var solveResult = pointLineSeries.SolveYValueAtXValue(xValue);
                if (solveResult.SolveStatus == LineSeriesSolveStatus.OK)
                {
                    yValue = (solveResult.YMax + solveResult.YMin) / 2;
                    return true;
                }
            }
            catch { }

            return false;
        }
        #endregion Create Chart

        #region Series

        /// <summary>
        /// A leading RESULT name and its following dot are stripped, so "RESULT.power.roi" becomes
        /// "power.roi". A name already held by a series is ignored. The first dot segment is the
        /// result, the second is the partition (FULL_FRAME when absent), and any further segments
        /// are ignored.
        /// </summary>
        public async Task AddSeries(string resultInterfaceName)
        {
            if (resultInterfaceName.StartsWith(ResultTranslatorInterfaces.RESULT.ToString()))
            {
                resultInterfaceName = resultInterfaceName.Remove(0, ResultTranslatorInterfaces.RESULT.ToString().Length + 1);
            }

            if (!IsUniqueResultInterfaceName(resultInterfaceName))
            {
                return;
            }

            string[] split = resultInterfaceName.Split('.');
            string resultOnlyName = split[0];
            string partitionName = nameof(MasterFrameName.FULL_FRAME);
            if (split.Length > 1)
            {
                partitionName = split[1];
            }

            // The series is attached before it is listed, so if Attach throws, the list is left
            // unchanged.
            StripChartSeries series = new StripChartSeries(this);
            await series.Attach(_resultEngine, _translator, partitionName, resultOnlyName, Name);

            _seriesList.Add(series);
            // Every added series retitles the chart with its DisplayName; for the first series,
            // UpdateChartTitles then replaces this with the series Title.
            _chart.Title.Text = series.DisplayName;
            
            // Statistics are resolved only for the first series; later series never change the
            // statistics panel.
            if (_seriesList.Count == 1)
            {
                // Copied for the worker thread for the same reason as in Attach.
                string name = Name;
                await Task.Run(() =>
                {
                    _meanTranslatedResult = _translator.GetInterfaceX(_translator.buildStatisticInterfaceName(resultOnlyName, "Mean", partitionName, name)) as ITranslatedResult;
                    _meanRouter.ResultChange += _meanRouter_ResultChange;
                    _meanTranslatedResult?.AddCallback(_meanRouter);

                    _stdDevTranslatedResult = _translator.GetInterfaceX(_translator.buildStatisticInterfaceName(resultOnlyName, "StdDev", partitionName, name)) as ITranslatedResult;
                    _stdDevRouter.ResultChange += _stdDevRouter_ResultChange;
                    _stdDevTranslatedResult?.AddCallback(_stdDevRouter);

                    _minTranslatedResult = _translator.GetInterfaceX(_translator.buildStatisticInterfaceName(resultOnlyName, "Min", partitionName, name)) as ITranslatedResult;
                    _minRouter.ResultChange += _minRouter_ResultChange;
                    _minTranslatedResult?.AddCallback(_minRouter);

                    _maxTranslatedResult = _translator.GetInterfaceX(_translator.buildStatisticInterfaceName(resultOnlyName, "Max", partitionName, name)) as ITranslatedResult;
                    _maxRouter.ResultChange += _maxRouter_ResultChange;
                    _maxTranslatedResult?.AddCallback(_maxRouter);

                    _sampleSizeTranslatedResult = _translator.GetInterfaceX(_translator.buildStatisticInterfaceName(resultOnlyName, "SampleSize", partitionName, name)) as ITranslatedResult;
                    _sampleSizeRouter.ResultChange += _sampleSizeRouter_ResultChange;
                    _sampleSizeTranslatedResult?.AddCallback(_sampleSizeRouter);
                });

                // Runs after the lookups because binding reads each statistic result's Format.
                UpdateChartTitles(series);
                UpdateSeriesFormat(series);
            }
        }

        /// <summary>
        /// Linear scan, matching by each series' ResultInterfaceName.
        /// </summary>
        private bool IsUniqueResultInterfaceName(string resultInterfaceName)
        {
            foreach (StripChartSeries series in _seriesList)
            {
                if (series.ResultInterfaceName == resultInterfaceName)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The first Y axis title shows the series units, not its name.
        /// </summary>
        private void UpdateChartTitles(StripChartSeries series)
        {
            _chart.Title.Text = series.Title;
            _chart.ViewXY.YAxes[0].Title.Text = series.Units;
        }

        /// <summary>
        /// Rebinds every statistic text block on each call, so a format change is picked up by the
        /// bindings as well as by the axis labels.
        /// </summary>
        private void UpdateSeriesFormat(StripChartSeries series)
        {
            _chart.ViewXY.YAxes[0].Units.Text = series.Units;
            _chart.ViewXY.YAxes[0].LabelsNumberFormat = series.ValueFormat;

            BindStatistics();
        }
        #endregion Series

        #region Statistic Router
        private void BindStatistics()
        {
            BindStatistic("Mean", "Mean", _meanTranslatedResult, _textBlockMean);
            BindStatistic("StdDev", "Std Dev", _stdDevTranslatedResult, _textBlockStdDev);
            BindStatistic("Min", "Min", _minTranslatedResult, _textBlockMin);
            BindStatistic("Max", "Max", _maxTranslatedResult, _textBlockMax);
            BindStatistic("SampleSize", "Sample Size", _sampleSizeTranslatedResult, _textBlockSampleSize, "n0");
        }

        /// <summary>
        /// Binds a text block to one of this window's properties. The format string is the display
        /// name plus a placeholder, such as "Mean: {0:F3}"; a null format takes the result's own
        /// Format, so translatedResult must then be non-null. Sample size uses "n0", which shows
        /// 1234 as "Sample Size: 1,234" in en-US.
        /// </summary>
        private void BindStatistic(string propertyName, string displayName, ITranslatedResult translatedResult, TextBlock textBlock, string format = null)
        {
            Binding binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath(propertyName);

            if (format == null)
            {
                format = translatedResult.Format;
            }
            binding.StringFormat = displayName + ": {0:" + format + "}";

            textBlock.SetBinding(TextBlock.TextProperty, binding);
        }

        /// <summary>
        /// Each router handler only forwards the new value to its property, which notifies the
        /// bound text block.
        /// </summary>
        private void _sampleSizeRouter_ResultChange(double? dbl)
        {
            SampleSize = dbl;
        }

        private void _stdDevRouter_ResultChange(double? dbl)
        {
            StdDev = dbl;
        }

        private void _maxRouter_ResultChange(double? dbl)
        {
            Max = dbl;
        }

        private void _minRouter_ResultChange(double? dbl)
        {
            Min = dbl;
        }

        private void _meanRouter_ResultChange(double? dbl)
        {
            Mean = dbl;
        }
        #endregion Statistic Router

        #region Event Delegation
        /// <summary>
        /// Called by a series, possibly off the UI thread; the work is queued at Send priority so
        /// it runs on the chart's thread.
        /// </summary>
        internal void SeriesFormatChanged(StripChartSeries series)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                UpdateCursorResult();
                UpdateSeriesFormat(series);
            }), DispatcherPriority.Send, null);
        }

        /// <summary>
        /// A units change also resets the chart and statistics so old values in other units are
        /// dropped; Reset runs here on the dispatcher thread, so the chart is cleared at once.
        /// </summary>
        internal void SeriesUnitsChanged(StripChartSeries series)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                UpdateChartTitles(series);
                UpdateSeriesFormat(series);
                UpdateCursorResult();
                Reset();
            }), DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Only titles change; data and statistics are kept.
        /// </summary>
        internal void SeriesDisplayNameChanged(StripChartSeries series)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                UpdateChartTitles(series);
            }), DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Removing any series closes the whole window, which then goes through Window_Closing to
        /// drop callbacks.
        /// </summary>
        internal void RemoveStripChartSeries(StripChartSeries stripChartSeries)
        {
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                Close();
            }), DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Places the cursor midway across the visible time range; minimum 100 and maximum 300 put
        /// it at 200.
        /// </summary>
        private void _buttonShowCursor_Click(object sender, RoutedEventArgs e)
        {
            var cursor = _chart.ViewXY.LineSeriesCursors[0];
            var xMin = _chart.ViewXY.XAxes[0].Minimum;
            var xMax = _chart.ViewXY.XAxes[0].Maximum;
            cursor.ValueAtXAxis = xMin + ((xMax - xMin) / 2.0);
            UpdateCursorResult();
        }
        #endregion Event Delegation
    }
}
