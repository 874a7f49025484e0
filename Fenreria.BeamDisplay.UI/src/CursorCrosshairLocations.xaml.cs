/*
 * Shows the power value under the beam display's cursor and crosshair, plus a tooltip with x, y
 * and z readouts for each. The constructor that takes a trunk resolves the display model, the
 * translators, the cursor and the crosshair on a worker thread. It then subscribes to their
 * position and tracking events and registers the control as a frame computer. Position events
 * arrive in normalized coordinates, are scaled by the last frame's width and height, and are
 * turned into text on the UI thread. ComputeFrame replays both current centers with _internalCall
 * set, so pixel values refresh on every frame without popping tooltips.
 */
namespace Fenreria.BeamDisplay.UI
{
    using EvsaLix.Extensions;
    using EvsaLix.Results;
    using EvsaLix.Results.Translation;
    using Fenreria.Interfaces.BeamDisplay;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Shared;
    using Fenreria.Shared.Routers.Result_Engine;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Threading;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Shapes;
    using Point = System.Windows.Point;

    /// <summary>
    /// Interaction logic for CursorCrosshairLocations.xaml
    /// </summary>
    public partial class CursorCrosshairLocations : IFrameComputer, IUniqueKey
    {
        /// <summary>
        /// Per-instance GUID returned by UniqueKey, so every control instance has its own key.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        /// <summary>
        /// Closes both tooltips when it fires; the update paths set it to 3000 ms when they pop a
        /// tooltip open, so the 1000 ms set here applies only until then.
        /// </summary>
        private System.Timers.Timer _disableToolTipTimer =
            new System.Timers.Timer(1000);

        private ICoreLogicTrunk _beamDisplayTrunk;
        /// <summary>
        /// Shared by the x and y readouts; filled from the x translator's DefaultFormat on the
        /// worker thread.
        /// </summary>
        private string _coordFormat = string.Empty;
        private ICrosshair _crosshair;
        /// <summary>
        /// Cached crosshair tracking mode; only a MANUAL value lets a crosshair move pop its
        /// tooltip open.
        /// </summary>
        private CrosshairTracking _crosshairTracking;
        private ICursor _cursor;
        private IBeamDisplay2D _beamDisplay2DModel;
        /// <summary>
        /// True only inside ComputeFrame's dispatcher callback; it makes the position handlers skip
        /// scaling and skip opening tooltips.
        /// </summary>
        private bool _internalCall;
        /// <summary>
        /// Size of the last frame received, used to map normalized positions to pixels; both stay
        /// zero until ReceiveFrame runs.
        /// </summary>
        private int _width, _height;
        private IPETranslator _zConverter;
        private ITranslateResults _xCoordConverter;
        private ITranslateResults _yCoordConverter;

        #region Construction

        /// <summary>
        /// Without a trunk no translators or events are wired, so the translator, cursor and
        /// crosshair fields stay null.
        /// </summary>
        public CursorCrosshairLocations()
        {
            SetCulture();
            InitializeComponent();
        }

        public CursorCrosshairLocations(ICoreLogicTrunk beamDisplayTrunk)
        {
            // The culture is set before InitializeComponent so that any resource strings read
            // while the XAML loads use it.
            SetCulture();
            InitializeComponent();
            _beamDisplayTrunk = beamDisplayTrunk;

            // Interface lookup and event wiring run off the UI thread; any of the exceptions below
            // are raised on this worker thread, not in the constructor.
            var worker = new Thread(() =>
            {
                _beamDisplay2DModel = beamDisplayTrunk
                    .GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) 
                        as IBeamDisplay2D;

                var resultTranslator = beamDisplayTrunk
                    .GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString())
                        as ISupportInterfaceX;

                if (resultTranslator == null)
                {
                    throw new InvalidOperationException(
                        "CursorCrosshairLocations was unable to get the ResultTranslator from the BeamDisplayTrunk");
                }

                _zConverter = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.FLUENCE_TRANSLATOR.ToString())
                                      as IPETranslator;

                if (_zConverter == null)
                {
                    throw new InvalidOperationException(
                        "CursorCrosshairLocations was unable to get the FluenceTranslator from the ResultTranslator");
                }

                // The energy multiplier is switched on for the fluence translator that produces
                // every z value shown here.
                _zConverter.ApplyEnergyMultiplier = true;

                _xCoordConverter = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.XCOORD_TRANSLATOR.ToString())
                                      as ITranslateResults;
                
