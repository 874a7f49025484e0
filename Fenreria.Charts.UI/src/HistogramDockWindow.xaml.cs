using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.Shared.Routers.Charts;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Result.UI;

using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Views.ViewXY;
using EvsaLix.Results.Translation;


namespace Fenreria.Charts.UI
{
    /// <summary>
    /// Interaction logic for HistogramDockWindow.xaml
    /// </summary>
    public partial class HistogramDockWindow
        : FloatingResultContainer,
          IVisibilityPersistence
    {
        private const string DEPLOYMENT_KEY = "<LIGHTNINGCHART_DEPLOYMENT_KEY>";

        static HistogramDockWindow()
        {
            LightningChart.SetDeploymentKey(DEPLOYMENT_KEY);
        }

        public HistogramDockWindow(ICoreLogicTrunk chartsTrunk, ISupportGetInterfaceX chartsEngine)
        {
            InitializeComponent();

            Loaded += WindowLoaded;
            AutoHideOpenChanged += HistogramDockWindow_AutoHideOpenChanged;

            CreateChart();

            this._defaultDirectory = chartsTrunk.GetInterface<EvsaLix.Application.IApplicationInfo>(Fenreria.Interfaces.Applications.ApplicationInterfaces.APPLICATION_INFO.ToString()).DataFileInfo.DefaultDirectory;

            IResultManager resultManager = chartsTrunk.GetInterfaceX(ResultManagerInterfaces.RESULT_MANAGER.ToString()) as IResultManager;
            if (resultManager == null)
            { throw new InvalidOperationException("BeamDisplay2DDockWindow was unable to the the resultManager from the trunk"); }

            this._resultEngine = chartsTrunk.GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString()) as ISupportInterfaceX;
            if (_resultEngine == null)
            { throw new InvalidOperationException("StripChartWindow failed to get RESULT_TRANSLATOR from BeamGageTrunk"); }

            this._translatorCLT = chartsTrunk.GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as IResultTranslator;
            if (_translatorCLT == null)
            { throw new InvalidOperationException("StripChartWindow failed to get RESULT_TRANSLATOR from BeamGageTrunk"); }

            _resultChangeRouter.OResultChange += new Void_Object(_resultChangeRouter_OResultChange);

            // Find the chart view settings...
            this._histogramViewModel = chartsEngine.GetInterfaceX(ChartsInterfaces.HISTOGRAM_VIEW_MODEL.ToString()) as IHistogramViewModel;
            if (_histogramViewModel == null)
            { throw new InvalidOperationException("HistogramControls is unable to locate _histogramViewModel"); }
            _histogramViewModelChangeRouter.AutoScaleChange += new Void_Object(_histogramViewModelChangeRouter_AutoScaleChange);
            _histogramViewModelChangeRouter.XZoomChange += new Void_Object(_histogramViewModelChangeRouter_XZoomChange);
            _histogramViewModelChangeRouter.YZoomChange += new Void_Object(_histogramViewModelChangeRouter_YZoomChange);
            _histogramViewModelChangeRouter.PanUpChange += new Void_Object(_histogramViewModelChangeRouter_PanUpChange);
            _histogramViewModelChangeRouter.PanDownChange += new Void_Object(_histogramViewModelChangeRouter_PanDownChange);
            _histogramViewModelChangeRouter.ResetPanZoomChange += new Void_Object(_histogramViewModelChangeRouter_ResetPanZoomChange);


            // get the shift result
            this._shift = _resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + "." + ResultNames.SHIFT) as IResult;
            _shiftRouter = new ResultChangeRouter();
            _shiftRouter.ResultChange += _shiftRouter_ResultChange;
            _shift.AddCallback(_shiftRouter);


            // Get the translator
            _translator = _translatorCLT.GetInterfaceX(ResultTranslatorInterfaces.PE_TRANSLATOR.ToString()) as IPETranslator;
            if (_translator is ISupportServerChange)
            {
                _translator.ApplyEnergyMultiplier = true;

                // Get notified when translator state changes...
                _translatorStateChangeRouter = new TranslatedResultStateChangeRouter();
                _translatorStateChangeRouter.StateChange += new Void_Object(_translatorStateChangeRouter_StateChange);
                (_translator as ISupportServerChange)?.AddCallback(_translatorStateChangeRouter);
                (_translator as ISupportServerChange)?.EventRefresh(_translatorStateChangeRouter);
            }

