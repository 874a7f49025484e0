/*
 * Shows one beam profile, either the X/major or the Y/minor one, as an interactive chart with a
 * profile curve, an optional Gaussian fit, a top-hat level, beam-width markers, a cursor and an
 * optional caliper cursor. The constructor resolves its services from the trunk and wires a
 * BeamProfileRouter whose events drive every chart update. The router is registered with the
 * profile only while the window is visible. Router events can arrive off the UI thread, so their
 * work is posted to the dispatcher. Nothing is drawn until the chart's first AfterRendering and
 * the first profile data. X-axis zooming is clamped to the profile limits and written back to the
 * profile, with flags breaking the resulting feedback loops.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Microsoft.Win32;
using Fenreria.Interfaces.BeamProfile;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Applications;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using EvsaLix.Extensions;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.UI;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Annotations;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views;
using Arction.Wpf.Charting.Views.ViewXY;
using Fenreria.TreePattern.Interfaces;
using RangeChangedEventArgs = Arction.Wpf.Charting.Axes.RangeChangedEventArgs;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.UI;
using Point = System.Windows.Point;
using System.Windows.Threading;
using System.ComponentModel;

namespace Fenreria.BeamProfile.UI
{
    public partial class ProfileGraphDockWindow : FloatingResultContainer, IVisibilityPersistence, INotifyPropertyChanged
    {
        /// <summary>
        /// Applied by the static constructor, so it is set once, before any instance creates its
        /// chart.
        /// </summary>
        const string DEPLOYMENT_KEY = @"YOUR_LIGHTNINGCHART_DEPLOYMENT_KEY";

        private ICoreLogicTrunk _beamDisplayTrunk;
        private IBeamProfile _beamProfile;
        private BeamProfileRouter _beamProfileRouter;
        /// <summary>
        /// Used as the trunk key for the profile and written into the exported CSV header.
        /// </summary>
        string _beamProfileName = string.Empty;
        /// <summary>
        /// True only when the name equals BEAM_PROFILE_X; it picks the window Name, the header
        /// resources and the persistence suffix 1 or 2.
        /// </summary>
        private bool _isProfileXM = true;
        private LightningChart _chart;
        private PointLineSeries _profileSeries;
        private PointLineSeries _gaussSeries;
        private ConstantLine _topHatLine;
        /// <summary>
        /// The two beam-width lines are dashed vertical markers placed at centroid minus and plus
        /// half the beam width.
        /// </summary>
        private LineSeriesCursor _beamWidthLine1;
        private LineSeriesCursor _beamWidthLine2;
        /// <summary>
        /// The user cursor; _caliperCursor is the second cursor, shown only while the caliper is
        /// on.
        /// </summary>
        private LineSeriesCursor _cursor;
        private LineSeriesCursor _caliperCursor;
        /// <summary>
        /// The arrow drawn between the two cursors, labelled with their distance.
        /// </summary>
        private AnnotationXY _caliperAnnotation;
        private string _defaultDirectory;
        /// <summary>
        /// Starts equal to the default directory and is replaced after each save dialog; if it no
        /// longer exists, the dialog opens in the default directory instead.
        /// </summary>
        private string _lastSaveDirectory;
        private string _leftCursorText = "";
        private string _rightCursorText = "";
        /// <summary>
        /// Set by the first ProfileChange; UpdateAllChartItems does nothing before that.
        /// </summary>
        private bool _dataReceived;
        /// <summary>
        /// True at start and after every axis change, so the next redraw places the cursors again.
        /// </summary>
        private bool _firstData = true;
        /// <summary>
        /// Set by the one-time AfterRendering handler; axis, item and cursor updates return early
        /// until then.
        /// </summary>
        private bool _chartRendered;
        /// <summary>
        /// Suppresses the VisibleRangeChange echo while this window pushes its own zoom into the
        /// profile.
        /// </summary>
        private bool _settingProfileVisibleRange;
        /// <summary>
        /// Keeps UpdateCursorResults from re-entering while a readout is being computed.
        /// </summary>
        private bool _updatingCursor;
        /// <summary>
        /// Set around programmatic SetRange calls so xAxis_RangeChanged ignores them.
        /// </summary>
        private bool _settingRange;
        private bool _profileEnabled;
        /// <summary>
        /// Serializes the ProfileEnabled setter, which runs on thread-pool tasks.
        /// </summary>
        private object _enabledLockObject = new object();
        /// <summary>
        /// Counts redraws posted to the dispatcher but not yet run, so only the newest one draws.
        /// </summary>
        private long _updateCount = 0;

        static ProfileGraphDockWindow()
        {
            LightningChart.SetDeploymentKey(DEPLOYMENT_KEY);
        }

        /// <summary>
        /// Every lookup throws InvalidOperationException on failure, so a window is never built
        /// with missing services. InitializeComponent runs before Name is set and before
        /// CreateChart and BindText, which use the XAML elements _gridChart and the two text
        /// blocks.
        /// </summary>
        public ProfileGraphDockWindow(ICoreLogicTrunk trunk, string beamProfileName) 
        {
            // Set before any resource string is read, such as the headers and the save-dialog
            // filter.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;

            _beamProfileName = beamProfileName;
            // Any name other than BEAM_PROFILE_X is treated as the second, Y/minor profile.
            _isProfileXM = beamProfileName == BeamProfileInterfaces.BEAM_PROFILE_X.ToString();
            InitializeComponent();
            Name = _isProfileXM ? "BeamProfileGraphDockWindow1" : "BeamProfileGraphDockWindow2";
            AutoHideOpenChanged += new RoutedEventHandler(ProfileGraphDockWindow_AutoHideOpenChanged);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(ProfileGraphDockWindow_IsVisibleChanged);
            Loaded += new RoutedEventHandler(WindowLoaded);


            // The translator, manager and engine come from the beam display trunk, but the profile
            // and application info come from the outer trunk.
            _beamDisplayTrunk = trunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_TRUNK.ToString()) as ICoreLogicTrunk;
            if (_beamDisplayTrunk == null)
            {
                throw new InvalidOperationException("ProfileGraphDockWindow was unable to get the BeamDisplayTrunk from the trunk");
            }
            var resultTranslator = _beamDisplayTrunk.GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as ISupportInterfaceX;
            if (resultTranslator == null)
            {
                throw new InvalidOperationException("ProfileGraphDockWindow was unable to get the Result Translator from the BeamDisplay trunk");
            }
            var resultManager = _beamDisplayTrunk.GetInterfaceX(ResultManagerInterfaces.RESULT_MANAGER.ToString()) as Interfaces.ResultEngine.IResultManager;
            if (resultManager == null)
            {
                throw new InvalidOperationException("BeamDisplay2DDockWindow was unable to the the resultManager from the trunk");
            }
            var resultEngine = _beamDisplayTrunk.GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString()) as ISupportInterfaceX;
            if (resultEngine == null)
            {
                throw new InvalidOperationException("BeamDisplay2DDockWindow was unable to get the ResultEngine from the trunk");
            }

            // The profile name itself is the interface key, so each window binds to exactly the
            // profile it was created for.
            _beamProfile = trunk.GetInterfaceX(_beamProfileName) as IBeamProfile;
            if (_beamProfile == null)
            {
                throw new InvalidOperationException($"ProfileGraphDockWindow was unable to get {_beamProfileName} from the trunk");
            }

            // These handlers only fire after the ProfileEnabled setter registers the router with
            // the profile via AddCallback.
            _beamProfileRouter = new BeamProfileRouter();
            _beamProfileRouter.OnAxisChange += new Void_Bool(OnAxisChanged);
            _beamProfileRouter.ProfileChange += new Void_Void(_beamProfileRouter_ProfileChange);
            _beamProfileRouter.TopHatChange += new Void_Void(_beamProfileRouter_TopHatChange);
            _beamProfileRouter.ShowGaussFitChange += new Void_Bool(ShowGaussFitChanged);
            _beamProfileRouter.ShowTophatChange += new Void_Bool(_beamProfileRouter_ShowTophatChange);
            _beamProfileRouter.ShowBeamWidthChange += new Void_Bool(_beamProfileRouter_ShowBeamWidthChange);
            _beamProfileRouter.ShowCaliperChange += new Void_Bool(_beamProfileRouter_ShowCaliperChange);
            _beamProfileRouter.PowerStateChange += new Void_Object(_beamProfileRouter_PowerStateChange);
            _beamProfileRouter.LengthStateChange += new Void_Object(_beamProfileRouter_LengthStateChange);
            _beamProfileRouter.RangeChange += new Void_Object(_beamProfileRouter_RangeChange);
            _beamProfileRouter.VisibleRangeChange += new Void_Object(_beamProfileRouter_VisibleRangeChange);

            var applicationInfo = trunk.GetInterface<EvsaLix.Application.IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString());
            _defaultDirectory = applicationInfo.DataFileInfo.DefaultDirectory;
            _lastSaveDirectory = _defaultDirectory;

            CreateChart();

            // The binding source is this window, so the PropertyChanged calls in the cursor text
            // setters refresh both text blocks.
            BindText(nameof(LeftCursorText), _leftTextBlock);
            BindText(nameof(RightCursorText), _rightTextBlock);

            // Gets the translator, manager and engine resolved above, plus _detachCanvas.
            InitializeAsFloatingResultContainer(resultManager, resultEngine, resultTranslator, _detachCanvas, System.Windows.Media.Colors.Black);
        }

        /// <summary>
        /// Re-clamps both cursors when the profile limits change; the work is posted because the
        /// event may come from another thread.
        /// </summary>
        private void _beamProfileRouter_RangeChange(object sender)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                EnsureCursorInBounds(_cursor);
                EnsureCursorInBounds(_caliperCursor);
            }));
        }

        private void ProfileGraphDockWindow_AutoHideOpenChanged(object sender, RoutedEventArgs e)
        {
            UpdateProfileEnabled();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            UpdateProfileEnabled();
        }

        private void ProfileGraphDockWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateProfileEnabled();
        }

        /// <summary>
        /// Visibility is read on the calling thread, while the setter runs on a thread-pool task so
        /// the profile registration calls happen off the UI thread. Hiding the window yields false,
        /// which unregisters the router and disables the profile.
        /// </summary>
        private void UpdateProfileEnabled()
        {
            bool profileEnabled = Visibility == Visibility.Visible;
            new Task(() =>
            {
                ProfileEnabled = profileEnabled;
            }).Start();
        }

        /// <summary>
        /// Setting the current value does nothing. Enabling registers the router, enables the
        /// profile, then calls EventRefresh so the router receives the current state at once.
        /// Disabling unregisters first and then disables.
        /// </summary>
        public bool ProfileEnabled
        {
            get { return _profileEnabled; }
            set 
            {
                lock (_enabledLockObject)
                {
                    if(_profileEnabled == value)
                    {
                        return;
                    }
                    _profileEnabled = value;
                    if ( _profileEnabled )
                    {
                        if (_beamProfile.AddCallback(_beamProfileRouter) == false )
                        {
                            throw new InvalidOperationException("ProfileGraphDockWindow was unable to re-register for BeamProfile events");
                        }                    

                        _beamProfile.Enable();
                        _beamProfile.EventRefresh(_beamProfileRouter);
                    }
                    else
                    {
                        _beamProfile.RemoveCallback(_beamProfileRouter);
                        _beamProfile.Disable();
                    }                  
                }

            }
        }
        /// <summary>
        /// Built between BeginUpdate and EndUpdate with a single X and Y axis. The chart joins
        /// _gridChart only after EndUpdate. AfterRendering is the signal that lets the data-driven
        /// updates start.
        /// </summary>
        private void CreateChart()
        {
            _chart = new LightningChart();
            _chart.BeginUpdate();
            _chart.ChartName = "";
            _chart.ColorTheme = ColorTheme.LightGray;
            _chart.Title.Visible = false;

            _chart.ChartBackground.GradientFill = GradientFill.Linear;
            _chart.ChartBackground.GradientColor = System.Windows.Media.Colors.White;
            _chart.ChartBackground.Color = System.Windows.Media.Colors.White;

            var view = _chart.ViewXY;
            view.GraphBackground.Color = System.Windows.Media.Colors.LightGray;
            view.GraphBackground.GradientColor = System.Windows.Media.Colors.White;
            view.GraphBackground.GradientDirection = 270;
            view.GraphBackground.GradientFill = GradientFill.Linear;
            view.LegendBoxes[0].Visible = false;
            view.ZoomPanOptions.ZoomRectLine.Color = System.Windows.Media.Colors.Orange;
            view.ZoomPanOptions.ZoomRectLine.Pattern = (LinePattern)0x55555555;
            view.ZoomPanOptions.ZoomRectLine.Width = 2;
            // The primary button zooms a rectangle on X only and the secondary button pans
            // horizontally; both end in xAxis_RangeChanged, which clamps them.
            view.ZoomPanOptions.DevicePrimaryButtonAction = UserInteractiveDeviceButtonAction.RectangleZooming;
            view.ZoomPanOptions.DeviceSecondaryButtonAction = UserInteractiveDeviceButtonAction.Panning;
            view.ZoomPanOptions.WheelZooming = WheelZooming.Wholeview;
            view.ZoomPanOptions.PanDirection = PanDirection.Horizontal;
            view.ZoomPanOptions.RectangleZoomMode = RectangleZoomMode.XAxisOnly;
            view.AxisLayout.XAxisTitleAutoPlacement = true;
            view.AxisLayout.YAxisTitleAutoPlacement = true;
            view.AxisLayout.AutoAdjustMargins = true;

            AxisX xAxis = view.XAxes[0];
            xAxis.ValueType = AxisValueType.Number;
            xAxis.MajorGrid.Color = System.Windows.Media.Colors.DarkGray;
            xAxis.AutoFormatLabels = true;
            xAxis.Title.Color = System.Windows.Media.Colors.DarkSlateGray;
            xAxis.Title.Shadow.Style = TextShadowStyle.None;
            xAxis.RangeChanged += new AxisBase.RangeChangedEventHandler(xAxis_RangeChanged);

            AxisY yAxis = view.YAxes[0];
            yAxis.MajorGrid.Color = System.Windows.Media.Colors.DarkGray;
            // Y labels use the profile's power format, set in UpdatePowerAxis, instead of
            // automatic formatting.
            yAxis.AutoFormatLabels = false;
            yAxis.Title.AllowDragging = false;
            yAxis.Title.Color = System.Windows.Media.Colors.DarkSlateGray;
            yAxis.Title.Shadow.Style = TextShadowStyle.None;

            _profileSeries = CreateSeries(System.Windows.Media.Colors.Blue);
            _gaussSeries = CreateSeries(System.Windows.Media.Colors.Violet);
            _topHatLine = CreateTopHatLine(System.Windows.Media.Colors.RosyBrown);
            _beamWidthLine1 = CreateBeamWidthLine(System.Windows.Media.Colors.Red);
            _beamWidthLine2 = CreateBeamWidthLine(System.Windows.Media.Colors.Red);
            _cursor = CreateCursor();
            _caliperCursor = CreateCursor();
            _caliperAnnotation = CreateAnnotation();

            _chart.AfterRendering += new LightningChart.AfterRenderingEventHandler(_chart_AfterRendering);
            _chart.EndUpdate();

            _chart.SizeChanged += new SizeChangedEventHandler(_chart_SizeChanged);
            _gridChart.Children.Add(_chart);
        }

        /// <summary>
        /// Arrow annotation on the shared axes with small filled heads at both ends. It starts with
        /// empty text, and its endpoints and label are set in UpdateCursorResults_ThisThread.
        /// </summary>
        private AnnotationXY CreateAnnotation()
        {
            AnnotationXY annotation = new AnnotationXY(_chart.ViewXY, _chart.ViewXY.XAxes[0], _chart.ViewXY.YAxes[0]);
            annotation.Style = AnnotationStyle.Arrow;
            annotation.ArrowStyleBegin = ArrowStyle.FilledSmall;
            annotation.ArrowStyleEnd = ArrowStyle.FilledSmall;
            annotation.LocationCoordinateSystem = CoordinateSystem.RelativeCoordinatesToAxes;
            annotation.Sizing = AnnotationXYSizing.Automatic;
            annotation.TextStyle.Color = System.Windows.Media.Colors.Navy;
            annotation.ArrowLineStyle.Color = System.Windows.Media.Colors.Navy;
            annotation.Text = "";
            annotation.AllowDragging = true;
            annotation.Visible = true;
            annotation.Anchor.X = 1.05f;
            annotation.Anchor.Y = 1;
            annotation.AllowAnchorAdjust = false;
            _chart.ViewXY.Annotations.Add(annotation);
            return annotation;
        }

        /// <summary>
        /// Clears any bindings on the block first, then binds its Text to the named property of
        /// this window.
        /// </summary>
        private void BindText(string propertyName, System.Windows.Controls.TextBlock textBlock)
        {
            BindingOperations.ClearAllBindings(textBlock);
            Binding outputBinding = new Binding();
            outputBinding.Source = this;
            outputBinding.Path = new PropertyPath(propertyName);
            textBlock.SetBinding(System.Windows.Controls.TextBlock.TextProperty, outputBinding);
        }

        /// <summary>
        /// Both user cursors snap to points and share cursor_PositionChanged.
        /// </summary>
        private LineSeriesCursor CreateCursor()
        {
            LineSeriesCursor cursor = new LineSeriesCursor(_chart.ViewXY, _chart.ViewXY.XAxes[0]);
            _chart.ViewXY.LineSeriesCursors.Add(cursor);
            cursor.LineStyle.Color = System.Windows.Media.Colors.Navy;
            cursor.LineStyle.Width = 2;
            cursor.SnapToPoints = true;
            cursor.TrackPoint.Color1 = System.Windows.Media.Colors.DarkRed;
            cursor.PositionChanged += new LineSeriesCursor.PositionChangedEventHandler(cursor_PositionChanged);
            return cursor;
        }

        /// <summary>
        /// o is whichever cursor moved; the local name hides the _cursor field in this method. The
        /// moved cursor is clamped before the readouts are recomputed.
        /// </summary>
        private void cursor_PositionChanged(object o, PositionChangedEventArgs positionChangedEventArgs)
        {
            var _cursor = o as LineSeriesCursor;
            if (_cursor == null)
            {
                return;
            }

            EnsureCursorInBounds(_cursor);

            UpdateCursorResults();

            positionChangedEventArgs.CancelRendering = true;
        }

        /// <summary>
        /// Skipped before the first render and while a readout is running. On the dispatcher thread
        /// it runs at once, otherwise it is posted at Send priority.
        /// </summary>
        private void UpdateCursorResults()
        {
            if (!_chartRendered || _updatingCursor)
            {
                return;
            }

            if (Thread.CurrentThread == Application.Current.Dispatcher.Thread)
            {
                UpdateCursorResults_ThisThread();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
                {
                    UpdateCursorResults_ThisThread();
                }));
            }
        }

        /// <summary>
        /// With the caliper on, the left readout uses the smaller x and the right one the larger,
        /// whichever cursor is which. Example: _cursor 3.0 and caliper 1.5 give left 1.5, right 3.0
        /// and a label of 1.5. With the caliper off, only the left text changes.
        /// </summary>
        private void UpdateCursorResults_ThisThread()
        {
            _updatingCursor = true;

            double xValue = _cursor.ValueAtXAxis;

            if (_beamProfile.ShowCaliper)
            { 
                xValue = Math.Min(_cursor.ValueAtXAxis, _caliperCursor.ValueAtXAxis); 
            }
            // If solving fails, yValue stays 0 and 0 is shown.
            SolveForYAccurate(_profileSeries, xValue, out double yValue);
            LeftCursorText = yValue.ToString(_beamProfile.PowerDataFormat) + " " + _beamProfile.PowerUnits + ", " + xValue.ToString(_beamProfile.LengthDataFormat) + " " + _beamProfile.LengthUnits;

            if ( _beamProfile.ShowCaliper )
            {
                double xValue2 = Math.Max(_cursor.ValueAtXAxis, _caliperCursor.ValueAtXAxis);
                SolveForYAccurate(_profileSeries, xValue2, out double yvalue2);
                RightCursorText = yvalue2.ToString(_beamProfile.PowerDataFormat) + " " + _beamProfile.PowerUnits + ", " + xValue2.ToString(_beamProfile.LengthDataFormat) + " " + _beamProfile.LengthUnits;
                _chart.BeginUpdate();
                // The arrow runs horizontally at the left point's y, from the left x to the right
                // x.
                double caliperDistance = xValue2 - xValue;
                _caliperAnnotation.TargetAxisValues.X = xValue;
                _caliperAnnotation.TargetAxisValues.Y = yValue;
                _caliperAnnotation.LocationAxisValues.X = xValue2;
                _caliperAnnotation.LocationAxisValues.Y = yValue;
                _caliperAnnotation.Text = caliperDistance.ToString(_beamProfile.LengthDataFormat) + " " + _beamProfile.LengthUnits;

                _chart.EndUpdate();
            }

            _updatingCursor = false;
        }

        /// <summary>
        /// Asks the series for y at x and returns the midpoint of YMin and YMax, because several
        /// points can share an x; YMin 2 and YMax 4 give 3. On any exception or unsuccessful status
        /// it yields 0 and false; both callers here use only yValue.
        /// </summary>
        private bool SolveForYAccurate(PointLineSeries pointLineSeries, double xValue, out double yValue)
        {
            yValue = 0;

            try
            {
                var solveResult = pointLineSeries.SolveYValueAtXValue(xValue);
                if (solveResult.SolveStatus == LineSeriesSolveStatus.Success)
                {
                    yValue = (solveResult.YMax + solveResult.YMin) / 2;
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns without a dialog when the profile series has no points, and returns after the
        /// dialog when it is cancelled or gives an empty name. Exceptions from remembering the
        /// directory or exporting are shown as an information-level error.
        /// </summary>
        private void _buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if (_profileSeries.Points.Length == 0)
            {
                return;
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(_lastSaveDirectory);

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".csv";
            if (directoryInfo.Exists)
            {
                saveFileDialog.InitialDirectory = _lastSaveDirectory;
            }
            else
            {
                saveFileDialog.InitialDirectory = _defaultDirectory;
            }
            saveFileDialog.Filter = $"{Properties.Resources.logFiles} (.csv)|*.csv|{Properties.Resources.allFiles} (*.*)|*.*";
            if(saveFileDialog.ShowDialog() == false || saveFileDialog.FileName == string.Empty)
            {
                return; 
            }
 
            try
            {
                // Keeps the text before the last backslash as the folder. This is set before
                // exporting, so it is kept even if the export throws.
                _lastSaveDirectory = saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.LastIndexOf("\\"));
                ExportProfile(saveFileDialog.FileName);
            }
            catch (Exception exception)
            {
                ErrorDisplay.DisplayError(Interfaces.ErrorCriticality.Information, exception, Interfaces.ErrorMessage.UnableToSave);
            }
        }

        /// <summary>
        /// Writes a header row with the date, time and profile name, then a column row with the
        /// units, then one X and Y row per profile point. The separator is the current culture's
        /// list separator, and the numbers use the current culture's default formatting.
        /// </summary>
        private void ExportProfile(string fileName)
        {
            string timeFormat = GetTimeFormat();
            string listSeparator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
            DateTime dateTime = DateTime.Now;
            TextWriter textWriter = new StreamWriter(fileName);
            textWriter.WriteLine("Date/Time" + listSeparator + dateTime.ToShortDateString() + listSeparator + dateTime.ToString(timeFormat) + listSeparator + _beamProfileName);
            textWriter.WriteLine("Distance (" + _beamProfile.LengthUnits + ")" + listSeparator + "Intensity (" + _beamProfile.PowerUnits + ")");
            for (int i = 0; i < _profileSeries.Points.Length; i++)
            {
                var point = _profileSeries.Points[i];
                textWriter.WriteLine(point.X.ToString() + listSeparator + point.Y.ToString());
            }
            textWriter.Close();
        }

        /// <summary>
        /// Uses the culture's time separator; with ':' this gives HH:mm:ss.fff, e.g. 14:03:07.250.
        /// </summary>
        private string GetTimeFormat()
        {
            string timeSeparator = DateTimeFormatInfo.CurrentInfo.TimeSeparator;
            return "HH" + timeSeparator + "mm" + timeSeparator + "ss.fff";
        }

        /// <summary>
        /// Profile and Gauss series share the single X and Y axis, and users cannot interact with
        /// them.
        /// </summary>
        private PointLineSeries CreateSeries(System.Windows.Media.Color color)
        {
            PointLineSeries series = new PointLineSeries(_chart.ViewXY, _chart.ViewXY.XAxes[0], _chart.ViewXY.YAxes[0]);
            series.LineStyle.Color = color;
            series.LineStyle.AntiAliasing = LineAntialias.None;
            series.LineStyle.Width = 2;
            series.AllowUserInteraction = false;
            _chart.ViewXY.PointLineSeries.Add(series);
            return series;
        }

        /// <summary>
        /// Horizontal line at the top-hat clip level, drawn in front of the series.
        /// </summary>
        private ConstantLine CreateTopHatLine(System.Windows.Media.Color color)
        {
            ConstantLine line = new ConstantLine(_chart.ViewXY, _chart.ViewXY.XAxes[0], _chart.ViewXY.YAxes[0]);
            line.LineStyle.Color = color;
            line.Behind = false;
            line.LineStyle.Width = 2;
            line.AllowUserInteraction = false;
            _chart.ViewXY.ConstantLines.Add(line);
            return line;
        }

        /// <summary>
        /// Beam-width markers are cursors used only as fixed vertical lines, with no dragging,
        /// snapping or interaction.
        /// </summary>
        private LineSeriesCursor CreateBeamWidthLine(System.Windows.Media.Color color)
        {
            LineSeriesCursor line = new LineSeriesCursor(_chart.ViewXY, _chart.ViewXY.XAxes[0]);
            line.Style = CursorStyle.Line;
            line.LineStyle.Pattern = LinePattern.Dashed;
            line.LineStyle.Color = color;
            line.LineStyle.Width = 2;
            line.AllowDragging = false;
            line.SnapToPoints = false;
            line.AllowUserInteraction = false;
            _chart.ViewXY.LineSeriesCursors.Add(line);
            return line;
        }

        /// <summary>
        /// Unsubscribes itself so this runs only once. It then applies the data and axis state that
        /// the earlier events skipped because the chart had not rendered.
        /// </summary>
        private void _chart_AfterRendering(object sender, AfterRenderingEventArgs afterRenderingEventArgs)
        {
            _chart.AfterRendering -= new LightningChart.AfterRenderingEventHandler(_chart_AfterRendering);
            _chartRendered = true;
            UpdateAllChartItems();
            UpdatePowerAxis();
            UpdateLengthAxis();
        }

        private void _chart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCursorResults();
        }

        private void _beamProfileRouter_PowerStateChange(object sender)
        {
            UpdatePowerAxis();
            UpdateAllChartItems();
        }

        /// <summary>
        /// Applies the Y title, format and range from the profile on the dispatcher. When called on
        /// the UI thread, the readout refresh below runs before this queued axis change.
        /// </summary>
        private void UpdatePowerAxis()
        {
            if (!_chartRendered)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _chart.BeginUpdate();
                _chart.ViewXY.YAxes[0].Title.Text = _beamProfile.PowerUnits;
                _chart.ViewXY.YAxes[0].LabelsNumberFormat = _beamProfile.PowerDataFormat;
                _chart.ViewXY.YAxes[0].Maximum = _beamProfile.MaxY;
                _chart.ViewXY.YAxes[0].Minimum = _beamProfile.MinY;
                _chart.EndUpdate();
            }));
            UpdateCursorResults();
        }

        private void _beamProfileRouter_LengthStateChange(object sender)
        {
            UpdateLengthAxis();
            UpdateAllChartItems();
        }

        /// <summary>
        /// Applies the X title and format, takes the X range from the profile's visible range, and
        /// re-clamps both cursors, all in one chart update.
        /// </summary>
        private void UpdateLengthAxis()
        {
            if (!_chartRendered)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _chart.BeginUpdate();
                _chart.ViewXY.XAxes[0].Title.Text = _beamProfile.LengthUnits;
                _chart.ViewXY.XAxes[0].LabelsNumberFormat = _beamProfile.LengthDataFormat;
                UpdateRangeX();
                EnsureCursorInBounds(_cursor);
                EnsureCursorInBounds(_caliperCursor);
                _chart.EndUpdate();
            }));
        }

        /// <summary>
        /// Keeps the cursor inside the full profile limits, with a margin of 1% of VisibleRange.
        /// Example: MinX 0, MaxX 10 and VisibleRange 5 allow 0.05 to 9.95, so a cursor at 10 moves
        /// to 9.95.
        /// </summary>
        private void EnsureCursorInBounds(LineSeriesCursor cursor)
        {
            double cursorValue = cursor.ValueAtXAxis;
            double minValue = _beamProfile.MinX + _beamProfile.VisibleRange / 100.0;
            double maxValue = _beamProfile.MaxX - _beamProfile.VisibleRange / 100.0;

            if (cursorValue < minValue)
            {
                cursor.ValueAtXAxis = minValue;
            }
            else if (cursorValue > maxValue)
            {
                cursor.ValueAtXAxis = maxValue;
            }
        }

        /// <summary>
        /// Changes the header and re-arms cursor placement for the next redraw.
        /// </summary>
        private void OnAxisChanged(bool onAxis)
        {
            UpdateHeader(onAxis);
            _firstData = true;
        }

        private void _beamProfileRouter_ProfileChange()
        {
            _dataReceived = true;

            UpdateAllChartItems();
        }

        /// <summary>
        /// Builds the point arrays on the calling thread, then posts the redraw. The counter
        /// coalesces bursts: three posts raise it to 3, the first two runs see 2 and 1 and return,
        /// and the last sees 0 and draws its own arrays. The Gauss series is replaced only while
        /// the fit is shown, and the beam-width lines are updated only while they are shown.
        /// </summary>
        private void UpdateAllChartItems()
        {
            if(!_chartRendered || !_dataReceived)
            {
                return;
            }

            SeriesPoint[] profilePoints = BuildSeriesPoints(_beamProfile.ProfileData);
            SeriesPoint[] gaussPoints = null;
            if (_beamProfile.ShowGaussFit)
            {
                gaussPoints = BuildSeriesPoints(_beamProfile.GaussData);
            }

            Interlocked.Increment(ref _updateCount);
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                Interlocked.Decrement(ref _updateCount);

                if (_updateCount > 0)
                {
                    //there are pending updates,
                    //skip this one
                    return;
                }

                _chart.BeginUpdate();
                _profileSeries.Points = profilePoints;
                if (_beamProfile.ShowGaussFit)
                {
                    _gaussSeries.Points = gaussPoints;
                }
                UpdateTopHat();
                if ( _firstData )
                {
                    InitializeCursors();
                    _firstData = false;
                }    
                // Runs directly here, since this lambda is on the dispatcher thread.
                UpdateCursorResults();

                if (_beamProfile.ShowBeamWidth)
                {
                    UpdateBeamWidth();
                }
                _chart.EndUpdate();
            }));
        }

        /// <summary>
        /// Places the cursors 7/16 in from each end of the current X range; for a range of 0 to 16
        /// they land at 7 and 9, symmetric about the centre.
        /// </summary>
        private void InitializeCursors()
        {
            double temp = (_chart.ViewXY.XAxes[0].Maximum - _chart.ViewXY.XAxes[0].Minimum) / 16;
            _cursor.ValueAtXAxis = _chart.ViewXY.XAxes[0].Minimum + temp * 7;
            _caliperCursor.ValueAtXAxis = _chart.ViewXY.XAxes[0].Maximum - temp * 7;
        }

        /// <summary>
        /// Example: centroid 5 and width 2 put the lines at 4 and 6.
        /// </summary>
        private void UpdateBeamWidth()
        {
            var width = _beamProfile.BeamCentroid - _beamProfile.BeamWidth / 2;
            var width2 = _beamProfile.BeamCentroid + _beamProfile.BeamWidth / 2;
            _beamWidthLine1.ValueAtXAxis = width;
            _beamWidthLine2.ValueAtXAxis = width2;
        }

        /// <summary>
        /// Clamps user zoom and pan to the profile limits. The width is kept as the smaller of the
        /// requested span and the full profile span, then shifted inside the limits. Example: with
        /// limits 0 to 10, a request of -2 to 3 becomes 0 to 5, and -1 to 12 becomes 0 to 10. The
        /// resulting axis range is then pushed into the profile.
        /// </summary>
        private void xAxis_RangeChanged(object sender, RangeChangedEventArgs rangeChangedEventArgs)
        {
            if (!_chartRendered || _settingRange)
            {
                return;
            }

            //enforce hard limits on profile x-axis
            var newMin = rangeChangedEventArgs.NewMin;
            var newMax = rangeChangedEventArgs.NewMax;

            var profileMax = _beamProfile.MaxX;
            var profileMin = _beamProfile.MinX;
            bool updateRange = false;

            double range = Math.Min(newMax - newMin, profileMax - profileMin);
            if ( newMin < profileMin )
            {
                newMin = profileMin;
                newMax = newMin + range;
                updateRange = true; //recursive call, so need to modify range outside of resulting callback
            }
            if ( newMax > profileMax )
            {
                newMax = profileMax;
                newMin = newMax - range;
                updateRange = true;
            }

            if (updateRange)
            {
                _settingRange = true;
                rangeChangedEventArgs.Axis.SetRange(newMin, newMax);
                _settingRange = false;
            }

            // The flag makes _beamProfileRouter_VisibleRangeChange ignore the event this call
            // causes.
            _settingProfileVisibleRange = true;
            _beamProfile.SetVisibleMinMaxX(_chart.ViewXY.XAxes[0].Minimum, _chart.ViewXY.XAxes[0].Maximum);
            _settingProfileVisibleRange = false;
        }

        /// <summary>
        /// Ignores changes this window caused itself; otherwise it updates both axes on the main
        /// thread without awaiting the task.
        /// </summary>
        private void _beamProfileRouter_VisibleRangeChange(object sender)
        {
            if (_settingProfileVisibleRange)
            {
                return;
            }

            UserInterfaceTask.OnMain.InvokeAsync(new Action(() =>
            {
                UpdateRangeX();
                UpdateRangeY();
            })).Forget();
        }

        /// <summary>
        /// SetRange runs only when a bound differs by more than Double.Epsilon, and the flag keeps
        /// xAxis_RangeChanged from clamping the range and pushing it back.
        /// </summary>
        private void UpdateRangeX()
        {
            var axis = _chart.ViewXY.XAxes[0];

            double minX = _beamProfile.VisibleMinX;
            double maxX = _beamProfile.VisibleMaxX;

            if (Math.Abs(axis.Minimum - minX) > Double.Epsilon || Math.Abs(axis.Maximum - maxX) > Double.Epsilon)
            {
                _settingRange = true;
                axis.SetRange(minX, maxX);
                _settingRange = false;
            }
        }

        /// <summary>
        /// Same guarded update for Y; only the X axis has a RangeChanged handler here.
        /// </summary>
        private void UpdateRangeY()
        {
            double maxY = _beamProfile.MaxY;
            double minY = _beamProfile.MinY;

            var axis = _chart.ViewXY.YAxes[0];

            if (Math.Abs(axis.Minimum - minY) > Double.Epsilon || Math.Abs(axis.Maximum - maxY) > Double.Epsilon)
            {
                _settingRange = true;                
                axis.SetRange(minY, maxY);
                _settingRange = false;
            }
        }

        /// <summary>
        /// A null input gives an empty array, which clears the series; otherwise X and Y are copied
        /// point by point.
        /// </summary>
        private SeriesPoint[] BuildSeriesPoints(Point[] data)
        {
            int numPoints = 0;
            if (data != null)
            {
                numPoints = data.Length;
            }
            var hPoints = new SeriesPoint[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                hPoints[i].X = data[i].X;
                hPoints[i].Y = data[i].Y;
            }

            return hPoints;
        }

        private void _beamProfileRouter_TopHatChange()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                UpdateTopHat();
            }));
        }

        /// <summary>
        /// Touches the chart, so callers run it on the dispatcher thread.
        /// </summary>
        private void UpdateTopHat()
        {
            double topHatClip = _beamProfile.TophatClip;
            _topHatLine.Value = topHatClip;
        }    

        /// <summary>
        /// Only toggles visibility; the Gauss points themselves are refreshed by
        /// UpdateAllChartItems while the fit is shown.
        /// </summary>
        private void ShowGaussFitChanged(bool showGaussFit)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _gaussSeries.Visible = showGaussFit;
            }));

        }

        private void _beamProfileRouter_ShowTophatChange(bool showTopHat)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _topHatLine.Visible = showTopHat;
            }));

        }

        private void _beamProfileRouter_ShowBeamWidthChange(bool showBeamWidth)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                _beamWidthLine1.Visible = showBeamWidth;
                _beamWidthLine2.Visible = showBeamWidth;
            }));

        }

        /// <summary>
        /// If both cursors coincide, the caliper is moved a tenth of VisibleRange to the right, or
        /// to the left if that would not stay below VisibleMaxX. Example: with VisibleRange 2 and
        /// VisibleMaxX 10, a cursor at 9.5 gives 9.7, and one at 9.9 gives 9.7 as well. Showing the
        /// right text block also switches the left prefix between Cursor and Left Cursor.
        /// </summary>
        private void _beamProfileRouter_ShowCaliperChange(bool showCaliper)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                if ( _caliperCursor.ValueAtXAxis == _cursor.ValueAtXAxis )
                {
                    double tempPos = _cursor.ValueAtXAxis + _beamProfile.VisibleRange / 10;
                    if ( tempPos < _beamProfile.VisibleMaxX)
                    {
                        _caliperCursor.ValueAtXAxis = tempPos;
                    }
                    else
                    {
                        _caliperCursor.ValueAtXAxis = _cursor.ValueAtXAxis - _beamProfile.VisibleRange / 10;
                    }
                }
                _caliperCursor.Visible = showCaliper;
                _caliperAnnotation.Visible = showCaliper;
                if (showCaliper)
                {
                    _rightTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    _rightTextBlock.Visibility = Visibility.Collapsed;
                }
                // Clears the backing text so the next readout's setter sees a change and raises
                // PropertyChanged, which refreshes the prefix even when the numbers are unchanged.
                _leftCursorText = "";
                UpdateCursorResults();
            }));
        }

        /// <summary>
        /// The X profile shows the X header on axis and the Major header off axis; the other
        /// profile shows Y or Minor.
        /// </summary>
        private void UpdateHeader(bool onAxis)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                if (_isProfileXM)
                {
                    Header = onAxis ? Properties.Resources.beamProfileXHeader : Properties.Resources.beamProfileMajorHeader;
                }
                else
                {
                    Header = onAxis ? Properties.Resources.beamProfileYHeader : Properties.Resources.beamProfileMinorHeader;
                }
            }));
        }

        /// <summary>
        /// The graph privilege name followed by 1 for the X/major window or 2 for the other.
        /// </summary>
        public string VisibilityPersistenceString {
            get 
            {
                int number = _isProfileXM ? 1 : 2;
                return BeamProfilePrivileges.BEAM_PROFILE_GRAPH_PRIVILEGE.ToString() + number.ToString(); 
            } 
        }

        #region Binding

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// The prefix depends on whether the right text block is visible, while the setter compares
        /// only the bare text.
        /// </summary>
        public string LeftCursorText 
        { 
            get 
            {
                if ( _rightTextBlock.IsVisible )
                {
                    return "Left Cursor: " + _leftCursorText;
                }
                else
                {
                    return "Cursor: " + _leftCursorText;
                }
            } 
            set 
            {
                if (_leftCursorText == value)
                    return;

                _leftCursorText = value;
                OnPropertyChanged(nameof(LeftCursorText));
            }
        }
        /// <summary>
        /// The setter's equality check is on the bare text without the prefix.
        /// </summary>
        public string RightCursorText
        {
            get { return "Right Cursor: " + _rightCursorText; }
            set
            {
                if (_rightCursorText == value)
                    return;

                _rightCursorText = value;
                OnPropertyChanged(nameof(RightCursorText));
            }
        }
        #endregion
    }
}