                if (_xCoordConverter == null)
                {
                    throw new InvalidOperationException(
                        "CursorCrosshairLocations was unable to get the XCoordTranslator from the ResultTranslator");
                }
                // The x translator's format is reused for y as well, so both coordinates show with
                // the same precision.
                _coordFormat = _xCoordConverter.DefaultFormat;


                _yCoordConverter = resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.YCOORD_TRANSLATOR.ToString())
                                      as ITranslateResults;
                if (_yCoordConverter == null)
                {
                    throw new InvalidOperationException(
                        "CursorCrosshairLocations was unable to get the YCoordTranslator from the ResultTranslator");
                }

                var resultEngine = beamDisplayTrunk
                    .GetInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString()) as ISupportGetInterfaceX;

                if (resultEngine == null)
                {
                    throw new InvalidOperationException(
                        "CursorCrosshairLocations was unable to get the ResultEngine from the BeamDisplayTrunk");
                }

                var crosshairChanged = new CrosshairChangeRouter();

                _crosshair = resultEngine.GetInterfaceX(ResultEngineInterfaces.CROSSHAIR.ToString()) as ICrosshair;

                // Each router is registered with its source before its events are hooked, and a
                // false result from AddCallback aborts the setup.
                if (!_crosshair.AddCallback(crosshairChanged))
                {
                    throw new InvalidOperationException(
                        "CursorCrosshairLocations was unable to register for Crosshair change events");
                }

                crosshairChanged.CrosshairPositionChange += this.CrosshairCenterChanged;
                crosshairChanged.CrosshairTrackingChange += this.CrosshairTrackingChanged;

                // EventRefresh is called only after both handlers are attached, so whatever it
                // raises reaches them.
                _crosshair.EventRefresh(crosshairChanged);


                var cursorChanged = new CursorChangeRouter();

                _cursor = resultEngine.GetInterfaceX(ResultEngineInterfaces.CURSOR.ToString()) as ICursor;

                if (!_cursor.AddCallback(cursorChanged))
                {
                    throw new InvalidOperationException(
                        "CursorCrosshairLocations was unable to register for Cursor change events");
                }

                cursorChanged.CursorPositionChange += CursorPositionChanged;
                cursorChanged.CursorTrackingChange += CursorTrackingChanged;

                _cursor.EventRefresh(cursorChanged);

                var dataSourceTrunk = beamDisplayTrunk.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
                var frameComputingManager = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers;
                // Registering as a frame computer is the last step, so ReceiveFrame and
                // ComputeFrame only start arriving once both sources are wired.
                frameComputingManager.AddFrameComputer(this);
            });

            worker.Start();

            // The timer handler is attached on the constructing thread while the worker may still
            // be running; it only touches the tooltips.
            _disableToolTipTimer.Elapsed += this.DisableToolTipTimerElapsed;
        }

        /// <summary>
        /// Closes both tooltips immediately, without waiting for the timer.
        /// </summary>
        public void CloseAllToolTips()
        {
            ((_cursorLocation.ToolTip as DevComponents.WpfRibbon.SuperToolTip)).IsOpen = false;
            ((_crossHairLocation.ToolTip as DevComponents.WpfRibbon.SuperToolTip)).IsOpen = false;
        }

        private void SetCulture()
        {
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
        }

        #endregion

        /// <summary>
        /// Invoke at Send priority runs synchronously on the UI thread, so _crosshairTracking is up
        /// to date before this handler returns.
        /// </summary>
        private void CrosshairTrackingChanged(object sender)
        {
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
                    () =>
                    {
                        _crosshairTracking = _crosshair.Tracking;
                        // The label and its icon are collapsed together whenever tracking is
                        // Disabled; every other mode shows them.
                        _crossHairLocation.Visibility = _crosshairTracking != CrosshairTracking.Disabled ?
                                                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        _crossHairImage.Visibility = _crossHairLocation.Visibility;
                    }));
            }
        }

        /// <summary>
        /// External events carry normalized coordinates; internal calls from ComputeFrame pass the
        /// point through unscaled.
        /// </summary>
        private void CrosshairCenterChanged(Point p)
        {
            if (_internalCall)
            {
                this.UpdateCrosshairInfo(p);
                return;
            }

            // For example, p = (0.5, 0.25) on a 640 x 480 frame gives (320, 120).
            var center = new Point(p.X * _width, p.Y * _height);

            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(
                    () =>
                    {
                        this.UpdateCrosshairInfo(center);
                    }));
            }
        }

        /// <summary>
        /// Math.Round uses banker's rounding, so 2.5 reads pixel 2 and 3.5 reads pixel 4.
        /// </summary>
        private double GetPower(double x, double y)
        {
            return _beamDisplay2DModel.GetPixelValue((int)Math.Round(x), (int)Math.Round(y));
        }
        /// <summary>
        /// The pixel is read before the UI delegate, and x, y and power are captured so the label
        /// and the tooltip show the same sample.
        /// </summary>
        private void UpdateCrosshairInfo(Point center)
        {
            double x = center.X, y = center.Y;
            var power = GetPower( x, y);
            UserInterfaceTask.OnMain.Invoke(() =>
                                                {
                                                    // Label text is a leading space, the translated
                                                    // value in the translator's default format, a space
                                                    // and the units.
                                                    _crossHairLocation.Text = " "
                                                        + _zConverter.Translate(power)
                                                        .ToString(_zConverter.DefaultFormat)
                                                        + " "
                                                        + _zConverter.Units;
                                                    // A tooltip pops up only for a real crosshair move
                                                    // made while the mouse is over an Image and tracking
                                                    // is MANUAL.
                                                    if (!_internalCall)
                                                    {
                                                        if (System.Windows.Input.Mouse.DirectlyOver is System.Windows.Controls.Image
                                                            &&
                                                            this._crosshairTracking == CrosshairTracking.MANUAL)
                                                        {
                                                            (_crossHairLocation.ToolTip as DevComponents.WpfRibbon.SuperToolTip).IsOpen = false;

                                                            (_crossHairLocation.ToolTip as DevComponents.WpfRibbon.SuperToolTip).IsOpen = true;
                                                            // Closing and reopening the tooltip forces it to
                                                            // show again, and the timer closes it after 3000 ms.
                                                            _disableToolTipTimer.Enabled = true;
                                                            _disableToolTipTimer.Interval = 3000;
                                                        }
                                                    }
                                                    // Tooltip text is rebuilt only while the tooltip is
                                                    // open; CrossHairTipOpened fills it when it opens.
                                                    if ((_crossHairLocation.ToolTip as DevComponents.WpfRibbon.SuperToolTip).IsOpen)
                                                    {
                                                        UpdateCrosshairText(x, y, power);
                                                    }
                                                });
        }

        /// <summary>
        /// The angle argument is not used; only the position matters here.
        /// </summary>
        private void CursorPositionChanged(Point p, double angle)
        {
            if (_internalCall)
            {
                UpdateCursorInfo(p);
                return;
            }

            // Same scaling as the crosshair: normalized (0.1, 0.5) on a 200 x 100 frame becomes
            // (20, 50).
            p = new Point(p.X * _width, p.Y * _height);

            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(
                                                                                                                  () =>
                                                                                                                  {
                                                                                                                      this.UpdateCursorInfo(p);
                                                                                                                  }));
            }
        }
        /// <summary>
        /// Works like UpdateCrosshairInfo, but the tooltip pops up only when the mouse is directly
        /// over one of the two named cursor lines.
        /// </summary>
        private void UpdateCursorInfo(Point p)
        {
            double x = p.X, y = p.Y;
            var power = GetPower(x, y);
            UserInterfaceTask.OnMain.Invoke(() =>
                                                {
                                                    _cursorLocation.Text = " " +
                                                        _zConverter.Translate(power)
                                                        .ToString(_zConverter.DefaultFormat)
                                                        + " "
                                                        + _zConverter.Units;
                                                    // Hovering is matched by element name, so renaming
                                                    // _minorCursorLine or _majorCursorLine in XAML stops
                                                    // the pop-up.
                                                    if (!_internalCall && Mouse.DirectlyOver is Line)
                                                    {
                                                        var name = ((Line)Mouse.DirectlyOver).Name;
                                                        if (name == "_minorCursorLine" ||
                                                            name == "_majorCursorLine")
                                                        {
                                                            (_cursorLocation.ToolTip as DevComponents.WpfRibbon.SuperToolTip).IsOpen = false;
                                                            (_cursorLocation.ToolTip as DevComponents.WpfRibbon.SuperToolTip).IsOpen = true;
                                                            _disableToolTipTimer.Enabled = true;
                                                            _disableToolTipTimer.Interval = 3000;
                                                        }
                                                    }

                                                    if ((_cursorLocation.ToolTip as DevComponents.WpfRibbon.SuperToolTip).IsOpen)
                                                    {
                                                        UpdateCursorText(x, y, power);
                                                    }
                                                });
        }

        /// <summary>
        /// The sender must be an ICrosshair; anything else throws InvalidCastException before the
        /// UI is touched.
        /// </summary>
        private void CursorTrackingChanged(object sender)
        {
            var tracker = sender as ICrosshair;
            if (tracker == null)
                throw new InvalidCastException("Expecting an ICrosshair here");

            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(
                    () =>
                    {
                        // Visibility follows the sender's Tracking value read inside the UI call;
                        // the cursor icon mirrors the label.
                        _cursorLocation.Visibility = tracker.Tracking != CrosshairTracking.Disabled ?
                                                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                        _cursorImage.Visibility = _cursorLocation.Visibility;
                    }));
            }
        }

        /// <summary>
        /// Builds three lines, x, y and z, each ending in a line break, with units after each
        /// value.
        /// </summary>
        private void UpdateCrosshairText(double x, double y,
                                         double power)
        {
            _crossHairTipText.Text =
                "x: " +
                _xCoordConverter.Translate(x)
                .ToString(_coordFormat) + " " + _xCoordConverter.Units +
                "\ny: " +
                _yCoordConverter.Translate(y)
                .ToString(_coordFormat) + " " + _yCoordConverter.Units +
                "\nz: " +
                _zConverter.Translate(power)
                .ToString(_zConverter.DefaultFormat) + " " +
                _zConverter.Units + "\n";
        }

        /// <summary>
        /// Same layout as UpdateCrosshairText, written into the cursor tooltip instead.
        /// </summary>
        private void UpdateCursorText(double x, double y,
                                      double power)
        {
            _cursorTipText.Text =
                "x: " +
                _xCoordConverter.Translate(x)
                .ToString(_coordFormat) + " " + _xCoordConverter.Units +
                "\ny: " +
                _yCoordConverter.Translate(y)
                .ToString(_coordFormat) + " " + _yCoordConverter.Units +
                "\nz: " +
                _zConverter.Translate(power)
                .ToString(_zConverter.DefaultFormat) + " " +
                _zConverter.Units + "\n";
        }

        /// <summary>
        /// Runs on a timer thread; disabling first makes each arm fire once, and the tooltips are
        /// closed through the control's Dispatcher.
        /// </summary>
        private void DisableToolTipTimerElapsed(
            object sender, 
            System.Timers.ElapsedEventArgs e)
        {
            _disableToolTipTimer.Enabled = false;
            this.Dispatcher.BeginInvoke(new ThreadStart(
                () =>
                {
                    (_cursorLocation.ToolTip as DevComponents.WpfRibbon.SuperToolTip).IsOpen = false;
                    (_crossHairLocation.ToolTip as DevComponents.WpfRibbon.SuperToolTip).IsOpen = false;
                }));
        }

        /// <summary>
        /// Fills the tooltip from the cursor's current center when it opens, without any scaling.
        /// </summary>
        private void CursorTipOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            double x = _cursor.Center.X, y = _cursor.Center.Y;
            var power = GetPower(x, y);
            UpdateCursorText(x, y, power);
        }

        /// <summary>
        /// Crosshair counterpart of CursorTipOpened, reading _crosshair.Center.
        /// </summary>
        private void CrossHairTipOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            double x = _crosshair.Center.X, y = _crosshair.Center.Y;
            var power = GetPower(x, y);
            UpdateCrosshairText(x, y, power);
        }
        #region IFrameComputer Members

        /// <summary>
        /// Reported to the frame computer manager as DISPLAY priority.
        /// </summary>
        public FrameComputingPriority ComputingPriority
        {
            get { return FrameComputingPriority.DISPLAY; }
        }

        /// <summary>
        /// Only the frame's dimensions are kept; they feed the scaling of the next position events.
        /// </summary>
        public void ReceiveFrame(Fenreria.Interfaces.IFrame frame)
        {
            if (frame.Height != _height ||
                frame.Width != _width)
            {
                _height = frame.Height;
                _width = frame.Width;
            }
        }

        /// <summary>
        /// Queued at Render priority; the flag is set and cleared on the UI thread around both
        /// replays, so it applies only to those calls.
        /// </summary>
        public void ComputeFrame()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render,
                                        new ThreadStart(
                                            () =>
                                            {
                                                _internalCall = true;
                                                // An angle of 0 is passed because
                                                // CursorPositionChanged ignores it.
                                                this.CursorPositionChanged(_cursor.Center, 0);
                                                this.CrosshairCenterChanged(_crosshair.Center);
                                                _internalCall = false;
                                            }));
        }

        #endregion

        #region IUniqueKey Members

        /// <summary>
        /// Returns the GUID generated when this instance was created.
        /// </summary>
        public string UniqueKey
        {
            get { return _uniqueKey; }
        }

        #endregion
    }
}
