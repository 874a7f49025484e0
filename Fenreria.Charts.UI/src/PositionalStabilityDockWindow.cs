/*
 * Shows a positional stability map as a zoomable, pannable bitmap, with an ellipse aperture drawn
 * from the stability results, a pixel grid overlay at high zoom, a palette legend, numeric result
 * labels and a pixel-value tooltip. The constructor's Init call fetches every service from the
 * trunk and throws InvalidOperationException if any is missing, then registers routers that turn
 * service callbacks into events. Window visibility sets the service's Enabled flag, and the
 * enable-change notification attaches or detaches the result, image, palette, pan and zoom
 * handlers. Those handlers may run off the UI thread, so they marshal onto it through the
 * Dispatcher or UserInterfaceTask.OnMain. The results handler stores the aperture centre, angle
 * and sizes in fields that UpdateElements reads on each redraw, while the zoom scale and pan
 * translation drive the image transforms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EvsaLix.Extensions;
using EvsaLix.Results.Translation;
using DevComponents.WpfDock;
using DevComponents.WpfRibbon;
using Microsoft.Win32;
using Fenreria.Charts.UI.Properties;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PositionalStability;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.UI;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Cursor = System.Windows.Input.Cursor;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Fenreria.Charts.UI
{
  /// <summary>
  ///   Interaction logic for PositionalStabilityDockWindow.xaml
  /// </summary>
  public partial class PositionalStabilityDockWindow : IVisibilityPersistence
  {
    #region Private Fields

    /// <summary>
    /// Last enabled state applied by PositionalStabilityEnableChanged; it keeps the handlers from
    /// being attached or detached twice for the same state.
    /// </summary>
    private bool _BeamStabilityEnabled;
    private const string DEGREE_SYMBOL = "°";
    /// <summary>
    /// Starts true, so mouse-wheel zoom stays off until the service reports that auto pan/zoom is
    /// off.
    /// </summary>
    private bool _autoPanZoom = true;
    /// <summary>
    /// Mean centroid in base coordinates, written by the results handler and passed to
    /// UpdateAperture as the ellipse centre.
    /// </summary>
    private Point _bsCenter = new Point(0, 0);
    /// <summary>
    /// Orientation rounded to whole degrees; UpdateAperture negates it to rotate the ellipse.
    /// </summary>
    private double _bsAzimuthAngle;
    /// <summary>
    /// Major and minor stability in base length units; the aperture is drawn only when both are
    /// non-zero.
    /// </summary>
    private double _bsMajorStability;
    private double _bsMinorStability;
    private ISupportGetInterfaceX _chartsTrunk;
    private string _defaultDirectory;
    /// <summary>
    /// Path markup for the grid overlay, rebuilt from scratch by each InitalizeGrid call;
    /// _lastGeometry holds the previous build so an unchanged grid is not redrawn.
    /// </summary>
    private StringBuilder _geometry;
    private StringBuilder _lastGeometry = new StringBuilder();
    private Point _lastPosition = new Point(0, 0);
    /// <summary>
    /// Pixel size of the last rendered bitmap; RenderFrame runs a second layout pass when this
    /// changes and resets it to empty when no image is available.
    /// </summary>
    private Size _lastSize;

    private ITranslateResults _lengthTranslator;

    /// <summary>
    /// True while a map file is loading; it keeps the labels from being reset to dashes and makes
    /// the next non-null result force an image refresh.
    /// </summary>
    private bool _loadingMap;
    private Cursor _moveCursor;

    private IPan2D _pan;

    private PanChangeRouter _panRouter;

    private IPositionalStability _positionalStability;

    private IBeamDisplay _positionalStabilityDisplay;

    private BeamDisplay2DChangeRouter _positionalStabilityDisplayRouter;

    private PositionalStabilityRouter _positionalStabilityRouter;

    /// <summary>
    /// Unit suffix taken from the results with a leading space, appended to the length labels and
    /// to the pixel tooltip.
    /// </summary>
    private string _units;

    private ITranslateResults _xCoordTranslator;

    private ITranslateResults _yCoordTranslator;

    private IZoom _zoom;

    private ZoomChangeRouter _zoomRouter;

    #endregion

    #region Construction and Initialization

    public PositionalStabilityDockWindow(ICoreLogicTrunk coreLogicTrunk)
    {
      //Initializes all of the xaml visual elements
      InitializeComponent();

      Init(coreLogicTrunk);
    }

    #endregion

    #region Properties

    public bool Printing { get; set; }

    /// <summary>
    /// Bitmap pixel rows per displayed unit of image height, e.g. a 1024-pixel bitmap shown 512
    /// units tall gives 2. It is 0 with no bitmap, infinity when a bitmap has zero displayed
    /// height, and NaN when both are zero.
    /// </summary>
    private double ShapeScale
    {
      get
      {
        double pixelHeight = 0;
        if (_beamDisplay2DImage.Source is BitmapSource bitmapSource)
        {
          pixelHeight = bitmapSource.PixelHeight;
        }

        return pixelHeight / _beamDisplay2DImage.ActualHeight;
      }
    }

    public string VisibilityPersistenceString => ChartsPrivileges.POSITIONAL_STABILITY_PRIVILEGE_DOCK.ToString();

    #endregion

    #region Event Handling

    /// <summary>
    /// The steps run in order: each service is fetched and checked before use, and each router is
    /// registered before its EventRefresh call, so the first notification reaches a live
    /// subscriber. Any missing service or failed registration throws and leaves the window half
    /// wired.
    /// </summary>
    private void Init(ICoreLogicTrunk chartsTrunk)
    {
      //get positional stability
      _chartsTrunk = chartsTrunk;
      _positionalStability = _chartsTrunk.GetInterfaceX(ChartsInterfaces.POSITIONAL_STABILITY.ToString()) as IPositionalStability;
      if (_positionalStability == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to get PositionalStability from the ChartsTrunk");
      }

      //add positional stability callback
      _positionalStabilityRouter = new PositionalStabilityRouter();
      // Only enable, ISO and loading-map changes are attached here; the result, image, palette,
      // pan and zoom handlers are attached later, when the service reports that it is enabled.
      if (_positionalStability.AddCallback(_positionalStabilityRouter) == false)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to register for PositionalStability change events");
      }

      _positionalStabilityRouter.EnableChange += PositionalStabilityEnableChanged;
      _positionalStabilityRouter.ISOChange += PositionalStabilityIsoChanged;
      _positionalStabilityRouter.LoadingMapChange += PositionalStabilityLoadingMapChanged;

      _positionalStability.EventRefresh(_positionalStabilityRouter);
      // get positional stability display
      _positionalStabilityDisplay = chartsTrunk.GetInterfaceX(ChartsInterfaces.POSITIONAL_STABILITY_DISPLAY.ToString()) as IBeamDisplay;
      if (_positionalStabilityDisplay == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to get PositionalStabilityDisplay from the ChartsTrunk");
      }

      // add positional stability display callback
      _positionalStabilityDisplayRouter = new BeamDisplay2DChangeRouter();
      // A display that does not implement ISupportServerChange is accepted without a callback; one
      // that does must accept the router or construction fails.
      if (_positionalStabilityDisplay is ISupportServerChange serverChangeR && serverChangeR.AddCallback(_positionalStabilityDisplayRouter) == false)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to register for PositionalStabilityDisplay change events");
      }

      if (_positionalStabilityDisplay is ISupportServerChange serverChange)
      {
        serverChange.EventRefresh(_positionalStabilityDisplayRouter);
      }

      // get the pan display
      _pan = _positionalStabilityDisplay as IPan2D;
      if (_pan == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow has a reference of PositionalStabilityDisplay but it does not implement IPan2D for the cast");
      }

      // get the zoom display
      _zoom = _positionalStabilityDisplay as IZoom;
      if (_zoom == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow has a reference of PositionalStabilityDisplay but it does not implement IZoom for the cast");
      }

      // The data source trunk supplies the start/stop service that decides whether Load and Save
      // are enabled.
      ISupportGetInterfaceX dataSourceTrunk = chartsTrunk.GetInterfaceX("DATA_SOURCE_TRUNK") as ISupportGetInterfaceX;
      if (dataSourceTrunk == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to get the DataSourceTrunk from the ChartsEngineCLT");
      }

      var sourceStartStop = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString()) as ISourceStartStop;
      if (sourceStartStop == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to get the ISourceStartStop from the ds trunk");
      }

      var sourceStartStopRouter = new SourceStartStopChangeRouter();
      sourceStartStopRouter.SourceStatusChange += OnSourceStatusChange;
      if (!sourceStartStop.AddCallback(sourceStartStopRouter))
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to add callback to SourceStartStop");
      }

      // The refresh pushes the current source status at once, so the Load and Save buttons start
      // in the right state.
      sourceStartStop.EventRefresh(sourceStartStopRouter);


      //this is used for the app cursors
      CreateCursors();

      // create non beam display specific two dimension change routers
      _panRouter = new PanChangeRouter();
      _zoomRouter = new ZoomChangeRouter();

      // add the non beam display specific two dimension change routers
      _pan.AddCallback(_panRouter);
      _zoom.AddCallback(_zoomRouter);

      // make a fake call to trigger the routers and make the user interface update
      _pan.EventRefresh(_panRouter);
      _zoom.EventRefresh(_zoomRouter);

      // With an infinite initial delay the pixel tooltip never opens on hover; the right-click
      // handler opens it explicitly, and the infinite show duration keeps it open.
      ToolTipService.SetShowDuration(_beamDisplay2DImage, Int32.MaxValue);
      ToolTipService.SetInitialShowDelay(_beamDisplay2DImage, Int32.MaxValue);

      // get the translators

      ISupportInterfaceX resultTranslators = _chartsTrunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as ISupportInterfaceX;
      if (resultTranslators == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to get the ResultTranslator from the ChartsTrunk");
      }

      // The X and Y translators are looked up by a name built from the translator key and the
      // full-frame name joined with a dot; the length translator uses its key alone.
      _xCoordTranslator = resultTranslators.GetInterfaceX(ResultTranslatorInterfaces.XCOORD_TRANSLATOR + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslateResults;
      if (_xCoordTranslator == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to get the XCoordTranslator from the ResultTranslator");
      }

      _yCoordTranslator = resultTranslators.GetInterfaceX(ResultTranslatorInterfaces.YCOORD_TRANSLATOR + "." + nameof(MasterFrameName.FULL_FRAME)) as ITranslateResults;
      if (_yCoordTranslator == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to get the YCoordTranslator from the ResultTranslator");
      }

      _lengthTranslator = resultTranslators.GetInterfaceX(ResultTranslatorInterfaces.LENGTH_TRANSLATOR.ToString()) as ITranslateResults;
      if (_lengthTranslator == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to get the LengthTranslator from the ResultTranslator");
      }

      var resultManager = _chartsTrunk.GetInterfaceX(ResultManagerInterfaces.RESULT_MANAGER.ToString()) as IResultManager;
      if (resultManager == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to get the ResultManager from the ChartsTrunk");
      }

      var resultWidgetManager = _chartsTrunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportInterfaceX;
      if (resultWidgetManager == null)
      {
        throw new InvalidOperationException("PositionalStabilityDockWindow was unable to get the ResultEngine from the ChartsTrunk");
      }

      //must render these results in a group which is the results container
      InitializeAsFloatingResultContainer(resultManager, resultWidgetManager, resultTranslators, _detachCanvas, Colors.White);

      CreateReadbleTextEffect();
      // Nearest-neighbour scaling with aliased edges shows each bitmap pixel as a hard-edged block
      // when zoomed, which is what the grid overlay lines up with.
      RenderOptions.SetBitmapScalingMode(_beamDisplay2DImage, BitmapScalingMode.NearestNeighbor);
      RenderOptions.SetEdgeMode(_beamDisplay2DImage, EdgeMode.Aliased);

      // Starting folder for the load and save dialogs; each load or save then replaces it with the
      // chosen file's folder.
      _defaultDirectory = chartsTrunk.GetInterface<global::EvsaLix.Application.IApplicationInfo>(nameof(ApplicationInterfaces.APPLICATION_INFO)).DataFileInfo.DefaultDirectory;

      // Loading, auto-hide changes and visibility changes all call UpdateEnabled, so the service
      // runs only while the window is visible.
      AutoHideOpenChanged += DockWindow_AutoHideOpenChanged;
      Loaded += DockWindow_WindowLoaded;
      IsVisibleChanged += DockWindow_IsVisibleChanged;
    }

    /// <summary>
    /// Called by the start/stop router; the sender must be the start/stop service itself, or this
    /// throws.
    /// </summary>
    private void OnSourceStatusChange(object sender)
    {
      var sss = sender as ISourceStartStop;
      if (sss == null) throw new InvalidOperationException("PositionalStabilityDockWindow expected ISourceStartStop here");

      Dispatcher.BeginInvoke((ThreadStart)delegate
      {
        // Load and Save are enabled only while the data source is not running, so a map cannot be
        // loaded or saved mid-acquisition.
        _load.IsEnabled = _save.IsEnabled = sss.Status != DataSourceStatus.Running;
      }, DispatcherPriority.Normal);
    }

    private void DockWindow_AutoHideOpenChanged(object sender, RoutedEventArgs e)
    {
      UpdateEnabled();
    }

    private void DockWindow_WindowLoaded(object sender, RoutedEventArgs e)
    {
      UpdateEnabled();
    }

    private void DockWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      UpdateEnabled();
    }

    /// <summary>
    /// Captures visibility on the calling thread, then sets the service's Enabled flag on a
    /// thread-pool task so the UI thread does not wait on the service. The service's enable-change
    /// notification then attaches or detaches the handlers.
    /// </summary>
    private void UpdateEnabled()
    {
      var enabled = Visibility == Visibility.Visible;
      var task = new Task(() =>
      {
        _positionalStability.Enabled = enabled;
      });
      task.Start();
    }

    private void PositionalStabilityEnableChanged(bool enabled)
    {
      // _BeamStabilityEnabled holds the last applied state, so repeated notifications with the
      // same value do not subscribe or unsubscribe again.
      if (_BeamStabilityEnabled == enabled)
        return;
      _BeamStabilityEnabled = enabled;

      // Attaches every handler that redraws the view. The zoom refresh at the end replays the
      // current scale to the newly attached ScaleChanged, so the transform matches the zoom the
      // window missed while disabled.
      if (enabled)
      {
        //any positional stability changes while we are not visible will
        //be ignored.
        _positionalStabilityRouter.AutoPanZoomChange += PositionalStabilityAutoPanZoomChanged;
        _positionalStabilityRouter.ResultsChange += PositionalStabilityResultsChanged;
        _positionalStabilityRouter.ISOChange += PositionalStabilityIsoChanged;
        _positionalStabilityRouter.LoadingMapChange += PositionalStabilityLoadingMapChanged;

        if (_positionalStabilityDisplayRouter != null)
        {
          _positionalStabilityDisplayRouter.ImageChange += ImageChanged;
          _positionalStabilityDisplayRouter.PaletteChange += PaletteChanged;
        }

        if (_panRouter != null)
        {
          _panRouter.TranslationChange += TranslationChanged;
        }

        if (_zoomRouter != null)
        {
          _zoomRouter.ScaleChange += ScaleChanged;
          _zoom.EventRefresh(_zoomRouter);
        }
      }
      else
      {
        // Removes the same handlers so a hidden window does no rendering work.
        _positionalStabilityRouter.AutoPanZoomChange -= PositionalStabilityAutoPanZoomChanged;
        _positionalStabilityRouter.ResultsChange -= PositionalStabilityResultsChanged;
        _positionalStabilityRouter.ISOChange -= PositionalStabilityIsoChanged;
        _positionalStabilityRouter.LoadingMapChange -= PositionalStabilityLoadingMapChanged;

        if (_positionalStabilityDisplayRouter != null)
        {
          _positionalStabilityDisplayRouter.ImageChange -= ImageChanged;
          _positionalStabilityDisplayRouter.PaletteChange -= PaletteChanged;
        }

        if (_panRouter != null)
        {
          _panRouter.TranslationChange -= TranslationChanged;
        }

        if (_zoomRouter != null)
        {
          _zoomRouter.ScaleChange -= ScaleChanged;
        }
      }
    }

    /// <summary>
    /// Shows or collapses all six ISO labels together on the UI thread, so they always share one
    /// visibility.
    /// </summary>
    private void PositionalStabilityIsoChanged(bool isIso)
    {
      Visibility visible = isIso ? Visibility.Visible : Visibility.Collapsed;
      Dispatcher.BeginInvoke((ThreadStart)(() =>
                                           {
                                             _centerXLabelISO.Visibility = visible;
                                             _centerYLabelISO.Visibility = visible;
                                             _angleLabelISO.Visibility = visible;
                                             _majorStabilityLabelISO.Visibility = visible;
                                             _minorStabilityLabelISO.Visibility = visible;
                                             _stabilityLabelISO.Visibility = visible;
                                           }),
                             DispatcherPriority.Normal);
    }

    private void PositionalStabilityLoadingMapChanged(bool loadingMap)
    {
      _loadingMap = loadingMap;
    }

    private void PositionalStabilityAutoPanZoomChanged(bool autoPanZoom)
    {
      _autoPanZoom = autoPanZoom;
    }

    /// <summary>
    /// Reads the results dictionary on the calling thread and updates the labels and aperture
    /// fields on the UI thread. The sender must be the positional stability service, or this throws
    /// ArgumentException.
    /// </summary>
    private void PositionalStabilityResultsChanged(object sender)
    {
      var positionalStability = sender as IPositionalStability;
      if (positionalStability == null)
      {
        throw new ArgumentException("Expecting an IPositionalStability here in PositionalStabilityDockWindow");
      }

      Dictionary<string, object> results = positionalStability.Results;

      Dispatcher.BeginInvoke((ThreadStart)(() =>
                                           {
                                             const string dashes = "---";

                                             // A null result means no data: the labels reset to
                                             // dashes, except while a map is loading, when the
                                             // current values stay visible until the loaded
                                             // results arrive.
                                             if (results == null)
                                             {
                                               if (!_loadingMap)
                                               {
                                                 _sampleCountLabel.Content = dashes;
                                                 _lastXLabel.Content = dashes;
                                                 _lastYLabel.Content = dashes;
                                                 _centerXLabel.Content = dashes;
                                                 _centerYLabel.Content = dashes;
                                                 _angleLabel.Content = dashes;
                                                 _majorStabilityLabel.Content = dashes;
                                                 _minorStabilityLabel.Content = dashes;
                                                 _stabilityLabel.Content = dashes;
                                               }
                                               return;
                                             }

                                             if (results.ContainsKey("PositionalStabilitySampleCount"))
                                             {
                                               _sampleCountLabel.Content = ((int)results["PositionalStabilitySampleCount"]).ToString("n0");
                                             }

                                             //get units
                                             _units = " " + (string)results[PersistedTranslationSettings.TranslatorStateNames.BEAM_WIDTH_UNITS.ToString()];

                                             string lengthFormat = "0.000000e+00";
                                             double lastX = 0;
                                             double lastY = 0;
                                             if (results.ContainsKey("PositionalStabilityCentroidX"))
                                             {
                                               lastX = (double)results["PositionalStabilityCentroidX"];
                                               _lastXLabel.Content = lastX.ToString(lengthFormat) + _units;
                                             }
                                             if (results.ContainsKey("PositionalStabilityCentroidY"))
                                             {
                                               lastY = (double)results["PositionalStabilityCentroidY"];
                                               _lastYLabel.Content = lastY.ToString(lengthFormat) + _units;
                                             }

                                             // The centre defaults to 0,0 when the mean keys are
                                             // missing, and that default is still translated into
                                             // _bsCenter below.
                                             double centerX = 0;
                                             double centerY = 0;
                                             if (results.ContainsKey("PositionalStabilityCentroidMeanX"))
                                             {
                                               centerX = (double)results["PositionalStabilityCentroidMeanX"];
                                               _centerXLabel.Content = centerX.ToString(lengthFormat) + _units;
                                             }
                                             if (results.ContainsKey("PositionalStabilityCentroidMeanY"))
                                             {
                                               centerY = (double)results["PositionalStabilityCentroidMeanY"];
                                               _centerYLabel.Content = centerY.ToString(lengthFormat) + _units;
                                             }

                                             // The centre is converted from display units back to
                                             // base coordinates because UpdateAperture positions
                                             // the ellipse in bitmap pixel space.
                                             _bsCenter = new Point(_xCoordTranslator.TranslateToBase(centerX), _yCoordTranslator.TranslateToBase(centerY));

                                             if (results.ContainsKey("PositionalStabilityOrientation"))
                                             {
                                               _bsAzimuthAngle = Math.Round((double)results["PositionalStabilityOrientation"]);
                                               _angleLabel.Content = _bsAzimuthAngle + DEGREE_SYMBOL;
                                             }

                                             const string format = "0.000e+00";
                                             // The D4-sigma values are shown as they arrive and
                                             // stored in base length units, which become the
                                             // ellipse's width and height.
                                             if (results.ContainsKey("PositionalStabilityD4SigmaX"))
                                             {
                                               var resultMajorStability = (double)results["PositionalStabilityD4SigmaX"];
                                               _majorStabilityLabel.Content = resultMajorStability.ToString(format);

                                               _bsMajorStability = _lengthTranslator.TranslateToBase(resultMajorStability);
                                             }
                                             if (results.ContainsKey("PositionalStabilityD4SigmaY"))
                                             {
                                               double resultMinorStability = (double)results["PositionalStabilityD4SigmaY"];
                                               _minorStabilityLabel.Content = resultMinorStability.ToString(format);

                                               _bsMinorStability = _lengthTranslator.TranslateToBase(resultMinorStability);
                                             }

                                             if (results.ContainsKey("PositionalStabilityD4Sigma"))
                                             {
                                               _stabilityLabel.Content = ((double)results["PositionalStabilityD4Sigma"]).ToString(format);
                                             }

                                             // After a map load the image has to be redrawn once
                                             // the loaded results are in; clearing the flag
                                             // afterwards lets later null results blank the labels
                                             // again.
                                             if (_loadingMap)
                                             {
                                               ImageChanged(null);
                                               _loadingMap = false;
                                             }
                                           }),
                             DispatcherPriority.Normal);
    }

    /// <summary>
    /// Builds a hard one-unit white shadow and a hard one-unit black shadow on opposite sides,
    /// which outlines text so it stays readable over both light and dark palette colours.
    /// </summary>
    private BitmapEffect CreateReadbleTextEffect()
    {
      var whiteDropShadow = new DropShadowBitmapEffect
      {
        Softness = 0.0,
        ShadowDepth = 1.0,
        Noise = 0.0,
        Direction = 165, //up left
        Color = Colors.White,
      };
      var blackDropShadow = new DropShadowBitmapEffect
      {
        Softness = 0.0,
        ShadowDepth = 1.0,
        Noise = 0.0,
        Direction = 315, //down right
        Color = Colors.Black,
      };

      var group = new BitmapEffectGroup();
      group.Children.Add(whiteDropShadow);
      group.Children.Add(blackDropShadow);

      return group;
    }

    /// <summary>
    /// Runs RenderFrame on the main thread whatever thread the display raised the change on; the
    /// sender is ignored, so the results handler can call this with null.
    /// </summary>
    private void ImageChanged(object sender)
    {
      UserInterfaceTask.OnMain.Invoke(async () =>
      {
        await RenderFrame();
      });
    }

    #endregion

    #region Main Window

    /// <summary>
    ///   Initializes all of the application's cursors.
    /// </summary>
    private void CreateCursors()
    {
      _moveCursor = MouseCursorHelper.LoadCursorFromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("Fenreria.Charts.UI.Resources.Cursors.move.cur"));
    }

    /// <summary>
    /// Sets the pan limits from the zoomed image size and the grid size, and does nothing before
    /// the image has a layout size. Example: a 400 by 300 grid, a 200 by 150 image and zoom 4 give
    /// limits of plus or minus 100 in X and 75 in Y, because (800 - 400) / 8 + 400 / 8 = 100 and
    /// (600 - 300) / 8 + 300 / 8 = 75.
    /// </summary>
    private void SetMinMaxTranslation()
    {
      if (Math.Abs(_beamDisplay2DImage.ActualHeight) < Double.Epsilon || Math.Abs(_beamDisplay2DImage.ActualWidth) < Double.Epsilon)
      {
        return;
      }

      //calculate max scale
      double scale = _zoom.Scale;
      double imgWidth = Math.Max(_grid.ActualWidth, _beamDisplay2DImage.ActualWidth * scale);
      double imgHeight = Math.Max(_grid.ActualHeight, _beamDisplay2DImage.ActualHeight * scale);
      double canvasWidth = Math.Min(_grid.ActualWidth, _beamDisplay2DImage.ActualWidth * scale);
      double canvasHeight = Math.Min(_grid.ActualHeight, _beamDisplay2DImage.ActualHeight * scale);

      double diffWidth = imgWidth - canvasWidth;
      double diffHeight = imgHeight - canvasHeight;

      // Doubling the scale divides each limit by twice the zoom, so the limits are half the
      // on-screen span expressed in unzoomed units.
      scale = scale * 2;
      //set allowed pan
      _panRouter.MinTranslation = new Point(-diffWidth / scale - canvasWidth / scale, -diffHeight / scale - canvasHeight / scale);
      _panRouter.MaxTranslation = new Point(diffWidth / scale + canvasWidth / scale, diffHeight / scale + canvasHeight / scale);
      // Reassigns the current translation so the pan is set again after its limits change.
      _pan.Translation = _pan.Translation;
    }

    /// <summary>
    /// Redraws every overlay in one order: grid, aperture, pixel tooltip, then the palette legend.
    /// Pan, zoom, size and image changes all come through here.
    /// </summary>
    private void UpdateElements()
    {
      //get new grid and pixelvalues
      UpdateGrid();

      //get bs values
      if (_positionalStability != null && Math.Abs(_bsMajorStability) > Double.Epsilon && Math.Abs(_bsMinorStability) > Double.Epsilon)
      {
        UpdateAperture((new Size(_bsMajorStability, _bsMinorStability)), _bsCenter, _bsAzimuthAngle, _beamWidthApertureImage, _beamWidthApertureRotation);
      }

      UpdatePixelValue();
      PaletteChanged(this);
    }

    /// <summary>
    /// The three trailing spaces keep the right-aligned legend text away from the panel's right
    /// edge.
    /// </summary>
    private TextBlock CreateColoredText(Color c, string s, BitmapEffect effect)
    {
      var txt = new TextBlock
      {
        Background = Brushes.Transparent,
        Foreground = new SolidColorBrush(c),
        Text = s + "   ",
        TextAlignment = TextAlignment.Right,
        BitmapEffect = effect
      };

      return txt;
    }

    /// <summary>
    /// Does nothing while the application is shutting down or the window is hidden. Otherwise it
    /// fetches the display's image and either hides the image, canvas, grid and legend when there
    /// is none or shows them and redraws the overlays.
    /// </summary>
    private async Task RenderFrame()
    {
      //are we running?
      if (Application.Current == null || Visibility != Visibility.Visible)
      {
        return;
      }

      BitmapSource image = await _positionalStabilityDisplay.GetImage();
      if (image == null)
      {
        //render nothing
        _beamDisplay2DImage.Source = null;
        _canvas.Visibility = Visibility.Hidden;
        _colorLevelsPanel.Visibility = Visibility.Hidden;
        _grid.Visibility = Visibility.Hidden;
        // Clearing the last size means the next non-null image counts as a size change and gets
        // the second layout pass.
        _lastSize = new Size();
        return;
      }

      _beamDisplay2DImage.Source = image;
      var size = new Size(image.PixelWidth, image.PixelHeight);

      if (_canvas.Visibility == Visibility.Hidden)
      {
        _canvas.Visibility = Visibility.Visible;
      }
      if (_grid.Visibility != Visibility.Visible)
      {
        _grid.Visibility = Visibility.Visible;
      }
      if (_colorLevelsPanel.Visibility != Visibility.Visible)
      {
        _colorLevelsPanel.Visibility = Visibility.Visible;
      }

      //actives the creation of new grid overlay and beam width aperture
      UpdateElements();

      //if we changed size, we need to go through another pass once everything was updated
      if (size != new Size() && _lastSize != size && Math.Abs(_beamDisplay2DImage.ActualHeight) > Double.Epsilon)
      {
        _lastSize = size;
        _beamDisplay2DImage.InvalidateArrange();
        SetMinMaxTranslation();
        UpdateElements();
      }
    }

    /// <summary>
    /// Applies the zoom to both axes of the scale transform on the UI thread, then recomputes the
    /// pan limits and overlays, which all depend on the scale.
    /// </summary>
    private void ScaleChanged(object sender)
    {
      Dispatcher.BeginInvoke((ThreadStart)(() =>
      {
        double scale = _zoom.Scale;
        _scaleTransform.ScaleX = scale;
        _scaleTransform.ScaleY = scale;
        SetMinMaxTranslation();
        UpdateElements();
      }), DispatcherPriority.Normal);
    }

    /// <summary>
    /// Converts a mouse movement in grid units into a pan change in unzoomed units, e.g. a 20-unit
    /// drag at zoom 4 moves the translation by 5. The new translation is assigned on a thread-pool
    /// thread, and the display then reports it back through TranslationChanged.
    /// </summary>
    private async Task Pan(Point fromPoint, Point toPoint)
    {
      double deltaX = toPoint.X - fromPoint.X;
      double deltaY = toPoint.Y - fromPoint.Y;

      double scale = _zoom.Scale;
      double translateX = _pan.Translation.X + deltaX / scale;
      double translateY = _pan.Translation.Y + deltaY / scale;

      await Task.Run(() =>
      {
        var translate = new Point(translateX, translateY);
        _pan.Translation = translate;
        return translate;
      });
    }

    /// <summary>
    /// Mirrors the service's pan into the translate transform on the UI thread. The scale centre is
    /// set to the negated translation so that zooming pivots around the same point of the image
    /// after a pan.
    /// </summary>
    private void TranslationChanged(object sender)
    {
      Dispatcher.BeginInvoke((ThreadStart)(() =>
      {
        if (Visibility != Visibility.Visible)
        {
          return;
        }

        _translateTransform.X = _pan.Translation.X;
        _translateTransform.Y = _pan.Translation.Y;
        _scaleTransform.CenterX = -_translateTransform.X;
        _scaleTransform.CenterY = -_translateTransform.Y;
        UpdateElements();
      }), DispatcherPriority.Normal);
    }

    /// <summary>
    /// Places and draws the stability ellipse over the image. Sizes and centre arrive in bitmap
    /// pixels and are divided by ShapeScale into display units; the image is hidden when there is
    /// no bitmap, and nothing changes when the scale is infinite or the size is NaN.
    /// </summary>
    private void UpdateAperture(Size size, Point center, double angle, Image image, RotateTransform rotation)
    {
      if (!(_beamDisplay2DImage.Source is BitmapSource))
      {
        image.Visibility = Visibility.Hidden;
        return;
      }

      image.Visibility = Visibility.Visible;
      Brush brush = FindResource("_beamWidthApertureBrush") as Brush;

      // Dividing by the zoom keeps the outline about 2 units wide on screen whatever the zoom.
      double strokeWidth = 2.01 / _scaleTransform.ScaleX;

      double scale = ShapeScale;

      if (double.IsInfinity(scale) || double.IsNaN(size.Width) || double.IsNaN(size.Height))
      {
        return;
      }
      double width = size.Width / scale;
      double height = size.Height / scale;
      double real = Math.Max(width, height);

      //Because the render actual size may be slightly larger or slightly smaller than the
      // pixel by pixel width and height we need to do some more calulations if we want
      //the beam width tool to be in the correct location for lower zoom levels.
      double placementFixWidth = _grid.ActualWidth - _beamDisplay2DImage.ActualWidth;
      double placementFixHeight = _grid.ActualHeight - _beamDisplay2DImage.ActualHeight;

      double imageWidth;
      double imageHeight;
      double top;
      double left;

      // The stroke padding goes on the shorter axis. Example: sizes 100 by 40 at ShapeScale 2 give
      // width 50 and height 20; the width is the larger, so the image is 50 wide and 20 plus the
      // stroke tall, and the top moves up by half a stroke.
      if (Math.Abs(real - width) < Double.Epsilon)
      {
        imageWidth = width;
        imageHeight = (height + strokeWidth);

        // Adding 0.5 puts the centre in the middle of its pixel, and half the grid-to-image size
        // difference accounts for the image being centred inside the grid.
        top = ((placementFixHeight / 2) + (center.Y + 0.5) / scale - ((height / 2) + (strokeWidth / 2)));
        left = ((placementFixWidth / 2) + (center.X + 0.5) / scale - (width / 2));
      }
      else
      {
        imageWidth = (width + strokeWidth);
        imageHeight = (height);

        top = ((placementFixHeight / 2) + (center.Y + 0.5) / scale - (height / 2));
        left = ((placementFixWidth / 2) + (center.X + 0.5) / scale - ((width / 2) + (strokeWidth / 2)));
      }

      image.Width = imageWidth;
      image.Height = imageHeight;

      Canvas.SetLeft(image, left);
      Canvas.SetTop(image, top);

      // The angle is negated, so a positive orientation rotates the ellipse the other way from the
      // rotate transform's clockwise-positive direction.
      rotation.Angle = -angle;

      Rect rect = new Rect(new Point(0, 0), new Point(width, height));

      Geometry geo = new EllipseGeometry(rect);
      Pen pen = new Pen(brush, strokeWidth);
      Drawing drawing = new GeometryDrawing(Brushes.Transparent, pen, geo);
      var drawingImage = new DrawingImage(drawing);

      // Freezing makes the drawing read-only, which lets WPF skip change tracking when it renders.
      drawingImage.Freeze(); //performance improvment
      image.Source = drawingImage;
    }

    /// <summary>
    /// Rebuilds the pixel grid path every time, but draws it only when the zoom divided by
    /// ShapeScale is above 32. Example: zoom 64 with ShapeScale 2 gives exactly 32, so no grid is
    /// drawn. When the geometry is unchanged, the existing overlay stays as it is.
    /// </summary>
    private void UpdateGrid()
    {
      double scale = _scaleTransform.ScaleX / ShapeScale;
      if (!InitalizeGrid())
      {
        return;
      }
      if (scale > 32)
      {
        // A pen width of 1.1 divided by the same scale keeps the grid lines thin on screen as the
        // zoom grows.
        Pen pen = new Pen(Brushes.AntiqueWhite, 1.1 / scale) { LineJoin = PenLineJoin.Round };
        pen.Freeze();

        Drawing drawingLines = new GeometryDrawing(Brushes.Transparent, pen, Geometry.Parse(_geometry.ToString()));
        var drawingImage = new DrawingImage(drawingLines);

        drawingImage.Freeze(); //iDraw big performance improvement
        _gridOverlay.Source = drawingImage;
      }
      else
      {
        _gridOverlay.Source = null;
      }
    }

    #region Grid Overlay

    /// <summary>
    /// Builds one polyline in path markup that traces pixel boundaries only over the part of the
    /// bitmap currently visible in the grid. Returns false when there is nothing to draw, when
    /// layout is not ready, when mapping points between screen and element fails, or when the path
    /// equals the previous build.
    /// </summary>
    private bool InitalizeGrid()
    {
      // Extra coordinate pairs after M are read as implicit line segments, so the whole grid is a
      // single open figure that starts at 0,0.
      _geometry = new StringBuilder("M");

      //make one massive line
      _geometry.Append(" 0,0");

      if (!(_beamDisplay2DImage.Source is BitmapSource) || !_grid.IsLoaded || ParentGroup?.Visibility != Visibility.Visible)
      {
        return false;
      }

      int maskWidth = ((BitmapSource)(_beamDisplay2DImage.Source)).PixelWidth;
      int maskHeight = ((BitmapSource)(_beamDisplay2DImage.Source)).PixelHeight;

      double xScale = maskWidth / _beamDisplay2DImage.ActualWidth;
      double yScale = maskHeight / _beamDisplay2DImage.ActualHeight;

      double actualTop;
      double actualBottom;
      double actualLeft;
      double actualRight;

      if (double.IsInfinity(xScale) || double.IsInfinity(yScale))
      {
        return false;
      }

      Rect gridLocation;
      try
      {
        // Maps the grid's two corners through screen coordinates into the image element's
        // coordinates, which gives the visible window into the image after pan and zoom.
        gridLocation = new Rect(_beamDisplay2DImage.PointFromScreen(_grid.PointToScreen(new Point(0, 0))),
                                _beamDisplay2DImage.PointFromScreen(_grid.PointToScreen(new Point(_grid.ActualWidth, _grid.ActualHeight))));
      }
      catch // An Occasional exception on detach is thrown: System.Windows.PresentationSource.CriticalCurrentSources.get_Item()
      {
        return false;
      }

      actualTop = gridLocation.Top;
      actualBottom = gridLocation.Bottom;
      actualLeft = gridLocation.Left;
      actualRight = gridLocation.Right;

      // Scales the visible window to pixel indices and clamps it to the bitmap. Example: left 10.3
      // at xScale 2 floors to pixel 20, and a width of 50 gives right = 20 + 100 + 1 = 121 unless
      // the bitmap is narrower.
      int left = (int)Math.Max(Math.Floor(actualLeft * xScale), 0.0);
      int top = (int)Math.Max(Math.Floor(actualTop * yScale), 0.0);
      int right = (int)Math.Min(left + Math.Ceiling((actualRight - actualLeft) * xScale) + 1, maskWidth);
      int bottom = (int)Math.Min(top + Math.Ceiling((actualBottom - actualTop) * yScale) + 1, maskHeight);

      // Each column adds a zig-zag of top to bottom at column i, then bottom over to column i + 1,
      // so the vertical lines are drawn as one stroke.
      for (int i = left; i < right; i++)
      {
        _geometry.Append(' ');
        _geometry.Append(i);
        _geometry.Append(',');
        _geometry.Append(top);
        _geometry.Append(' ');
        _geometry.Append(i);
        _geometry.Append(',');
        _geometry.Append(bottom);
        _geometry.Append(' ');
        _geometry.Append(i + 1);
        _geometry.Append(',');
        _geometry.Append(bottom);
      }

      // Joins the column pass to the row pass through the bitmap's far corner and then the right
      // edge.
      _geometry.Append(' ');
      _geometry.Append(maskWidth);
      _geometry.Append(',');
      _geometry.Append(maskHeight);
      _geometry.Append(' ');
      _geometry.Append(right);
      _geometry.Append(',');
      _geometry.Append(bottom);
      _geometry.Append(' ');
      _geometry.Append(right);
      _geometry.Append(',');
      _geometry.Append(top);

      // Each row adds a zig-zag of left edge down one pixel, then across to the right edge, which
      // draws the horizontal lines.
      for (int j = top; j < bottom; j++)
      {
        _geometry.Append(' ');
        _geometry.Append(left);
        _geometry.Append(',');
        _geometry.Append(j);
        _geometry.Append(' ');
        _geometry.Append(left);
        _geometry.Append(',');
        _geometry.Append(j + 1);
        _geometry.Append(' ');
        _geometry.Append(right);
        _geometry.Append(',');
        _geometry.Append(j + 1);
      }

      // An unchanged path returns false, so UpdateGrid keeps the overlay it already has instead of
      // rebuilding it.
      if (_lastGeometry.Equals(_geometry))
      {
        return false;
      }
      _lastGeometry = _geometry;

      return true;
    }

    #endregion

    #region Mouse Manipulation

    /// <summary>
    /// Guards against re-entry while an earlier move's pan is still being awaited; moves that
    /// arrive meanwhile are dropped.
    /// </summary>
    private bool _manipulatingWithMouse;

    private async void _beamDisplay2DImage_MouseMove(object sender, MouseEventArgs e)
    {
      if (_manipulatingWithMouse)
      {
        return;
      }
      try
      {
        _manipulatingWithMouse = true;
        // Pans only while this image holds the mouse capture with the left button down, which the
        // mouse-down handler sets up. Otherwise the move only updates the tooltip position.
        var position = e.GetPosition(_grid);
        if (Mouse.Captured == _beamDisplay2DImage && e.LeftButton == MouseButtonState.Pressed)
        {
          await Pan(_lastPosition, position);
        }
        _lastPosition = position;

        UpdatePixelValue();
      }
      finally
      {
        _manipulatingWithMouse = false;
      }
    }

    /// <summary>
    /// Fills the pixel tooltip for the last mouse position, and only while the tooltip is open and
    /// a bitmap is shown. The position is mapped from grid units into bitmap pixels, and the value
    /// is read at the truncated pixel index.
    /// </summary>
    private void UpdatePixelValue()
    {
      if (!_pixelValueToolTip.IsOpen)
      {
        return;
      }

      if (!(_beamDisplay2DImage.Source is BitmapSource))
      {
        return;
      }

      double maskWidth = ((BitmapSource)(_beamDisplay2DImage.Source)).PixelWidth;
      double maskHeight = ((BitmapSource)(_beamDisplay2DImage.Source)).PixelHeight;

      if ((_beamDisplay2DImage.Source == null) || (maskWidth <= 0) || (_beamDisplay2DImage.ActualWidth <= 0))
      {
        return;
      }

      double xScale = maskWidth / _beamDisplay2DImage.ActualWidth;
      double yScale = maskHeight / _beamDisplay2DImage.ActualHeight;

      // _lastPosition is in grid units, so it goes through screen coordinates into the image
      // element's own space.
      Point location = _beamDisplay2DImage.PointFromScreen(_grid.PointToScreen(_lastPosition));

      double x = location.X * xScale;
      double y = location.Y * yScale;

      decimal value = _positionalStabilityDisplay.GetPixelValue((int)x, (int)y);

      // Example: a position of 100.4 at xScale 2 reads pixel 200, but the displayed X is
      // translated from 200.3.
      x = x - 0.5;
      y = y - 0.5;


      //this is to counteract the translate offset for the sensor.  It should really report this value somehow.
      const string ff = "0.000000e+00";
      _pixelValueText.Text = "X: " + _xCoordTranslator.Translate(x).ToString(ff) + _units + "\nY: " + _yCoordTranslator.Translate(y).ToString(ff) + _units + "\nZ: " + value.ToString();
    }

    /// <summary>
    /// Left-press starts a drag: it closes the tooltip, shows the move cursor, records the start
    /// point and captures the mouse. Right-press toggles the tooltip.
    /// </summary>
    private void _beamDisplay2DImage_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        _pixelValueToolTip.IsOpen = false;
        _beamDisplay2DImage.Cursor = _moveCursor;
        _lastPosition = e.GetPosition(_grid);
        Mouse.Capture(_beamDisplay2DImage);
      }

      if (e.RightButton == MouseButtonState.Pressed)
      {
        //toggles whether or not the tool tip is open
        if (!_pixelValueToolTip.IsOpen || Math.Abs(_pixelValueToolTip.Height) < Double.Epsilon)
        {
          _pixelValueToolTip.IsOpen = true;
          UpdatePixelValue();
        }
        else
        {
          _pixelValueToolTip.IsOpen = false;
        }
      }
    }

    private void _beamDisplay2DImage_LostMouseCapture(object sender, MouseEventArgs e)
    {
      BeamDisplay2DImageLooseFocus();
    }

    private void _beamDisplay2DImage_MouseUp(object sender, MouseButtonEventArgs e)
    {
      BeamDisplay2DImageLooseFocus();
    }

    /// <summary>
    /// Mouse release and loss of capture both end a drag this way; releasing the capture stops
    /// further moves from panning.
    /// </summary>
    private void BeamDisplay2DImageLooseFocus()
    {
      _beamDisplay2DImage.Cursor = Cursors.Arrow;
      Mouse.Capture(null);
    }

    private void _beamDisplay2DImage_MouseEnter(object sender, MouseEventArgs e)
    {
      // Restores the move cursor when the pointer re-enters during a drag.
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        _beamDisplay2DImage.Cursor = _moveCursor;
      }
    }

    private void _beamDisplay2DImage_MouseLeave(object sender, MouseEventArgs e)
    {
      _pixelValueToolTip.IsOpen = false;
    }

    #endregion

    private void _grid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      //bounce pan zoom to activate properly so it doesn't bounce back and forth with beam display behavior
      bool autoPanZoom = _positionalStability.AutoPanZoom;
      _positionalStability.AutoPanZoom = !autoPanZoom;
      _positionalStability.AutoPanZoom = autoPanZoom;
      SetMinMaxTranslation();
      UpdateElements();
    }

    /// <summary>
    /// The wheel zooms only when auto pan/zoom is off, and the raw wheel delta goes straight to the
    /// zoom.
    /// </summary>
    private void window_MouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (_autoPanZoom)
      {
        return;
      }
      _zoom.ZoomScaleBy(e.Delta);
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      // With Ctrl held, plus and minus zoom by 120, the size of one standard wheel notch, and the
      // arrow keys shift the translation by 4. Left and Up add to X and Y, Right and Down subtract
      // from them.
      const int moveAmount = 4; //px per shift
      if (e.Key == Key.Add)
      {
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
          _zoom.ZoomScaleBy(120);
        }
      }
      if (e.Key == Key.Subtract)
      {
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
          _zoom.ZoomScaleBy(-120);
        }
      }
      if (e.Key == Key.Left)
      {
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
          _pan.Translation = new Point(_pan.Translation.X + moveAmount, _pan.Translation.Y);
        }
      }
      if (e.Key == Key.Right)
      {
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
          _pan.Translation = new Point(_pan.Translation.X - moveAmount, _pan.Translation.Y);
        }
      }
      if (e.Key == Key.Down)
      {
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
          _pan.Translation = new Point(_pan.Translation.X, _pan.Translation.Y - moveAmount);
        }
      }
      if (e.Key == Key.Up)
      {
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
          _pan.Translation = new Point(_pan.Translation.X, _pan.Translation.Y + moveAmount);
        }
      }
    }

    /// <summary>
    /// Rebuilds the legend on the main thread: it clears the panel, and returns with it empty when
    /// there is no palette. Colours are looked up with the same index as PaletteValues, so the
    /// palette needs at least as many entries.
    /// </summary>
    private void PaletteChanged(object sender)
    {
      UserInterfaceTask.OnMain.Invoke(() =>
      {
        BitmapEffect effect = CreateReadbleTextEffect();
        _colorLevelsPanel.Children.Clear();
        Color[] colors = _positionalStabilityDisplay.Palette;
        if (colors.GetLength(0) <= 0)
        {
          return;
        }
        List<Range> range = _positionalStabilityDisplay.PaletteValues;

        // The step spreads about 15 labels over the levels from the top down. Example: 256 levels
        // give a step of about 17.07, so indices 255, 237, 220 and so on down to 16 are labelled,
        // and level 0 is then added after the loop.
        double delta = (double)range.Count / 15;
        double levelNum = range.Count - 1;
        while (levelNum >= 0)
        {
          // Each label shows the level's minimum plus one.
          _colorLevelsPanel.Children.Add(CreateColoredText(colors[(int)levelNum], ((range[(int)levelNum].Min + 1).ToString()), effect));
          levelNum -= delta;
        }
        _colorLevelsPanel.Children.Add(CreateColoredText(colors[0], (range[0].Min + 1).ToString(), effect));
      });
    }

    /// <summary>
    /// Resets the service on a thread-pool thread so the UI thread is not blocked.
    /// </summary>
    private async void _reset_Click(object sender, RoutedEventArgs e)
    {
      await Task.Run(() => _positionalStability.Reset());
    }

    /// <summary>
    /// Asks for a CSV file name, then saves the map on a thread-pool thread. A failure is reported
    /// through ErrorDisplay, and the dialog folder still moves to the chosen file's folder.
    /// </summary>
    private async void _save_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new SaveFileDialog
      {
        InitialDirectory = _defaultDirectory,
        DefaultExt = ".csv",
        Filter = Properties.Resources.logFiles + " (.csv)|*.csv|" + Properties.Resources.allFiles + " (*.*)|*.*"
      };
      bool? result = dialog.ShowDialog();
      // Cancelling returns false, and an empty name is also rejected; both leave the map unsaved.
      if (result == false || dialog.FileName == string.Empty)
      {
        return;
      }
      string fileName = dialog.FileName;
      await Task.Run(
          () =>
          {
            try
            {
              _positionalStability.SaveMap(fileName);
            }
            catch (Exception ex)
            {
              ErrorDisplay.DisplayError(ErrorCriticality.UserInteractionRequired, ex, ErrorMessage.UnableToSave);
            }

            _defaultDirectory = Path.GetDirectoryName(fileName);
          }
        );
    }

    /// <summary>
    /// Loads the chosen map on the UI thread and reports any failure through ErrorDisplay.
    /// </summary>
    private void _load_Click(object sender, RoutedEventArgs e)
    {
      var openDialog = new OpenFileDialog
      {
        InitialDirectory = _defaultDirectory,
        DefaultExt = ".csv",
        FileName = "*.csv",
        Filter = Properties.Resources.logFiles + " (.csv)|*.csv|" + Properties.Resources.allFiles + " (*.*)|*.*"
      };
      // Process open file dialog box
      bool? result = openDialog.ShowDialog();
      // Get the selected file name if the Open button was pressed 
      if (result == true && openDialog.FileName != string.Empty)
      {
        try
        {
          _positionalStability.LoadMap(openDialog.FileName);
        }
        catch (Exception ex)
        {
          ErrorDisplay.DisplayError(ErrorCriticality.UserInteractionRequired, ex, ErrorMessage.UnableToLoad);
        }
      }
      // After a cancel the file name stays the wildcard pattern, which has no backslash, so the
      // default folder changes only when a real path was chosen.
      if (openDialog.FileName.Contains("\\"))
      {
        _defaultDirectory = openDialog.FileName.Substring(0, openDialog.FileName.LastIndexOf("\\", StringComparison.Ordinal));
      }
    }
    #endregion

    /// <summary>
    /// A new displayed size changes ShapeScale and the element placement, so every overlay is
    /// recomputed.
    /// </summary>
    private void _beamDisplay2DImage_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      UpdateElements();
    }
  }
}