            InitializeAsFloatingResultContainer(resultManager, _resultEngine, this._translatorCLT, _detachCanvas, Colors.Black);
        }

        private void _shiftRouter_ResultChange(double? dbl)
        {
            if (!dbl.HasValue)
            {
                this._shiftValue = 0;
            }
            else
            {
                this._shiftValue = (int)dbl;
            }
            UpdateCustomTicks();
        }

        private void _translatorStateChangeRouter_StateChange(object sender)
        {

            UpdateAxisTitle();
            UpdateCustomTicks();

        }

        private void UpdateAxisTitle()
        { 
            // Stack exceptions if done without the dispatcher...
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                this._chart.ViewXY.YAxes[0].Title.Text = Fenreria.Charts.UI.Properties.Resources.bin + " (" + _translator.Units + ")";
            }, DispatcherPriority.Send, null);
        }


        private void CreateChart()
        {
            _chart = new LightningChart();

            _chart.BeginUpdate();

            _chart.ChartName = "Histogram";
            _chart.Title.Visible = false;
            _chart.ColorTheme = ColorTheme.Light;
            _chart.SizeChanged += new SizeChangedEventHandler(_chart_SizeChanged);

            _chart.ChartBackground.GradientFill = GradientFill.Linear;
            _chart.ChartBackground.GradientColor = Colors.White;
            _chart.ChartBackground.Color = Colors.White;

            ViewXY view = _chart.ViewXY;
            view.GraphBackground.Color = Colors.LightGray;
            view.GraphBackground.GradientColor = Colors.White;
            view.GraphBackground.GradientDirection = 270;
            view.GraphBackground.GradientFill = GradientFill.Linear;
            view.LegendBoxes[0].Visible = false;

            // Setup Zooming and Panning...
            view.ZoomPanOptions.ZoomRectLine.Color = Colors.Orange;
            view.ZoomPanOptions.ZoomRectLine.Pattern = LinePattern.Dot;
            view.ZoomPanOptions.ZoomRectLine.Width = 2;
            view.ZoomPanOptions.DevicePrimaryButtonAction = UserInteractiveDeviceButtonAction.Zoom;
            view.ZoomPanOptions.DeviceSecondaryButtonAction = UserInteractiveDeviceButtonAction.None;
            view.ZoomPanOptions.WheelZooming = WheelZooming.Vertical;
            view.ZoomPanOptions.PanDirection = PanDirection.Vertical;
            view.ZoomPanOptions.RectangleZoomMode = default(RectangleZoomMode);

            // No auto axis layout
            view.AxisLayout.XAxisTitleAutoPlacement = false;
            view.AxisLayout.YAxisTitleAutoPlacement = false;
            view.AxisLayout.AutoAdjustMargins = false;

            // Setup X axis
            AxisX axisX = view.XAxes[0];
            axisX.Title.Text = Fenreria.Charts.UI.Properties.Resources.count;
            axisX.Title.Color = Colors.DarkSlateGray;
            axisX.Title.Shadow.Style = TextShadowStyle.None;
            axisX.ValueType = AxisValueType.Number;
            axisX.Minimum = 0;
            axisX.SetRange(0, 100);

            // Setup y axis
            AxisY axisY = view.YAxes[0];
            axisY.Title.Text = Fenreria.Charts.UI.Properties.Resources.bin;
            axisY.Title.Color = Colors.DarkSlateGray;
            axisY.Title.Shadow.Style = TextShadowStyle.None;
            axisY.ValueType = AxisValueType.Number;
            axisY.AutoFormatLabels = true;
            axisY.MinorDivTickStyle.Visible = false;
            axisY.CustomTicksEnabled = true;
            axisY.AutoFormatLabels = false;
            axisY.MajorGrid.Visible = false;
            axisY.SetRange(0, 100);

            // Add the histogram line collection
            Arction.Wpf.Charting.SeriesXY.LineCollection histogramLineCollection = new Arction.Wpf.Charting.SeriesXY.LineCollection(view, view.XAxes[0], view.YAxes[0]);
            histogramLineCollection.LineStyle.Color = Color.FromArgb(150, 0, 0, 255);
            histogramLineCollection.AllowUserInteraction = false;
            view.LineCollections.Add(histogramLineCollection);

            // Update the segment lines with the data...
            _lines = new SegmentLine[0];
            histogramLineCollection.Lines = _lines;

            // ConstantLine
            ConstantLine cursor = new ConstantLine(view, view.XAxes[0], view.YAxes[0]);
            cursor.LineStyle.Pattern = LinePattern.Solid;
            cursor.LineStyle.Color = Colors.DarkOrange;
            cursor.Title.Visible = true;
            cursor.Title.Color = Colors.Black;
            view.ConstantLines.Add(cursor);

            _chart.EndUpdate();

            _chart.Uid = "Histogram_LightningChart";
            _gridChart.Children.Add(_chart);

            cursor.ValueChanged += new ConstantLine.ValueChangedEventHandler(constantLine_ValueChanged);
            histogramLineCollection.BeforeSeriesRendering += new SeriesBaseXY.BeforeSeriesRenderingEventHandler(lineCollection_BeforeSeriesRendering);
            axisY.RangeChanged += new AxisBase.RangeChangedEventHandler(HistogramDockWindow_YRangeChanged);
        }

        /// <summary>
        /// Event Handler Triggered when this window's auto hide button is clicked
        /// Turns the Histogram on or off depending on this window's visibility
        /// </summary>
        /// <param name="sender">this dock window</param>
        /// <param name="e">some routed event arguments</param>
        private void HistogramDockWindow_AutoHideOpenChanged(object sender, RoutedEventArgs e)
        {
            UpdateHistEnabled();
        }

        /// <summary>
        /// Event Handler Triggered when this window is loaded
        /// Calls the method to turns the Histogram on or off depending on this window's visibility
        /// </summary>
        /// <param name="sender">this dock window</param>
        /// <param name="e">some routed event arguments</param>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            UpdateHistEnabled();
        }

        /// <summary>
        /// Event Handler Triggered when this window is no longer visible
        /// Calls the method to turns the Histogram on or off depending on this window's visibility
        /// </summary>
        /// <param name="sender">this dock window</param>
        /// <param name="e">some routed event arguments</param>
        private void _histogramDockWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateHistEnabled();
        }

        /// <summary>
        /// Common method for responding to temporary visibility status changes
        /// </summary>
        private void UpdateHistEnabled()
        {
            // this window is visible if not auto hidden and monitor setting says show
            bool manuallyOpen = this.Visibility == Visibility.Visible;
            // asynchronously tell Beamgage to draw the histogram
            new System.Threading.Tasks.Task(() => { this.HistEnabled = manuallyOpen; }).Start();
        }

        public bool HistEnabled
        {
            get { return _histEnabled; }

            set
            {
                lock (_enabledLockObject)
                {
                    if (_histEnabled == value)
                    { return; }

                    _histEnabled = value;

                    if (_histEnabled)
                    {
                        this._histResult = this._resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + "." + HistorgramResultNames.HISTOGRAM) as IResult;
                        if (_histResult == null)
                        { throw new InvalidOperationException("Histogram dock window is unable to get the HistogramResult"); }
                        // Check if we are able to Regist our Result Router
                        if (!this._histResult.AddCallback(_resultChangeRouter))
                        { throw new InvalidOperationException("HistorgramDockWindow failed to register a call back for histogram change events"); }
                        if (!(this._histogramViewModel as ISupportServerChange).AddCallback(_histogramViewModelChangeRouter))
                        { throw new InvalidOperationException("HistogramDockWindow failed to register a callback with the HistogramViewModel"); }

                        (this._histogramViewModel as ISupportServerChange).EventRefresh(_histogramViewModelChangeRouter);

                        DrawHistogram(this._histResult.OValue as IHistogram);
                    }
                    else
                    {
                        // if we did it before we should probably undo it.
                        _histResult?.RemoveCallback(_resultChangeRouter);
                        //do the same for the histogram view model.
                        (this._histogramViewModel as ISupportServerChange)?.RemoveCallback(_histogramViewModelChangeRouter);
                    }
                }
            }

        }

        /// <summary>
        /// Event Handler Triggered when this window's chart object is resized
        /// </summary>
        /// <param name="sender">the chart</param>
        /// <param name="e">some size changed event arguments</param>
        private void _chart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateCustomTicks();
        }

        /// <summary>
        /// Event Handler Triggered when this window's connected _histogramViewModel is told to auto scale
        /// Adjusts the x and y ranges
        /// </summary>
        private void _histogramViewModelChangeRouter_AutoScaleChange(object sender)
        {
            // Stack exceptions if done without the dispatcher...
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                UpdateChartRanges(true, true);
            }, DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Event Handler Triggered when this window's connected _histogramViewModel has toggled zoom-to-fit x axis
        /// Adjusts the x range
        /// </summary>
        private void _histogramViewModelChangeRouter_XZoomChange(object sender)
        {
            // Stack exceptions if done without the dispatcher...
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                UpdateRangeX(true);
            }, DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Event Handler Triggered when this window's connected _histogramViewModel has its y axis zoomed
        /// Adjusts the y range
        /// </summary>
        private void _histogramViewModelChangeRouter_YZoomChange(object sender)
        {
            // Stack exceptions if done without the dispatcher...
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                UpdateRangeY(false);
            }, DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Event Handler Triggered when this window's connected _histogramViewModel has told to pan down
        /// Adjusts the y range to pan the axis downwards by a small amount
        /// </summary>
        private void _histogramViewModelChangeRouter_PanDownChange(object sender)
        {
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                AxisY axisY = this._chart.ViewXY.YAxes[0];
                double sectionLength = (axisY.Maximum - axisY.Minimum) * 0.05;
                axisY.SetRange(axisY.Minimum + sectionLength, axisY.Maximum + sectionLength);
            }, DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Event Handler Triggered when this window's connected _histogramViewModel has told to pan up
        /// Adjusts the y range to pan the axis upwards by a small amount
        /// </summary>
        private void _histogramViewModelChangeRouter_PanUpChange(object sender)
        {
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                AxisY axisY = this._chart.ViewXY.YAxes[0];
                double sectionLength = (axisY.Maximum - axisY.Minimum) * 0.05;
                axisY.SetRange(axisY.Minimum - sectionLength, axisY.Maximum - sectionLength);
            }, DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Event Handler Triggered when this window's connected _histogramViewModel has been told to reset pan and zoom
        /// Adjusts the x and y ranges
        /// </summary>
        private void _histogramViewModelChangeRouter_ResetPanZoomChange(object sender)
        {
            // Stack exceptions if done without the dispatcher...
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                UpdateChartRanges(true, true);
            }, DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Detects pan and zoom events initiated by the user, used to restrict panning and zooming beyond known boundries
        /// </summary>
        /// <param name="sender">axisY object</param>
        /// <param name="rangeChangedEventArgs">event arguments informing of the change to range</param>
        private void HistogramDockWindow_YRangeChanged(
            object sender,
            RangeChangedEventArgs rangeChangedEventArgs)
        {
            double newMin = rangeChangedEventArgs.NewMin;
            double newMax = rangeChangedEventArgs.NewMax;
            bool rangeChangedFlag = false;
            double width = newMax - newMin;

            if (_histogramViewModel.AutoScale)
            {
                if (newMin != _minBucketWithData)
                {
                    newMin = _minBucketWithData;
                    newMax = newMin + width;
                    rangeChangedFlag = true;
                }
            }
            else
            {
                if (newMin < _minBucket)
                {
                    newMin = _minBucket;
                    newMax = newMin + width;
                    rangeChangedFlag = true;
                }
            }

            double maxBucket = _histogramViewModel.AutoScale ? _maxBucketWithData : _maxBucket;
            if (newMax > maxBucket)
            {
                newMax = maxBucket;
                newMin = newMax - width;
                rangeChangedFlag = true;
            }

            if (rangeChangedFlag)
            {
                rangeChangedEventArgs.CancelRendering = true;

                rangeChangedEventArgs.Axis.RangeChanged -= this.HistogramDockWindow_YRangeChanged;
                rangeChangedEventArgs.Axis.SetRange(newMin, newMax);
                rangeChangedEventArgs.Axis.RangeChanged += this.HistogramDockWindow_YRangeChanged;
            }

            UpdateModelZoomY();
            UpdateCustomTicks();
            EnsureCursorOnScreen();
        }

        private void UpdateModelZoomY()
        {
            AxisY axisY = this._chart.ViewXY.YAxes[0];
            double range = _histogramViewModel.AutoScale ? _maxBucketWithData - _minBucketWithData : _maxBucket - _minBucket;
            double length = axisY.Maximum - axisY.Minimum;
            double logBase = range / length;
            if (logBase > 0)
            {
                _histogramViewModel.YZoom = Math.Log(logBase) / Math.Log(1.5);
            }
        }

        private void EnsureCursorOnScreen()
        {
            ConstantLine cursor = this._chart.ViewXY.ConstantLines[0];
            AxisY axisY = this._chart.ViewXY.YAxes[0];
            double max = axisY.Maximum - GetMoveDistance(axisY, 10);
            double min = axisY.Minimum + GetMoveDistance(axisY, 3);
            if (cursor.Value > max)
            {
                cursor.Value = max;
            }
            if (cursor.Value < min)
            {
                cursor.Value = min;
            }
        }

        private double GetMoveDistance(AxisY axis, float pixelDistance)
        {
            double origin;
            axis.CoordToValue(0, out origin, true);
            double coord;
            axis.CoordToValue(pixelDistance, out coord, true);
            return Math.Abs(coord - origin);
        }

        /// <summary>
        /// Event Handler Triggered when this window's line collection series is set to the render before series event
        /// Sets the line width to match the bin width value
        /// </summary>
        /// <param name="sender">the line collection</param>
        /// <param name="beforeSeriesRenderingEventArgs">some before series rendering event arguments</param>
        private void lineCollection_BeforeSeriesRendering(object sender, BeforeSeriesRenderingEventArgs beforeSeriesRenderingEventArgs)
        {
            Arction.Wpf.Charting.SeriesXY.LineCollection lineCollection = sender as Arction.Wpf.Charting.SeriesXY.LineCollection;
            if (lineCollection == null)
            { return; }
            if (this._binWidth == 0)
            {
                return;
            }
            lineCollection.LineStyle.Width = Math.Abs(
                this._chart.ViewXY.YAxes[0].ValueToCoord(this._binWidth, true) -
                this._chart.ViewXY.YAxes[0].ValueToCoord(2 * this._binWidth, true)) - 2;
        }

        /// <summary>
        /// Event Handler Triggered when this window's connected ResultEngine object is told a result has changed
        /// Calls the DrawHistogram method to draw the latest simulated HistogramResult
        /// </summary>
        /// <param name="OValue">The CLT result value</param>
        private void _resultChangeRouter_OResultChange(object OValue)
        {
            DrawHistogram(OValue as IHistogram);
        }

        /// <summary>
        /// Draws the histogram data
        /// </summary>
        /// <param name="hist">the CLT result value</param>
        private void DrawHistogram(IHistogram hist)
        {
            bool updatedLines = false;
            bool forceUpdateYRange = false;
            bool forceUpdateCustomTicks = false;

            lock (this._lines)
            {
                //Our dealing with the hist directly is all readonly, no locking
                int count = 0;
                if (hist != null)
                {

                    if (_binWidth != hist.BinsPerBucket)
                    {
                        forceUpdateCustomTicks = true;
                    }

                    _binWidth = hist.BinsPerBucket;
                    count = hist.Count;

                    // Calculate min/max bucket sizes...
                    int resolution = 1 << hist.Resolution;
                    int minBucket = -resolution;
                    //min can come from the shift 
                    forceUpdateYRange = ((this._maxBucket != resolution) || !(this._minBucket == minBucket));
                    _maxBucket = resolution;
                    _minBucket = minBucket;
                    //Max and Min reflect the actual values
                    _minBucketWithData = GetBinValue(hist.MinValue - hist.BinsPerBucket); //Min will be zero even in shifted systems, need the original values here.
                    _maxBucketWithData = (_minBucketWithData + (count * this._binWidth)); //Max is the inclusive next point int the count array offset by the correct spacing.
                    _maxCounts = 0;
                }

                if (this._lines.Length != count)
                {
                    // We've changed the number of buckets, so we need to recreate the line collection...
                    updatedLines = true;
                    this._lines = new SegmentLine[count];
                }

                if (updatedLines || (this._lines.Length > 0 && this._lines[0].AY != _minBucketWithData))
                {
                    // update line position
                    int currentBucket = _minBucketWithData;

                    for (int i = 0; i < count; i++)
                    {
                        this._lines[i].AX = 0;
                        this._lines[i].AY = currentBucket;
                        this._lines[i].BY = currentBucket;
                        currentBucket += _binWidth;
                    }
                }

                for (int i = 0; i < count; i++)
                {
                    this._lines[i].BX = hist[i];
                    _maxCounts = Math.Max(_maxCounts, hist[i]);
                }
            }

            // Stack exceptions if done without the dispatcher...
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                ViewXY view = _chart.ViewXY;

                Arction.Wpf.Charting.SeriesXY.LineCollection lineCollection = view.LineCollections[0];

                _chart.BeginUpdate();

                // Line collection to chart...
                if (updatedLines)
                { lineCollection.Lines = _lines; }
                else
                { lineCollection.InvalidateData(); }

                if (this._histogramViewModel.XZoom == 0)
                { UpdateRangeX(false); }
                if (this._histogramViewModel.YZoom == 0 | forceUpdateYRange)
                { UpdateRangeY(true); }
                if (forceUpdateCustomTicks)
                { UpdateCustomTicks(); }

                UpdateConstantLineText(view.ConstantLines[0], view.ConstantLines[0].Value);
                this._chart.EndUpdate();
            }, DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Updates the bin values that are displayed next to the axis
        /// </summary>
        private void UpdateCustomTicks()
        {
            if (this._binWidth == 0) { return; }
            if (Thread.CurrentThread == Application.Current.Dispatcher.Thread)
            {
                DoUpdateCustomTicks();
                return;
            }
            Application.Current.Dispatcher.BeginInvoke((ThreadStart)delegate ()
            {
                _chart.BeginUpdate();
                DoUpdateCustomTicks();
                _chart.EndUpdate();
            }, DispatcherPriority.Send, null);
        }

        /// <summary>
        /// Handles the update of custom ticks of the histogram axis
        /// </summary>
        private void DoUpdateCustomTicks()
        {
            AxisY axisY = this._chart.ViewXY.YAxes[0];

            axisY.CustomTicks.Clear();

            string longestBucketString = "";
            int longestBucketStringLength = 0;

            double yMin = Math.Max(axisY.Minimum, this._minBucket);
            double yMax = Math.Min(axisY.Maximum, this._maxBucket);

            // Calculate this to make sure zero is visiblle
            int tickPer = getTickPer(yMin, yMax, this._binWidth);

            int startTick = 0;
            while (startTick < yMin)
            {
                // Increment the start to make sure that zero is visiable...
                startTick += _binWidth * tickPer;
            }
            // Up we go...
            for (int bucket = startTick; bucket <= yMax; bucket += _binWidth * tickPer)
            {
                AddBucket(axisY, bucket, ref longestBucketString, ref longestBucketStringLength);
            }
            // Down we come
            for (int bucket = startTick - (_binWidth * tickPer); bucket >= yMin; bucket -= _binWidth * tickPer)
            {
                AddBucket(axisY, bucket, ref longestBucketString, ref longestBucketStringLength);
            }

            AdjustTitleDistancing(longestBucketString);

            axisY.InvalidateCustomTicks();
        }

        /// <summary>
        /// Helper function to take care of the text and to track which bucket is the longest 
        /// This is done to modify the title of the y-axis to have an uniform distance from its bins.
        /// </summary>
        /// <param name="axis">y-axis</param>
        /// <param name="bucket">the bin value</param>
        /// <param name="longestBucketString">bin value with most digits</param>
        /// <param name="longestBucketStringLength">most digits a bin value has</param>
        private void AddBucket(AxisY axis, int bucket, ref string longestBucketString, ref int longestBucketStringLength)
        {
            var bucketText = GetBinString(bucket);

            var length = bucketText.Length;
            if (length > longestBucketStringLength)
            {
                longestBucketString = bucketText;
                longestBucketStringLength = length;
            }

            axis.CustomTicks.Add(new CustomAxisTick(axis, bucket, bucketText));
        }

        /// <summary>
        /// Computes the necessary distance between the y-axis title and its bins
        /// </summary>
        /// <param name="longestBucketString">bin value with most digits</param>
        private void AdjustTitleDistancing(string longestBucketString)
        {
            var fontChecker = new System.Windows.Controls.TextBlock();
            fontChecker.FontFamily = _chart.ViewXY.YAxes[0].Title.Font.Family;
            fontChecker.FontSize = _chart.ViewXY.YAxes[0].Title.Font.Size;
            if (this._chart.ViewXY.YAxes[0].Title.Font.Bold)
                fontChecker.FontWeight = FontWeights.Bold;
            fontChecker.Text = longestBucketString;
            fontChecker.Measure(new Size(500, 500));

            // We need to set the margins first, otherwise the graph will override the axis title distance from graph...
            _chart.ViewXY.Margins = new Thickness(12 + fontChecker.DesiredSize.Width + fontChecker.DesiredSize.Height, 30, 10, 85);

            _chart.ViewXY.YAxes[0].Title.DistanceToAxis = 6 + (int)fontChecker.DesiredSize.Width;
        }

        /// <summary>
        /// Calculates the string holding bin values
        /// </summary>
        /// <param name="bucket">the specified bin</param>
        /// <returns>the string</returns>
        private string GetBinString(int bucket)
        {
            double value = bucket * (1 << this._shiftValue);
            return (Math.Abs(_translator.Translate(value)) * Math.Sign(bucket)).ToString(_translator.DefaultFormat);
        }

        /// <summary>
        /// Computes the number of ticks between bins
        /// </summary>
        /// <param name="yMin">value representing the smallest bin</param>
        /// <param name="yMax">value representing the largest bin</param>
        /// <param name="binWidth">count of bins</param>
        /// <returns></returns>
        private int getTickPer(double yMin, double yMax, int binWidth)
        {
            int range = (int)((yMax - yMin) / binWidth) + 1;
            if (range > 50)
            {
                int rangePerTick = (int)Math.Ceiling((double)range / 50);

                if (this._binWidth == 1)
                {
                    // No fractions, make sure we have a nice number
                    if (rangePerTick > 500)
                    { return 1000; }
                    if (rangePerTick > 100)
                    { return 500; }
                    if (rangePerTick > 50)
                    { return 100; }
                    if (rangePerTick > 25)
                    { return 50; }
                    if (rangePerTick > 10)
                    { return 25; }
                    if (rangePerTick > 5)
                    { return 10; }
                    if (rangePerTick > 2)
                    { return 5; }
                }
                return rangePerTick;
            }
            return 1;
        }

        #region "Chart Range updates"

        /// <summary>
        /// Updates the x and y ranges of the chart object
        /// </summary>
        private void UpdateChartRanges(bool forceX, bool autoCenter)
        {
            UpdateRangeX(forceX);
            UpdateRangeY(autoCenter);
        }

        /// <summary>
        /// Adjusts the x range of the chart object
        /// The max value is adjusted, with some padding added for aesthetics
        /// </summary>
        private void UpdateRangeX(bool force)
        {
            double max = GetRangeMaxX();

            // Updates the X range only if a new max has been achieved, or the y range is zoomed
            double padding = (_maxCounts + 1) * 0.05;
            if (force || _maxCounts > _chart.ViewXY.XAxes[0].Maximum - padding || _maxCounts < _chart.ViewXY.XAxes[0].Maximum - padding * 3)
            {
                _chart.ViewXY.XAxes[0].SetRange(0, max);
            }

        }

        /// <summary>
        /// Adjusts the y range of the chart object
        /// </summary>
        private void UpdateRangeY(bool autoCenter)
        {
            AxisY axisY = _chart.ViewXY.YAxes[0];

            double min;
            double max;
            if (_histogramViewModel.AutoScale)
            {
                min = _minBucketWithData;
                max = _maxBucketWithData;
            }
            else
            {
                min = _minBucket;
                max = _maxBucket;
            }
            double zoomFactor = Math.Pow(1.5, _histogramViewModel.YZoom);

            double rangeLength = (max - min) / zoomFactor;
            if (!autoCenter)
            {
                min = axisY.Minimum;
                max = axisY.Maximum;
            }
            double mid = min + (max - min) / 2;
            min = mid - rangeLength / 2;
            max = mid + rangeLength / 2;

            if (axisY.Minimum != min || axisY.Maximum != max)
            {
                axisY.SetRange(min, max);
            }
        }

        /// <summary>
        /// Calculates the maximum value of the x value range
        /// </summary>
        /// <returns>the calculated maximum</returns>
        private double GetRangeMaxX()
        {
            double padding = _maxCounts + (_maxCounts + 1) * 0.1;  // Pads 5% for axis line and 5% for readability
            double zoomFactor = Math.Pow(1.5, _histogramViewModel.XZoom);
            return padding / zoomFactor;
        }

        #endregion

        #region "constant line"

        /// <summary>
        /// Calculates a new string for the _constantLine object
        /// </summary>
        /// <param name="line">the constant line</param>
        /// <param name="value">the bin value</param>
        private void UpdateConstantLineText(Arction.Wpf.Charting.SeriesXY.ConstantLine line, double value)
        {
            lock (_lines)
            {
                line.Title.Text = Fenreria.Charts.UI.Properties.Resources.bin + ": " + GetBinString(GetBinValue(value)) + 
                    CultureInfo.CurrentCulture.TextInfo.ListSeparator +
                    Fenreria.Charts.UI.Properties.Resources.count + ": " + GetBinCounts(value).ToString();

            }
        }

        /// <summary>
        /// Calculates the bin that a value belongs to
        /// </summary>
        /// <param name="value">the value of a bin</param>
        /// <returns></returns>
        private int GetBinValue(double value)
        {
            return (int)Math.Round(value / _binWidth) * _binWidth;
        }

        /// <summary>
        /// Calculates the count in a bin
        /// </summary>
        /// <param name="binValue">the value of a bin</param>
        /// <returns>the count of the specified bin</returns>
        private int GetBinCounts(double binValue)
        {
            int index = (int)Math.Round((binValue - _minBucketWithData) / _binWidth);
            if (index >= 0 && index < _lines.Length)
            {
                return (int)_lines[index].BX;
            }
            return 0;
        }
        #endregion

        #region "Sample cursor events"

        /// <summary>
        /// Event Handler triggered when cursor is moved
        /// Invokes the UpdateConstantLineText method for setting the string attached to the cursor 
        /// </summary>
        /// <param name="o">the cursor</param>
        /// <param name="valueChangedEventArgs">some event argument</param>
        private void constantLine_ValueChanged(
            object o,
            ValueChangedEventArgs valueChangedEventArgs)
        {
            ConstantLine line = o as ConstantLine;
            if (line == null)
            { return; }

            UpdateConstantLineText(line, valueChangedEventArgs.NewValue);
        }

        #endregion

        /// <summary>
        /// Event Handler Triggered when the reset zoom button is clicked, resetting the zoom and pan of the chart
        /// </summary>
        /// <param name="sender">the reset button</param>
        /// <param name="e">some event arguments</param>
        private void _buttonResetZoom_Click(object sender, RoutedEventArgs e)
        {
            this._histogramViewModel.ResetPanZoom();
        }

        /// <summary>
        /// Event Handler Triggered when save button is clicked
        /// Creates a save file dialog view and asks the user to decide on a filepath and filename
        /// If a valid path and name given, attempts to save the log file to that location
        /// Informs the user in a dialog popup if the operation threw an exception
        /// </summary>
        /// <param name="sender">the save button</param>
        /// <param name="e">some event arguments</param>
        private void _buttonSave_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".csv";
            dlg.InitialDirectory = this._defaultDirectory;   // Make sure we start with the last directory used...
            dlg.Filter = Fenreria.Charts.UI.Properties.Resources.logFiles + " (.csv)|*.csv|" + Fenreria.Charts.UI.Properties.Resources.allFiles + " (*.*)|*.*";

            var result = dlg.ShowDialog();
            if (result == false || dlg.FileName == String.Empty) { return; }

            try
            {
                // Retain last directory path...
                _defaultDirectory = dlg.FileName.Substring(0, dlg.FileName.LastIndexOf(@"\"));
                Save(dlg.FileName);

            }
            catch (Exception ex)
            {
                ErrorDisplay.DisplayError(ErrorCriticality.UserInteractionRequired, ex, ErrorMessage.UnableToSave);
            }
        }

        private void Save(string filename)
        {
            TextWriter textWriter = new StreamWriter(filename);
            textWriter.WriteLine(
            Fenreria.Charts.UI.Properties.Resources.bin +
            this._listSeparator +
            Fenreria.Charts.UI.Properties.Resources.count);
            lock (_lines)
            {
                int bucket = this._minBucket;

                while (bucket < _maxBucket)
                {
                    textWriter.WriteLine(bucket.ToString() + this._listSeparator + this.GetBinCounts(bucket).ToString());
                    bucket += _binWidth;
                }
            }
            textWriter.Close();
        }

        public string VisibilityPersistenceString
        {
            get { return ChartsPrivileges.HISTOGRAM_PRIVILEGE_DOCK.ToString(); }
        }

        private Fenreria.Shared.ResultEngine.ResultChangeRouter _resultChangeRouter = new ResultChangeRouter();
        private ISupportInterfaceX _resultEngine;
        private IResultTranslator _translatorCLT;
        private IResult _histResult = null;
        private bool _histEnabled = false;
        private object _enabledLockObject = new object();
        private string _defaultDirectory;
        private string _listSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;

        #region "Charts"
        #region "Histogram Chart"

        private LightningChart _chart;

        private double _maxCounts;
        private int _binWidth;
        private int _minBucket;
        private int _maxBucket;
        private int _minBucketWithData;
        private int _maxBucketWithData;

        private SegmentLine[] _lines;

        #endregion

        #endregion

        #region "VIEWMODEL & TRANSLATOR"

        private IHistogramViewModel _histogramViewModel;
        private IPETranslator _translator;
        private TranslatedResultStateChangeRouter _translatorStateChangeRouter;
        private IResult _shift;
        private ResultChangeRouter _shiftRouter;
        private int _shiftValue;

        #endregion

        /// <summary>
        /// Handles updates to the _histogramViewModel
        /// </summary>
        private HistogramViewModelChangeRouter _histogramViewModelChangeRouter = new HistogramViewModelChangeRouter();
    }
}
