using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Fenreria.Controls;
using WebSupergoo.ABCpdf9;
using WebSupergoo.ABCpdf9.Drawing;
using Doc = WebSupergoo.ABCpdf9.Drawing.Page;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Brushes = System.Windows.Media.Brushes;
using Image = WebSupergoo.ABCpdf9.Drawing.Image;
using Pen = WebSupergoo.ABCpdf9.Drawing.Pen;
using Rectangle = System.Drawing.Rectangle;
using System.Windows.Controls;
using EvsaLix.Application;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using DevComponents.WpfDock;
using DevComponents.WpfRibbon;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Printing;
using Fenreria.Interfaces.Report;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Report.UI.Properties;
using Fenreria.Result.UI;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.Shared.UI;
using Fenreria.TreePattern.Interfaces;
using System.Windows.Threading;

namespace Fenreria.Report.UI
{
  public partial class ReportsRibbonBar : RibbonBar, IVisibilityPersistence, IPrint, IDisposable
  {
    #region Constants

    /// <summary>
    /// The font scale factor.
    /// </summary>
    private const double SCALE = 0.85;

    /// <summary>
    /// The page x start position.
    /// </summary>
    private const double PAGE_X_START = 60;

    /// <summary>
    /// The page y start position.
    /// </summary>
    private const double PAGE_Y_START = 60;

    /// <summary>
    /// The height of the section title. 
    /// </summary>
    private const int SECTION_TITLE_HEIGHT = 10;

    /// <summary>
    /// The y offset value.
    /// </summary>
    private const int Y_OFFSET = 10;

    #endregion Constants

    #region Private Members

    /// <summary>
    /// The height of the water mark.
    /// </summary>
    private readonly double _waterMarkHeight = 50;

    /// <summary>
    /// The width of the water mark.
    /// </summary>
    private readonly double _waterMarkWidth = 133;

    /// <summary>
    /// The application information.
    /// </summary>
    private readonly EvsaLix.Application.IApplicationInfo _applicationInfo;

    /// <summary>
    /// The beam gage reference.
    /// </summary>
    private readonly IBeamGage _beamGage;

    /// <summary>
    /// The charts manager.
    /// </summary>
    private readonly IManageCharts _chartsManager;

    /// <summary>
    /// The frame buffer.
    /// </summary>
    private readonly IFrameBuffer _frameBuffer;

    /// <summary>
    /// The length translator.
    /// </summary>
    private readonly ITranslateResults _lengthTranslator;

    /// <summary>
    /// The frame computer manager.
    /// </summary>
    private readonly IManageFrameComputers _mfc;

    /// <summary>
    /// The partition manager is used to maintain a list of different partitions.
    /// </summary>
    private readonly IPartitionManager _partitionManager;

    /// <summary>
    /// True if the partitions exist.
    /// </summary>
    private readonly bool _partitionsExist;

    /// <summary>
    /// The partitions list contains all of the available partitions.
    /// </summary>
    private readonly IList<string> _partitionsList = new List<string>();

    /// <summary>
    /// A directory for the print preview files.
    /// </summary>
    private readonly DirectoryInfo _printPreviewDir;

    /// <summary>
    /// Used to wait until processing is finished.
    /// </summary>
    private readonly ManualResetEvent _processFinished = new ManualResetEvent(false);

    /// <summary>
    /// The server change router for result processing.
    /// </summary>
    private readonly ResultProcessingChangeRouter _processRouter;

    /// <summary>
    /// The report settings.
    /// </summary>
    private readonly IReportSettings _reportSettings;

    /// <summary>
    /// The result engine trunk core logic interface.
    /// </summary>
    private readonly ISupportInterfaceX _resultEngineTrunk;

    /// <summary>
    /// The report router.
    /// </summary>
    private readonly ReportRouter _router = new ReportRouter();

    /// <summary>
    /// The result translator.
    /// </summary>
    private readonly IResultTranslator _transTrunk;

    // The current frame.
    private IFrame _currentFrame;

    /// <summary>
    /// The current page.
    /// </summary>
    private Doc _currentPage;

    // The data source manager is running.
    private bool _dsRunning;

    /// <summary>
    /// Determine if firing from the server.
    /// </summary>
    private bool _firedFromServer;

    /// <summary>
    /// The font family being used.
    /// </summary>
    private string _fontFamily;

    /// <summary>
    /// The font language.
    /// </summary>
    private string _fontLanguage;

    /// <summary>
    /// The font type.
    /// </summary>
    private LanguageType _fontType;

    /// <summary>
    /// The master document.
    /// </summary>
    private PDFDocument _masterDoc;

    /// <summary>
    /// The maximum number of frames in the frame buffer.
    /// </summary>
    private int _maxFramesInFrameBuffer;

    /// <summary>
    /// Number of partitions.
    /// </summary>
    private int _numPartitions;

    /// <summary>
    /// A list of all options in the options menu.
    /// </summary>
    private IDictionary<string, bool> _optionsPartitionDict;

    /// <summary>
    /// The page number.
    /// </summary>
    private int _pageNum;

    /// <summary>
    /// The page x position.
    /// </summary>
    private double _pageXpos;

    /// <summary>
    /// The page y position
    /// </summary>
    private double _pageYpos;
    
    // The water mark image.
    private XImage _watermark;
    
    // The offset of the water mark
    private int _waterMarkOffset = 5;
    #endregion Private Members

    #region Constructor

    /// <summary>
    /// Constructor - Prepares Report Bar for use.
    /// </summary>
    /// <param name="reportCoreLogicTrunk"></param>
    public ReportsRibbonBar(ICoreLogicTrunk reportCoreLogicTrunk)
    {
      // Create a unique id for this panel.
      UniqueKey = Guid.NewGuid().ToString();

      // Get the current culture.
      var culture = SPGlobalization.GetGlobalization().GetCulture;
      // Setting CurrentUICulture before InitializeComponent makes Properties.Resources lookups on
      // this thread use the application's culture.
      Thread.CurrentThread.CurrentCulture = culture;
      Thread.CurrentThread.CurrentUICulture = culture;

      // Sets the ABCpdf license. This must be done first, to support drawing operations and creation of PDF's.
      XSettings.InstallLicense("YOUR_ABCPDF_LICENSE_KEY");

      // Required, needed to load this code-behind.
      InitializeComponent();

      // Get the ReportCoreLogicTrunk.
      _applicationInfo =
        reportCoreLogicTrunk.GetInterface<EvsaLix.Application.IApplicationInfo>(
          ApplicationInterfaces.APPLICATION_INFO.ToString());

      // Get the report settings.
      _reportSettings = reportCoreLogicTrunk.GetInterfaceX(ReportInterfaces.REPORT_SETTINGS.ToString()) as IReportSettings;

      // Make sure we got the report settings.
      if (_reportSettings == null) throw new InvalidOperationException("ReportsRibbonBar was unable to get the ReportSettings from the trunk");

      // Establish event routers for report setting changes.
      _router.ReportResultsChange += ReportResultsChanged;
      _router.ReportBeamDisplay2DChange += ReportBeamDisplay2DChanged;
      _router.ReportBeamDisplay3DChange += ReportBeamDisplay3DChanged;
      _router.ReportCommentChange += ReportCommentChanged;
      _router.ReportSetupChange += ReportSetupChanged;
      _router.ReportSeparatePagesChange += ReportSeparateChanged;

      // Oscilloscope builds never hook the profile, stability or strip chart handlers. Camera
      // builds also skip histogram, delta and partition handlers, so those checkboxes are never
      // updated from the settings.
      if (_applicationInfo.ApplicationType != ApplicationTypes.Oscilloscope)
      {
        _router.ReportPositionalStabilityChange += ReportPositionalStabilityChanged;
        _router.ReportStripChartsChange += ReportStripChartsChanged;
        _router.ReportBeamProfileXChange += ReportBeamProfileXChanged;
        _router.ReportBeamProfileYChange += ReportBeamProfileYChanged;
        if (_applicationInfo.ApplicationType != ApplicationTypes.Camera)
        {
          _router.ReportHistogramChange += ReportHistogramChanged;
          _router.ReportCenterDeltaChange += ReportDeltaCenterChaged;
          _router.ReportCenterDeltaXChange += ReportDeltaCenterXChaged;
          _router.ReportCenterDeltaYChange += ReportDeltaCenterYChaged;
          _router.ReportPeakDeltaChange += ReportPeakDeltaChanged;
          _router.ReportPeakDeltaXChange += ReportPeakDeltaXChanged;
          _router.ReportPeakDeltaYChange += ReportPeakDeltaYChanged;
          _router.ReportPartitionsDictChange += ReportPartitionsDictChanged;
        }
      }

      // Handle events.
      if (!_reportSettings.AddCallback(_router))
        throw new InvalidOperationException("ReportsRibbonBar was unable to register for ReportSettings change events");
      // Every handler is attached before EventRefresh, so the current settings reach the
      // checkboxes at startup.
      _reportSettings.EventRefresh(_router);

      // Get the core-logic trunk i.e. BeamGage
      var coreLogic = reportCoreLogicTrunk.GetInterfaceX(BeamGageInterfaces.BEAMGAGE_TRUNK.ToString()) as ICoreLogicTrunk;

      // Make sure we got the trunk.
      if (coreLogic == null)
        throw new InvalidOperationException("ReportsRibbonBar was unable to get BeamGage out of the ReportsCoreLogicTrunk");

      // Get the result engine trunk.
      _resultEngineTrunk = coreLogic.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportInterfaceX;

      // Make sure we got the result engine trunk.
      if (_resultEngineTrunk == null)
        throw new InvalidOperationException("ReportsRibbonBar was unable to get the ResultEngine from BeamGage");

      // Used to handle processing completed events in the Result Engine.
      _processRouter = new ResultProcessingChangeRouter();
      
      // Get the process monitor
      var processMonitor = _resultEngineTrunk.GetInterfaceX(ResultEngineInterfaces.PROCESSOR_MONITOR.ToString()) as IMonitorProcesses;
      if (processMonitor == null)
        throw new InvalidOperationException("ReportsRibbonBar was unable to get the ProcessMonitor from the ResultEngine");

      // Partitions exist only for Laser applications. Otherwise _partitionManager, _transTrunk and
      // _lengthTranslator stay null.
      _partitionsExist = _applicationInfo.ApplicationType == ApplicationTypes.Laser;

      // Get the partition manager, we need this to handle partitions.
      if (_partitionsExist)
      {
        // Get the partition manager interface.
        _partitionManager = _resultEngineTrunk.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager;
        if (_partitionManager == null)
          throw new InvalidOperationException("ReportsRibbonBar was unable to get the PartitionManager from the ResultEngine");
        
        // Hook partition change events.
        var partitionsRouter = new PartitionsChangeRouter();
        if (!_partitionManager.AddCallback(partitionsRouter))
          throw new InvalidOperationException("ReportsRibbonBar was unable to register for PartitionManager change events");
        partitionsRouter.NumPartitionsChange += NumPartitionsChanged;
        partitionsRouter.PartitionNameChange += PartitionNameChanged;
        // The handlers are attached before EventRefresh, so the initial partition count and names
        // come through.
        _partitionManager.EventRefresh(partitionsRouter);

        // Get the translator trunk and length conversion.
        _transTrunk = coreLogic.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR)) as IResultTranslator;
        if (_transTrunk == null)
          throw new InvalidOperationException("ReportsRibbonBar was unable to find the translator trunk");
        _lengthTranslator = _transTrunk.GetInterfaceX(ResultTranslatorInterfaces.LENGTH_TRANSLATOR.ToString()) as ITranslateResults;
        if (_lengthTranslator == null)
          throw new InvalidOperationException("ReportsRibbonBar was unable to find the length translator");
      }

      // If we are unable to register for process monitor events, let the user know.
      if (!processMonitor.AddCallback(_processRouter))
        throw new InvalidOperationException("ReportsRibbonBar was uable to register for ProcessMonitor change events");

      // Get the charts manager.
      _chartsManager = coreLogic.GetInterfaceX(ChartsInterfaces.CHART_MANAGER.ToString()) as IManageCharts;
      if (_chartsManager == null)
        throw new InvalidOperationException("ReportsRibbonBar was unable to get the Charts Manager from BeamGage");

      // Get the DataSource trunk.
      var dataSourceTrunk = coreLogic.GetInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString()) as ICoreLogicTrunk;
      if (dataSourceTrunk == null)
        throw new InvalidOperationException("ReportsRibbonBar was unable to get the DataSourceTrunk from BeamGage");

      // Get the frame computer manager.
      _mfc = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString()) as IManageFrameComputers;
      if (_mfc == null)
        throw new InvalidOperationException("ReportsRibbonBar was unable to get the FrameComputerManager from the DataSourceTrunk");

      // Get the frame buffer manager.
      _frameBuffer = dataSourceTrunk.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString()) as IFrameBuffer;
      if (_frameBuffer == null)
        throw new InvalidOperationException("ReportsRibbonBar was unable to get the FrameBuffer from the DataSourceTrunk");

      // Subscribe to frame buffer events.
      var fbRouter = new FrameBufferRouter();
      if (!_frameBuffer.AddCallback(fbRouter))
        throw new InvalidOperationException("ReportsRibbonBar was unable to register for FrameBuffer change events");
      fbRouter.BufferSize += frameBufferRouter_BufferSize;
      fbRouter.FrameServe += frameBufferRouter_FrameServe;
      
      // Subscribe to source start / stop events.
      var rteStartStopRouter = new SourceStartStopChangeRouter();
      if (!dataSourceTrunk.AddCallback(rteStartStopRouter))
        throw new InvalidOperationException("ReportsRibbonBar was unable to register for SourceStartStop change events");
      rteStartStopRouter.SourceStatusChange += SourceStatusChanged;

      // setup defaults
      _fromFrameEdit.Value = 1;
      _numFramesEdit.Value = 1;

      // Make sure these do not have decimals.
      _fromFrameEdit.Precision = 0;
      _numFramesEdit.Precision = 0;

      // get BeamGage
      _beamGage = reportCoreLogicTrunk.GetInterfaceX(BeamGageInterfaces.BEAMGAGE_TRUNK.ToString()) as IBeamGage;
      
      // Make sure we got beam gage.
      if (_beamGage == null)
        throw new InvalidOperationException("ReportsRibbonBar was unable to get the BeamGage trunk from the ReportCoreLogicTrunk");

      _fromFrameEdit.Value = _frameBuffer.CurrentFrameNum;
      // Upper bound for the from-frame and frame-count edits.
      _maxFramesInFrameBuffer = _frameBuffer.NumFrames;
      // start with the current frame
      _currentFrame = _frameBuffer.GetFrame(_frameBuffer.CurrentFrameNum);

      // Load the water mark.
      LoadWaterMark();
      
      // Setups the culture for the report.
      SetupCulture(culture);

      // Create the print preview directory.
      _printPreviewDir = Directory.CreateDirectory(_applicationInfo.DataFileInfo.DefaultDirectory + "\\PrintPreviewFiles\\");
      // The directory is hidden. Print recreates it if it is gone, and Dispose deletes it
      // recursively.
      _printPreviewDir.Attributes = FileAttributes.Hidden;
    }

    #endregion Constructor

    #region Properties

    /// <summary>
    /// The current y position on the page.
    /// </summary>
    private double PageYPos
    {
      get { return _pageYpos; }
      set
      {
        // The setter ignores only differences below Double.Epsilon, so in practice any real change
        // is stored.
        if (Math.Abs(value - _pageYpos) < Double.Epsilon)
          return;
        _pageYpos = value;
      }
    }

    /// <summary>
    /// The unique id of this panel.
    /// </summary>
    public string UniqueKey { get; }

    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Ability to print the current report.
    /// </summary>
    public async Task Print()
    {
      if ( !_printPreviewDir.Exists )
      {
        // Create the print preview directory.
        var printPreviewDir = Directory.CreateDirectory(_applicationInfo.DataFileInfo.DefaultDirectory + "\\PrintPreviewFiles\\");
        printPreviewDir.Attributes = FileAttributes.Hidden;
      }

      // Tell the user to wait while we create the report.
      using (MouseCursorOverride.Wait)
      {
        var doc = new PDFDocument();
        // At 72 dpi without rescaling the captured images come out small, so 96 dpi is used.
        doc.Doc.Rendering.DotsPerInch = 96; // if 72 dpi and no rescaling then the report is pretty small.
        await CreateReport(doc);

        // Create the full path.
        var printPreviewPath = _printPreviewDir.FullName + Guid.NewGuid() + ".pdf";

        // save the report to disk and then open it with the default app.
        doc.Save(printPreviewPath, true);

        // Make it hidden and temporary.
        File.SetAttributes(printPreviewPath, FileAttributes.Hidden | FileAttributes.Temporary);

        // Create the process.
        var p = new Process
        {
          StartInfo = { FileName = printPreviewPath },
          EnableRaisingEvents = false
        };

        // The preview is written under a new GUID file name marked Hidden and Temporary. Starting
        // the .pdf path opens it in the associated viewer. Any failure is reported in the message
        // bar.
        try
        {
          // Start the pdf reader.
          p.Start();
        }
        catch (Exception ex)
        {
          // Display the error.
          ErrorDisplay.DisplayError(ErrorCriticality.Critical, new Exception("Unable to create Print Preview\nError: " + ex.Message), ErrorMessage.None);
        }
      }
    }

    /// <summary>
    /// String describing visibility persistence.
    /// </summary>
    public string VisibilityPersistenceString
    {
      get { return "PRINT_FRAME"; }
    }
    
    #endregion Public Methods

    #region Private Event Handlers

    /// <summary>
    /// Event handler for handling a change in the number of partitions.
    /// </summary>
    /// <param name="sender">PartitionManager</param>
    private void NumPartitionsChanged(object sender)
    {
      // The count is stored on the event's thread. The name list is rebuilt on the main thread.
      var pm = sender as IPartitionManager;

      // Make sure we are able to cast it to an IPartitionManager
      if (pm == null)
        return;

      // Get the new number of partitions.
      _numPartitions = pm.NumPartitions;

      // Invoke on to the main thread.
      UserInterfaceTask.OnMain.Invoke( async () =>
      {
        await UpdatePartitionsList(pm);
      } );
    }

    /// <summary>
    /// Event for when the partition name has changed. 
    /// </summary>
    /// <param name="sender"> The partition manager.</param>
    private void PartitionNameChanged(object sender)
    {
      var pm = sender as IPartitionManager;

      // Make sure we can cast the sender to a IPartitionManager
      if (pm == null)
        return;

      // Invoke on to the main thread.
      // Need to kick this off since we have to run asynchronously to the UI being changed.
      UserInterfaceTask.OnMain.Invoke(async () =>
      {
        await UpdatePartitionsList(pm);
      });
    }

    /// <summary>
    /// Sets the list of partitions.
    /// </summary>
    /// <param name="pm">The partition manager.</param>
    private async Task UpdatePartitionsList(IPartitionManager pm)
    {
      // Update the list of partitions.
      // The names are read off the UI thread. The list is rebuilt after the await, back on the
      // calling context, and UpdateOptionsList then runs there too.
      var partitions = await Task.Run(() => new List<string>(pm.GetPartitionNames()));
      _partitionsList.Clear();
      foreach (var partition in partitions)
      {
        _partitionsList.Add(partition);
      }

      // Find the different partitions and update the options menu.
      UpdateOptionsList(FindDifferencesInPartionsList());
    }
    
    #endregion Private Event Handlers
    
    #region Private Helper Functions

    /// <summary>
    /// Configure language support of the ABCpdf library for specific environments.
    /// </summary>
    /// <param name="info">Information on the current culture.</param>
    private void SetupCulture(CultureInfo info)
    {
      // Japanese.
      if (info.Name.StartsWith("ja"))
      {
        // The font family goes to EmbedFont. The language name goes into the HTML font tags.
        _fontFamily = "Meiryo";
        _fontType = LanguageType.Japanese;
        _fontLanguage = "Japanese";
      }

      // Simplified Chinese.
      else if (info.Name.StartsWith("zh"))
      {
        _fontFamily = "SimSun";
        _fontType = LanguageType.ChineseS;
        _fontLanguage = "ChineseS";
      }

      // Assume English otherwise
      else
      {
        _fontFamily = "Arial";
        _fontType = LanguageType.Unicode;
        _fontLanguage = "Unicode";
      }
    }

    /// <summary>
    /// Loads the image for the water mark. 
    /// </summary>
    private void LoadWaterMark()
    {
      // The overlay image moves up if the water mark is there.
      _waterMarkOffset = 15;

      // Get the image we should use for the water mark.
      var uri = _applicationInfo.GraphicsInfo.LogoSource;

      // Get the water mark bitmap source.
      var watermark = new BitmapImage(uri);

      // Encode the bitmap into a memory stream.
      var enc = new BmpBitmapEncoder();
      enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(watermark));
      var memoryStream = new MemoryStream();
      enc.Save(memoryStream);

      // Create the water mark image.
      var xReadOptions = new XReadOptions();
      // The logo is passed through a BMP in memory so ABCpdf can read it. With a watermark, the
      // footer rule moves up to 15 points above the logo.
      _watermark = XImage.FromStream(memoryStream, xReadOptions);
    }

    /// <summary>
    /// Event for when the buffer size has changed.
    /// </summary>
    /// <param name="sender">thee frame buffer.</param>
    private void frameBufferRouter_BufferSize(object sender)
    {
      var frameBuffer = sender as IFrameBuffer;

      // Make sure we are able to get the frame buffer.
      if (frameBuffer == null) return;

      // Set the maximum number of frames we can borrow from.
      _maxFramesInFrameBuffer = frameBuffer.NumFrames;

      // Invoke on to the main thread.
      UserInterfaceTask.OnMain.Invoke(() =>
      {
        // The from-frame is reset to the current frame only when it lies beyond the new buffer
        // size.
        if (_fromFrameEdit.Value > _maxFramesInFrameBuffer)
        {
          _fromFrameEdit.Value = frameBuffer.CurrentFrameNum;
        }
      });
    }

    /// <summary>
    /// Event for when the frame buffer has served up new frame.
    /// </summary>
    /// <param name="sender">The frame buffer.</param>
    private void frameBufferRouter_FrameServe(object sender)
    {
      var fb = sender as IFrameBuffer;

      // Serve events are ignored while the source runs. Any failure while reading the frame is
      // swallowed.
      if (fb == null) return;

      // Don't bother updating when ds is running
      if (_dsRunning) return;

      // Invoke this change to the main system thread.
      try
      {
        // Get the last distributed frame.
        var lastFrame = fb.LastDistributedFrame;

        UserInterfaceTask.OnMain.Invoke(() =>
        {
          _currentFrame = lastFrame;
          _fromFrameEdit.Value = fb.CurrentFrameNum;
        });
      }
      catch
      {
        // ignored
      }
    }

    #region Report Setting Change Events

    /// <summary>
    /// Event for when the results flag state has changed. 
    /// </summary>
    /// <param name="results">New results flag state.</param>
    private void ReportResultsChanged(bool results)
    {
      UserInterfaceTask.OnMain.Invoke(() => _resultOption.IsChecked = results);
    }

    /// <summary>
    /// Event for when the beam display 2D flag state has changed. 
    /// </summary>
    /// <param name="beamDisplay2D">New beam display 2D flag state.</param>
    private void ReportBeamDisplay2DChanged(bool beamDisplay2D)
    {
      UserInterfaceTask.OnMain.Invoke(() => _beamDisplay2DOption.IsChecked = beamDisplay2D);
    }

    /// <summary>
    /// Event for when the beam display 3D flag state has changed.
    /// </summary>
    /// <param name="beamDisplay3D">New beam display 3D flag state.</param>
    private void ReportBeamDisplay3DChanged(bool beamDisplay3D)
    {
      UserInterfaceTask.OnMain.Invoke(() => _beamDisplay3DOption.IsChecked = beamDisplay3D);
    }

    /// <summary>
    /// Event for when the histogram flag state has changed.
    /// </summary>
    /// <param name="histogram">New histogram flag state.</param>
    private void ReportHistogramChanged(bool histogram)
    {
      UserInterfaceTask.OnMain.Invoke(() => _histogramOption.IsChecked = histogram);
    }

    /// <summary>
    /// Event for when the beam profile X flag state has changed.
    /// </summary>
    /// <param name="beamProfileX">New beam profile X flag state.</param>
    private void ReportBeamProfileXChanged(bool beamProfileX)
    {
      UserInterfaceTask.OnMain.Invoke(() => _beamProfileXOption.IsChecked = beamProfileX);
    }

    /// <summary>
    /// Event for when the beam profile Y flag state has changed.
    /// </summary>
    /// <param name="beamProfileY">New beam profile Y flag state.</param>
    private void ReportBeamProfileYChanged(bool beamProfileY)
    {
      UserInterfaceTask.OnMain.Invoke(() => _beamProfileYOption.IsChecked = beamProfileY);
    }

    /// <summary>
    /// Event for when the positional stability flag state has changed.
    /// </summary>
    /// <param name="positionalStability"></param>
    private void ReportPositionalStabilityChanged(bool positionalStability)
    {
      UserInterfaceTask.OnMain.Invoke(() => _stabilityOption.IsChecked = positionalStability);
    }

    /// <summary>
    /// Event for when the strip charts flag state has changed.
    /// </summary>
    /// <param name="charts">New strip charts flag state.</param>
    private void ReportStripChartsChanged(bool charts)
    {
      UserInterfaceTask.OnMain.Invoke(() => _stripChartOption.IsChecked = charts);
    }

    /// <summary>
    /// Event for when the delta center flag state has changed. 
    /// </summary>
    /// <param name="deltaCenter">New delta center flag state.</param>
    private void ReportDeltaCenterChaged(bool deltaCenter)
    {
      UserInterfaceTask.OnMain.Invoke(() => _deltaCenterOption.IsChecked = deltaCenter);
    }

    /// <summary>
    /// Event for when the delta center x flag state has changed.
    /// </summary>
    /// <param name="deltaCenterX">New delta center x flag state.</param>
    private void ReportDeltaCenterXChaged(bool deltaCenterX)
    {
      UserInterfaceTask.OnMain.Invoke(() => _deltaCenterOptionX.IsChecked = deltaCenterX);
    }

    /// <summary>
    /// Event for when the delta center y flag state has changed.
    /// </summary>
    /// <param name="deltaCenterY">New delta center y flag state.</param>
    private void ReportDeltaCenterYChaged(bool deltaCenterY)
    {
      UserInterfaceTask.OnMain.Invoke(() => _deltaCenterOptionY.IsChecked = deltaCenterY);
    }

    /// <summary>
    /// Event for when the peak delta flag state has changed.
    /// </summary>
    /// <param name="peakDelta">New peak delta flag state.</param>
    private void ReportPeakDeltaChanged(bool peakDelta)
    {
      UserInterfaceTask.OnMain.Invoke(() => _deltaPeakOption.IsChecked = peakDelta);
    }

    /// <summary>
    /// Event for when the peak delta x flag state has changed.
    /// </summary>
    /// <param name="peakDeltaX">New peak delta x flag state.</param>
    private void ReportPeakDeltaXChanged(bool peakDeltaX)
    {
      UserInterfaceTask.OnMain.Invoke(() => _deltaPeakOptionX.IsChecked = peakDeltaX);
    }

    /// <summary>
    /// Event for when the peak delta y flag state has changed.
    /// </summary>
    /// <param name="peakDeltaY">New peak delta y flag state.</param>
    private void ReportPeakDeltaYChanged(bool peakDeltaY)
    {
      UserInterfaceTask.OnMain.Invoke(() => _deltaPeakOptionY.IsChecked = peakDeltaY);
    }

    /// <summary>
    /// Event for when the comment flag state has changed.
    /// </summary>
    /// <param name="comment">The new comment flag state.</param>
    private void ReportCommentChanged(bool comment)
    {
      UserInterfaceTask.OnMain.Invoke(() => _commentOption.IsChecked = comment);
    }

    /// <summary>
    /// Event for when the setup flag state has changed.
    /// </summary>
    /// <param name="setup">The new setup flag state.</param>
    private void ReportSetupChanged(bool setup)
    {
      UserInterfaceTask.OnMain.Invoke(() => _setupOption.IsChecked = setup);
    }

    /// <summary>
    /// Event for when the partitions dictionary has changed.
    /// </summary>
    /// <param name="sender">The ReportSettings object or a dictionary of the partitions.</param>
    private void ReportPartitionsDictChanged(object sender)
    {
      // Don't be bothered with this if firing out to
      // the server.
      if (_firedFromServer)
        return;

      // Make sure the options partition dictionary isn't empty.
      if (_optionsPartitionDict == null)
      {
        // The dictionary can be created here or in UpdateOptions, whichever runs first.
        _optionsPartitionDict = new Dictionary<string, bool>();
      }

      // See if we've been fired with a dictionary, if so use it to redefine our ptition dictionary
      var newDict = sender as Dictionary<string, bool>;
      if (newDict != null)
      {
        // Update the options partition diction with the new diction.
        foreach (var key in newDict.Keys)
        {
          // Only keys not already present are merged in, so existing checked states win.
          if (!_optionsPartitionDict.ContainsKey(key))
            _optionsPartitionDict.Add(key, newDict[key]);
        }
      }

      // Take care of the full frame results checkbox
      _optionsPartitionDict["Full Frame"] = _reportSettings.Results;
    }

    /// <summary>
    /// Event for when the separate pages flag state has changed.
    /// </summary>
    /// <param name="seperate">The new separate pages flag state.</param>
    private void ReportSeparateChanged(bool seperate)
    {
      UserInterfaceTask.OnMain.Invoke(() => _seperate.IsChecked = seperate);
    }

    #endregion Report Setting Change Events

    #endregion Private Helper Functions

    #region Report creation

    /// <summary>
    /// Event for when the print button is clicked.
    /// </summary>
    /// <param name="sender">_printButton</param>
    /// <param name="e">Event Arguments</param>
    private async void _printButton_Click(object sender, RoutedEventArgs e)
    {
      // Print the current report.
      await Print();
    }

    /// <summary>
    /// Event for when the save button is clicked in the ribbon bar.
    /// </summary>
    /// <param name="sender">The _saveButton.</param>
    /// <param name="e">Event arguments for the button click.</param>
    private async void _saveButton_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new SaveFileDialog
      {
        DefaultExt = ".pdf",
        InitialDirectory = _applicationInfo.DataFileInfo.DefaultDirectory,
        Filter = Properties.Resources.pdfFiles + " (*.pdf)|*.pdf"
      };

      var result = dialog.ShowDialog();

      // Don't do anything if we don't have a filename.
      if (result == null || !(bool)result) return;

      using (MouseCursorOverride.Wait)
      {
        try
        {
          // check to see if file is locked
          var fi = new FileInfo(dialog.FileName);
          // An existing file is opened once to detect a lock before any report work starts. A
          // locked file shows an error and nothing is generated.
          if (fi.Exists)
          {
            // open file to see if it is locked. will throw an exception if it is.
            using (fi.Open(FileMode.Open)) { }
          }
        }
        catch (Exception ex)
        {
          ErrorDisplay.DisplayError(ErrorCriticality.Critical, ex, ErrorMessage.None);
          return;
        }

        var doc = new PDFDocument();
        // The file is opened before the report is built. It is disposed in finally even if
        // generation fails.
        var stream = dialog.OpenFile();
        try
        {
          // Generate the report.
          await CreateReport(doc);

          // Save the report out to disk
          await Task.Run( () => doc.Save(stream, true) );
        }
        finally
        {
          if (stream != null) stream.Dispose();
        }
      }
    }

    /// <summary>
    /// Creates a report based on the settings and configuration.
    /// </summary>
    /// <param name="doc">The document to create the report.</param>
    private async Task CreateReport(PDFDocument doc)
    {
      // Update the options prior to creating a report.
      UpdateOptions();

      // set the master doc
      _masterDoc = doc;
      _pageNum = 0;

      // set the active partition
      var activePartition = "Full Frame";
      // Without partitions (non-Laser applications), the only key used is "Full Frame".
      if (_partitionsExist)
      {
        // Get the active partition.
        activePartition = _partitionManager.ActivePartition;
      }
      
      // Check to see if results have already been serverd for statistics "mean", "sample size", etc.
      var oneTimeWindowAdded = false;

      // Get the current frame number.
      var currentFrameNum = _frameBuffer.CurrentFrameNum;

      // The starting number.
      var startFrame = currentFrameNum;

      // start one based
      var numFrames = (int)_numFramesEdit.Value;
      // The per-frame bookmark prefix is used only for multi-frame reports. With one frame, every
      // section bookmark is top-level.
      var bookMarkFrameId = numFrames > 1 ? Properties.Resources.frameID : string.Empty;

      // Setup so we know when we are done.
      _processRouter.ProcessingFinish += _processRouter_ProcessingFinish;

      // Save the number of frames until the current frame if it is different than the first.
      int? fromFrame = _fromFrameEdit.Value != currentFrameNum ? (int)_fromFrameEdit.Value : null;

      // Compute the frame
      await Task.Run(() => 
      {
        // if starting frame is different than current start recomputing
        if (fromFrame != null)
        {
          // ComputeFrame only starts processing; the worker waits on _processFinished, which
          // _processRouter_ProcessingFinish sets. That handler is subscribed just above, before
          // any compute, so the finish event cannot be missed. The event is Reset before each
          // ComputeFrame so that a Set left over from earlier processing does not release WaitOne
          // early. The same Reset, ComputeFrame, WaitOne order is repeated when moving to the next
          // frame below.
          startFrame = (int)fromFrame;

          // Reset the event we use to determine if the frame is processed.
          _processFinished.Reset();

          // Now go and compute the frame.
          _mfc.ComputeFrame(_frameBuffer.GetFrame(startFrame));

          // Wait for the compute frame to finish.
          _processFinished.WaitOne();
        }

        // get the current frame
        _currentFrame = _frameBuffer.GetFrame(_frameBuffer.CurrentFrameNum);
      });

      // Add new page.
      AddNewPage();

      // rwmTemp starts as the same reference as rwm. Reference equality (rwmTemp == rwm) later
      // means "no partition copy made yet". A copy is built only when a non-active partition is
      // checked.
      var rwm = _beamGage.GetInterfaceX(BeamGageInterfaces.RESULT_WINDOW_MANAGER.ToString()) as ResultsWindowManager;
      var rwmTemp = rwm;

      // Create the setup page if it is requested.
      if (_setupOption.IsChecked)
      {
        // Create the setup.
        await CreateSetup();
      }

      // Go for each frame.
      for (var i = 0; i < numFrames; i++)
      {
        // if the current frame has data check all the options
        if (_currentFrame.HasData)
        {
          if (bookMarkFrameId != string.Empty)
          {
            // Remove the extra parts of the frame number.
            var bits = bookMarkFrameId.Split(new[] { "ID" }, StringSplitOptions.None);
            // Splitting on "ID" throws away the sequence number appended for the previous frame,
            // so the prefix does not grow from frame to frame. The trailing backslash makes the
            // sections added next nest under this frame's bookmark.
            bookMarkFrameId = bits[0] + " ID " + _currentFrame.SequenceID + "\\";
          }

          // Check if the beam display 2D is checked to be added.
          if (_beamDisplay2DOption.IsChecked && _beamDisplay2DOption.Visibility == Visibility.Visible)
          {
            CheckPositionAddPage();
            CreateDisplayWindow(Properties.Resources.beamDisplay, "_beamDisplay2DDockWindow", bookMarkFrameId);
          }

          //Check if the beam display 3D is checked to be added.
          if (_beamDisplay3DOption.IsChecked && _beamDisplay3DOption.Visibility == Visibility.Visible)
          {
            CheckPositionAddPage();
            CreateDisplayWindow(Properties.Resources.beamDisplay, "_beamDisplay3DDockWindow", bookMarkFrameId);
          }

          // Check if beam profile X is checked to be added
          if (_beamProfileXOption.IsChecked && _beamProfileXOption.Visibility == Visibility.Visible)
          {
            CheckPositionAddPage();
            CreateDisplayWindow(Properties.Resources.beamProfile, "BeamProfileGraphDockWindow1", bookMarkFrameId);
          }

          // Check if beam profile Y is checked to be added
          if (_beamProfileYOption.IsChecked && _beamProfileYOption.Visibility == Visibility.Visible)
          {
            CheckPositionAddPage();
            CreateDisplayWindow(Properties.Resources.beamProfile, "BeamProfileGraphDockWindow2", bookMarkFrameId);
          }

          // Check if positional stability is checked to be added
          if (_stabilityOption.IsChecked && _stabilityOption.Visibility == Visibility.Visible && !oneTimeWindowAdded)
          {
            // Positional stability and strip charts are added only once, on the first frame that
            // has data. oneTimeWindowAdded is set at the end of that frame.
            CheckPositionAddPage();
            CreateDisplayWindow(Properties.Resources.charts, "_positionalStabilityDockWindow", string.Empty);
          }

          // Check if the histogram is checked to be added.
          if (_histogramOption.IsChecked && _histogramOption.Visibility == Visibility.Visible)
          {
            CheckPositionAddPage();
            CreateDisplayWindow(Properties.Resources.charts, "_histogramDockWindow", bookMarkFrameId);
          }

          // Check if strip chart is checked to be added
          if (_stripChartOption.IsChecked && _stripChartOption.Visibility == Visibility.Visible && !oneTimeWindowAdded)
          {
            CheckPositionAddPage();
            CreateStripChartWindows();
          }

          // Check to see if the reportSettings want the full frame results.
          if (_optionsPartitionDict[activePartition])
          {
            // Check the position on the report to decide if a new page needs to be added.
            CheckPositionAddPage();

            // Build display name for 
            var sectionTitle = _partitionManager == null || _partitionManager.NumPartitions == 1 ? Properties.Resources.results : Properties.Resources.results + " (" + activePartition + ")";
            // Statistics columns appear only in the table for the first frame (i == 0). This
            // indexer needs the active partition as a key. UpdateOptions, called at the start of
            // CreateReport, guarantees the "Full Frame" key and a key for every name in
            // _partitionsList.
            CreateResults(sectionTitle, bookMarkFrameId, i == 0, rwmTemp);
          }

          if (_partitionsExist)
          {
            // Iterate over the partitions.
            // This will generate a result table for each partition.
            foreach (var partition in _optionsPartitionDict.Keys)
            {
              if (partition == activePartition) continue;

              if (_optionsPartitionDict[partition])
              {
                // Only make copies of the result windows if we need to
                if (rwmTemp == rwm)
                {
                  // The copy gets the original's state before the original is detached from the
                  // partition manager. The copy's results are then taken online. Switching
                  // ActivePartition below drives the tables for the copy, not for the user's own
                  // result windows.
                  rwmTemp = new ResultsWindowManager(_resultEngineTrunk, _transTrunk, null);

                  // Restore the state of the window.
                  rwmTemp.SetState(rwm.GetState());

                  // Disconnect it from the partition manager
                  rwm.DetachFromPartitionManager();

                  // Take all of the results online.
                  await rwmTemp.SetVisibleResultsOnline();
                }

                // Each checked partition is made active before its table is drawn. The user's
                // active partition is restored after the loop.
                _partitionManager.ActivePartition = partition;
                ResetMasterDocRect();
                CheckPositionAddPage();
                CreateResults(partition + " " + Properties.Resources.results, bookMarkFrameId, false, rwmTemp);
              }
            }

            if (_partitionManager.ActivePartition != activePartition)
            {
              _partitionManager.ActivePartition = activePartition;
            }
          }

          // Check if Delta Center is checked to be included in the report.
          if (_deltaCenterOption.IsChecked && _deltaCenterOption.Visibility == Visibility.Visible)
          {
            ResetMasterDocRect();
            CheckPositionAddPage();
            CreateDeltaTable("CentroidPositionPoint", bookMarkFrameId);
          }

          // Check if Delta Center X is checked to be included in the report.
          if (_deltaCenterOptionX.IsChecked && _deltaCenterOptionX.Visibility == Visibility.Visible)
          {
            ResetMasterDocRect();
            CheckPositionAddPage();
            CreateDeltaTable("centroidX", bookMarkFrameId);
          }

          // Check if Delta Center Y is checked to be included in the report.
          if (_deltaCenterOptionY.IsChecked && _deltaCenterOptionY.Visibility == Visibility.Visible)
          {
            ResetMasterDocRect();
            CheckPositionAddPage();
            CreateDeltaTable("centroidY", bookMarkFrameId);
          }

          // Check if Delta Peak is checked to be included in the report.
          if (_deltaPeakOption.IsChecked && _deltaPeakOption.Visibility == Visibility.Visible)
          {
            ResetMasterDocRect();
            CheckPositionAddPage();
            CreateDeltaTable("PeakPositionPoint", bookMarkFrameId);
          }

          // Check if Delta Peak X is checked to be included in the report.
          if (_deltaPeakOptionX.IsChecked && _deltaPeakOptionX.Visibility == Visibility.Visible)
          {
            ResetMasterDocRect();
            CheckPositionAddPage();
            CreateDeltaTable("peakLocX", bookMarkFrameId);
          }

          // Check if Delta Peak Y is checked to be included in the report.
          if (_deltaPeakOptionY.IsChecked && _deltaPeakOptionY.Visibility == Visibility.Visible)
          {
            ResetMasterDocRect();
            CheckPositionAddPage();
            CreateDeltaTable("peakLocY", bookMarkFrameId);
          }

          // Should we show the comments
          if (_commentOption.IsChecked && _commentOption.Visibility == Visibility.Visible && _currentFrame.Comment != string.Empty)
          {
            ResetMasterDocRect();

            // Without separate pages, the comment is pushed to a new page when it would not fit.
            // The room reserved below it is 120 points plus 12 points for every full 80
            // characters. For a 200-character comment: 200 / 80 = 2, so 120 + 24 = 144 points are
            // kept free above the page bottom.
            if (!_seperate.IsChecked && PageYPos + 15 > _currentPage.Height - (120 + (12 * (_currentFrame.Comment.Length / 80))))
            {
              AddNewPage();
            }
            else
            {
              CheckPositionAddPage();
            }

            AddComment(bookMarkFrameId);
          }

          // Check to see if the multiple frames option was selected.
          if (startFrame == _maxFramesInFrameBuffer)
          {
            // Frame numbers wrap. When startFrame reaches _maxFramesInFrameBuffer it becomes 0, so
            // the ++startFrame below yields 1. For example, with a 10-frame buffer, from-frame 9
            // and 4 frames, the report uses frames 9, 10, 1, 2. No compute happens after the last
            // frame.
            startFrame = 0;
          }

          // Don't do this for the last frame to be used.
          if( (i + 1) < numFrames)
          {
            // Recompute the frame.
            await Task.Run(() =>
            {
              // Reset the handle.
              _processFinished.Reset();

              // Compute the frame.
              _mfc.ComputeFrame(_frameBuffer.GetFrame(++startFrame));

              // Wait for the event to go off.
              _processFinished.WaitOne();

              // Get the current frame once finished.
              _currentFrame = _frameBuffer.GetFrame(_frameBuffer.CurrentFrameNum);
            });
            
            // Add new page only if it is a new frame based on the criteria given.
            if (!_seperate.IsChecked && _currentFrame.HasData)
            {
              ResetMasterDocRect();
              // Without separate pages, each frame with data after the first starts on a new page.
              // With separate pages, CheckPositionAddPage does the page breaks.
              AddNewPage();
            }
          }

          // Tell the program that we've added a window the first time through.
          oneTimeWindowAdded = true;
        }
      }

      // Put the result windows back.
      if (rwmTemp != rwm)
      {
        // The copy exists only if a non-active partition was reported. Take its results offline
        // before reattaching the original, so only one manager follows the partition manager
        // again.
        await rwmTemp.TakeAllResultsOffline();
        rwm.AttachToPartitionManager();
      }

      // A multi-frame report leaves other frames computed. Going back to the starting frame and
      // recomputing it restores the displays. Nothing waits for this compute to finish.
      if (numFrames > 1)
      {
        // Get back to where we started.
        await Task.Run(() => 
        { 
          _currentFrame = _frameBuffer.GetFrame(currentFrameNum);
          _mfc.ComputeFrame(_currentFrame); 
        });
      }
      // Unsubscribe so ordinary result processing outside a report does not keep setting
      // _processFinished. This runs only after the last compute of the report has been requested.
      _processRouter.ProcessingFinish -= _processRouter_ProcessingFinish;
    }

    /// <summary>
    /// Creates a table for a specific result on the current frame for all partitions.
    /// </summary>
    /// <param name="resultName">Name of the result to add to the table.</param>
    /// <param name="bookMarkParent"></param>
    private void CreateDeltaTable(string resultName, string bookMarkParent)
    {
      // Add a new page if needed.
      if (_masterDoc.Doc.Pos.Y - PageYPos < 150)
      {
        AddNewPage();
      }

      // increment the heights and add spaces between tables if not at top of page.
      if (Math.Abs(PageYPos - 60) > Double.Epsilon)
      {
        // Tables not at the top of a page get 30 points of space above them.
        PageYPos += 2 * 15;
      }

      var displayName = DeltaTitle(resultName);

      // Add the bookmark for this section of the report.
      _masterDoc.Doc.AddBookmark(bookMarkParent == string.Empty ? displayName : bookMarkParent + displayName, false);

      // Add the section title to the report.
      AddSectionTitle(_currentPage, displayName, PAGE_X_START, PageYPos);
      PageYPos += 12; // Add additional spacing.

      // Set the font setup on the document.
      _masterDoc.Doc.TextStyle.Bold = _fontType == LanguageType.Unicode;

      // Get the current font object index.
      var curIndex = _masterDoc.Doc.Font;
      // If embedding switches the selected font, the previous one is put back. The table selects
      // fontIndex itself in AddTableToPage.
      var fontIndex = _masterDoc.Doc.EmbedFont(_fontFamily, _fontType, false, true);

      // Reset font edit index
      if (_masterDoc.Doc.Font != curIndex)
        _masterDoc.Doc.Font = curIndex;

      _masterDoc.Doc.FontSize = 10;

      // Create the PDF table for the report.
      var table = AddTableToPage(fontIndex, 20, null, _numPartitions);

      var tableLabels = new string[_numPartitions];

      // add partition labels
      var i = 0;
      foreach (var pName in _partitionManager.GetPartitionNames())
      {
        // The "Full Frame" name becomes an empty label. That empty label is the top-left header
        // cell and is skipped as both a row and a column. The row and header arrays have
        // _numPartitions slots. The row array fills exactly only when GetPartitionNames returns
        // _numPartitions names and exactly one of them is "Full Frame": one slot for the row name
        // plus one per other partition.
        tableLabels[i++] = pName == "Full Frame" ? string.Empty : pName;
      }

      // Add the headers to the document.
      table.NextRow();

      // Add the column headers.
      table.AddHtml(tableLabels);
      table.FillRow("200, 200, 200", table.Row);

      // Tells us which rows in the table should be colored.
      var changeColor = false;

      // Go through all of the rows in the table.
      foreach (var row in tableLabels)
      {
        if (row == string.Empty)
          continue;

        // Reset the column to zero for this row.
        i = 0;
        var rowValues = new string[_numPartitions];
        rowValues[i++] = row;

        // Get through each partition name.
        foreach (var column in tableLabels)
        {
          if (column == string.Empty)
            continue;

          var htmlColorString = string.Empty;

          // We set this empty because a partition can't be subtracted from itself.
          if (column != row)
          {
            // Build the result path for this result.
            var rString = _partitionManager.IDOf(_partitionManager.GetPartition(row)) + "-" + _partitionManager.IDOf(_partitionManager.GetPartition(column));
            // The result is looked up by path as PARTITION_DELTA_RESULT.<resultName>.<rowID>-<columnID>,
            // using the partition IDs from IDOf. For example, centroidX between partitions with
            // IDs 2 and 3 is "PARTITION_DELTA_RESULT.centroidX.2-3". Order matters: the row partition
            // comes first.
            var result =
                  _resultEngineTrunk.GetInterfaceX(ResultEngineInterfaces.PARTITION_DELTA_RESULT.ToString() +
                                                   "." + resultName + "." + rString) as IResult;
            
            // Set the delta result we are using.
            double? resultDelta = result == null ? null : result.Value;
            // A result that is missing or has no value shows "---". Any other value goes through
            // the length translator and its DefaultFormat, so the delta table follows the user's
            // length units.
            htmlColorString = resultDelta == null ? "---" : _lengthTranslator.Translate((double)resultDelta).ToString(_lengthTranslator.DefaultFormat);

            Color color;
            // A missing result counts as NotRun and is drawn black. Green and red appear only when
            // the result reports Passed or Failed.
            switch (result?.Passed ?? PassFail.NOT_ENABLED)
            {
              case PassFail.PASSED:
                {
                  color = Colors.Green;
                  break;
                }
              case PassFail.FAILED:
                {
                  color = Colors.Red;
                  break;
                }
              default:
                {
                  color = Colors.Black;
                  break;
                }
            }
            htmlColorString = GetFormatString(color, htmlColorString, _fontLanguage);
          }

          rowValues[i++] = htmlColorString;
        }

        // Add the html to the data table.
        table.NextRow();
        table.AddHtml(rowValues);

        // Have we changed row colors.
        if (changeColor)
        {
          table.FillRow("240, 240, 240", table.Row);
        }
        changeColor = !changeColor;

        // Add new page if needed.
        if (CurrentPositionBelowPageMin())
        {
          table.FrameColumns();
          table = AddTableToPage(fontIndex, 20, null, _numPartitions);
        }
      }

      table.FrameColumns();

      // At the top of a page the offset is kept. Otherwise the next section starts 10 points below
      // where the table ended.
      PageYPos = Math.Abs(PageYPos - 60) < Double.Epsilon ? _pageYpos : _masterDoc.Doc.Pos.Point.Y + 10;
    }

    /// <summary>
    /// Gets the title based on the result name for the delta tables.
    /// </summary>
    /// <param name="resultName"> The name of the result in the result engine.</param>
    /// <returns> The display name for the delta</returns>
    private string DeltaTitle(string resultName)
    {
      switch (resultName)
      {
        case "CentroidPositionPoint":
          return _deltaCenterOption.Header.ToString();
        case "centroidX":
          return _deltaCenterOptionX.Header.ToString();
        case "centroidY":
          return _deltaCenterOptionY.Header.ToString();
        case "PeakPositionPoint":
          return _deltaPeakOption.Header.ToString();
        case "peakLocX":
          return _deltaPeakOptionX.Header.ToString();
        case "peakLocY":
          return _deltaPeakOptionY.Header.ToString();
        default:
          return String.Empty;
      }
    }

    /// <summary>
    /// Checks the current page position and adds a new page 
    /// if it's deemed necessary.
    /// </summary>
    private void CheckPositionAddPage()
    {
      // Give some space for the next item to be printed if it isn't done so already.
      if (Math.Abs(PageYPos - 60) > Double.Epsilon)
      {
        // 7.5 points of space separate items that are not at the top of a page.
        PageYPos += 7.5;
      }

      // With separate pages, every item starts a new page unless the current page is still empty.
      if (_seperate.IsChecked)
      {
        ResetMasterDocRect();

        if (Math.Abs(_pageYpos - 60) > Double.Epsilon)
        {
          AddNewPage();
        }
      }
    }

    /// <summary>
    /// Event for when result processing is finished. This is used
    /// to generate a report if needed.
    /// </summary>
    /// <param name="sender">The parameter is not used.</param>
    private void _processRouter_ProcessingFinish(object sender)
    {
      _processFinished.Set();
    }

    /// <summary>
    /// Adds a new page to the report.
    /// </summary>
    private void AddNewPage()
    {
      // Save the current page we are on.
      _currentPage = _masterDoc.AddPage();
      var width = _currentPage.Width;
      var height = _currentPage.Height;
      _pageNum++;

      // Start at upper left hand corner.
      _pageXpos = PAGE_X_START;
      // A PageYPos of exactly 60 is the "top of page" marker tested throughout, with
      // Math.Abs(PageYPos - 60) in several places. Those tests use the literal 60, so changing
      // PAGE_Y_START means changing them as well.
      PageYPos = PAGE_Y_START;

      // Temporarily print report with origin at top left of page.
      _masterDoc.Doc.TopDown = true;

      // Save the current font and size.
      var currentFont = _masterDoc.Doc.Font;
      // Until TopDown is reset at the end of this method, positions are measured from the top of
      // the page. The header text at Y = 25 and the rule at Y = 45 are therefore near the top
      // edge.
      var currentSize = _masterDoc.Doc.FontSize;
      _masterDoc.Doc.Font = _masterDoc.Doc.EmbedFont(_fontFamily, _fontType, false, true);
      _masterDoc.Doc.TextStyle.Bold = false;
      _masterDoc.Doc.FontSize = 11;
      // The timestamp uses the culture's short date plus a 24-hour time with milliseconds, for
      // example 13:05:09.042.
      var datef = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm:ss.fff";
      var idString = Properties.Resources.frameID + " " + _currentFrame.SequenceID + " " + _currentFrame.TimeStamp.ToString(datef);
      _masterDoc.Doc.Pos.X = 40;
      _masterDoc.Doc.Pos.Y = 25;
      _masterDoc.Doc.AddText(idString);

      // If there is a comment on the frame, display it in the upper right corner, scaling if necessary.
      if (_commentOption.IsChecked && _currentFrame.Comment != string.Empty)
      {
        var frameComment = Properties.Resources.comment + ": " + _currentFrame.Comment;
        var culture = SPGlobalization.GetGlobalization().GetCulture;

        // Get this so we can determine the DPI.
        var dpiScale = VisualTreeHelper.GetDpi(this);

        var text = new System.Windows.Media.FormattedText(
          frameComment,
          culture,
          System.Windows.FlowDirection.LeftToRight,
          new Typeface(_fontFamily),
          currentSize,
          Brushes.Black,
          dpiScale.PixelsPerDip
         );
        // The comment is right-aligned against the right margin. Its width is measured with WPF
        // FormattedText at the current font size.
        _masterDoc.Doc.Pos.X = width - PAGE_X_START - text.Width;
        if (_masterDoc.Doc.Pos.X < width / 2d)
        {
          // If the comment would start left of the page centre, it is cut to the share of
          // characters that fit into half the page less the margin. Three more are dropped to make
          // room for "...". For example, with a 612-point page and a 400-point-wide, 100-character
          // comment: 612 - 60 - 400 = 152 < 306, and 100 * (306 - 60) / 400 = 61, minus 3 = 58
          // characters plus "...".
          frameComment = frameComment.Substring(0, (int)(frameComment.Length * (width / 2d - PAGE_X_START) / text.Width) - 3);
          frameComment += "...";
          _masterDoc.Doc.Pos.X = width / 2d;
        }
        _masterDoc.Doc.Pos.Y = 25;
        _masterDoc.Doc.AddText(frameComment);
      }

      // Save the current color and thickness.
      var currentColor = _masterDoc.Doc.Color.String;
      var currentPenWidth = _masterDoc.Doc.Width;

      // Draw a line subtly separating the header from the rest of the content.
      _masterDoc.Doc.Width = 1.25;
      _masterDoc.Doc.Color.String = "225, 225, 225"; // Light Gray
      _masterDoc.Doc.AddLine(30, 45, width - 30, 45);

      _masterDoc.Doc.Color.String = currentColor;
      _masterDoc.Doc.Width = currentPenWidth;

      // Display the current page at the bottom.
      _masterDoc.Doc.Pos.X = width / 2d;
      _masterDoc.Doc.Pos.Y = height - 40;
      _masterDoc.Doc.AddText(_pageNum.ToString());

      // Save our current text position.
      _masterDoc.Doc.Pos.X = width - _waterMarkWidth - 10;
      _masterDoc.Doc.Pos.Y = height - _waterMarkHeight - 10;
      // The watermark is placed by narrowing Doc.Rect. The saved rectangle is put back further
      // down so later layout is not limited to the logo area.
      var oldRect = _masterDoc.Doc.Rect.String;
      _masterDoc.Doc.Rect.Left = width - _waterMarkWidth - 10;
      _masterDoc.Doc.Rect.Top = height - _waterMarkHeight - 10;
      _masterDoc.Doc.Rect.Right = _masterDoc.Doc.Rect.Left + _waterMarkWidth;
      _masterDoc.Doc.Rect.Bottom = _masterDoc.Doc.Rect.Top + _waterMarkHeight;
      _masterDoc.Doc.AddImageObject(_watermark);

      // Draw another line near the bottom, separating the water mark from the rest of the content
      _masterDoc.Doc.Width = 1.25;
      _masterDoc.Doc.Color.String = "225, 225, 225"; // Light Gray
      // The rule is drawn _waterMarkOffset points above the logo. LoadWaterMark sets that offset
      // to 15, so the rule sits at height - 65.
      _masterDoc.Doc.AddLine(30, height - _waterMarkHeight - _waterMarkOffset, width - 30, height - _waterMarkHeight - _waterMarkOffset);
      _masterDoc.Doc.Color.String = currentColor;
      _masterDoc.Doc.Width = currentPenWidth;

      // Font, size and rectangle are restored so the header and footer leave no state behind for
      // the caller.
      _masterDoc.Doc.Rect.SetRect(new XRect(oldRect));
      _masterDoc.Doc.Font = currentFont;
      _masterDoc.Doc.FontSize = currentSize;
      // Back to bottom-up coordinates. All other layout code relies on this: a larger Doc.Pos.Y
      // means higher on the page, so CurrentPositionBelowPageMin's Pos.Y < 125 means near the
      // bottom.
      _masterDoc.Doc.TopDown = false;

      // Body text is bold only for the Unicode (Latin) font. Meiryo and SimSun are left regular.
      _masterDoc.Doc.TextStyle.Bold = (_fontType == LanguageType.Unicode);
    }

    /// <summary>
    /// Creates the setup page for the report. 
    /// </summary>
    private async Task CreateSetup()
    {
      // Make sure all the tabs are loaded
      // This can be done by clicking on each of the ribbon tabs in the BeamGage Application
      // or making a call to the ribbon bar, which is what we do
      var printRibbons = new List<IRibbonDockUI>();

      var ribbon = _beamGage.GetInterfaceX("APP_RIBBON_BAR") as Ribbon;
      if (ribbon == null)
        throw new InvalidOperationException("Expecting AppRibbonBar in BeamGage, not found!");
      var currentMinimized = ribbon.IsMinimized;
      // Every tab must be realized before its ribbon bars can be captured. The ribbon is expanded
      // for the duration, and its selection and minimized state are put back afterwards.
      ribbon.IsMinimized = false; // Guarantees that all the tabs are initialized
      var currentSelectedIndex = ribbon.SelectedIndex;

      var ribbonTabDictionary = _beamGage.GetInterfaceX("APP_RIBBON_TABS") as Dictionary<string, RibbonTab>;
      if (ribbonTabDictionary != null)
      {
        foreach (var tab in ribbonTabDictionary.Values)
        {
          // Activate this tab, forces the tab contents to be realized, if the tab hasn't already been realized.
          tab.Focus();

          // An empty action at ContextIdle priority runs only after pending layout and render
          // work. This gives the focused tab's content a chance to be realized before the next
          // tab.
          UserInterfaceTask.OnMain.Invoke(() => { }, DispatcherPriority.ContextIdle);
        }
      }
      ribbon.SelectedIndex = currentSelectedIndex;
      ribbon.IsMinimized = currentMinimized;

      printRibbons.Add(_beamGage.SourceRibbonDockUI);
      foreach (var ribbonDockUI in _beamGage.RibbonDockUIs)
      {
        // The Source tab is always moved to the front of the setup pages.
        if (ribbonDockUI.RibbonTabName == Properties.Resources.source)
          printRibbons.Insert(0, ribbonDockUI);
        else if (ribbonDockUI.Visibility == Visibility.Visible)
          printRibbons.Add(ribbonDockUI);
      }

      var page = Properties.Resources.setup;

      // Add the bookmarks.
      _masterDoc.Doc.AddBookmark(page, false);

      #region main part of method
      foreach (var ribbon1 in printRibbons)
      {
        // The 86-point height is only used to estimate whether one row of bars fits, or two rows
        // when a tab has more than 4 bars. For example, 5 bars need PageYPos + 20 + 172 below the
        // bottom margin. The height is then zeroed so AddImage takes the row height from the first
        // image.
        var rect = new Rectangle((int)_pageXpos, (int)PageYPos + 10 + Y_OFFSET, 0, 86);
        var numColumns = ribbon1.RibbonBars.Count > 4 ? 2 : 1;
        if (PageYPos + 10 + Y_OFFSET + (rect.Height * numColumns) > _currentPage.Height - PAGE_Y_START)
        {
          AddNewPage();
          rect = new Rectangle((int)_pageXpos, (int)PageYPos + 10 + Y_OFFSET, 0, 0);
        }
        rect.Height = 0; // Ensures that the rect's height grows to fit the images

        // Add Section Title.
        AddSectionTitle(_currentPage, ribbon1.RibbonTabName, _pageXpos, PageYPos);


        // Add the bookmarks.
        _masterDoc.Doc.AddBookmark(page + "\\" + ribbon1.RibbonTabName, false);

        foreach (var ribbonBar in ribbon1.RibbonBars)
        {
          if (ribbonBar.Visibility == Visibility.Visible)
          {
            var element = ribbonBar as RibbonBar;
            rect = AddImage(rect, element);
          }
        }

        // Only add row for power/energy computation if enabled
        if (ribbon1.RibbonTabName == Properties.Resources.computations && _applicationInfo.ApplicationType != ApplicationTypes.Oscilloscope)
        {
          rect.X += rect.Height;
          rect.Y += 5;

          foreach (var ribbonBar in ribbon1.RibbonBars)
          {
            var element = ribbonBar as RibbonBar;
            if (element == null)
            {
              break;
            }

            // && binds tighter than ||. Only visible bars named _powerEnergy or _beamWidthPanel
            // get past this check.
            if (element.Name != "_powerEnergy" && element.Name != "_beamWidthPanel" || element.Visibility != Visibility.Visible)
            {
              continue;
            }

            var o = ribbonBar as IDialogWindow;
            if (o == null)
            {
              continue;
            }

            var dialogUi = await o.GetDialogWindow();

            var dialog = dialogUi as FrameworkElement;
            if (dialog == null)
            {
              continue;
            }

            // The dialog is hosted in a window placed far off screen at 5000, 5000. It is shown so
            // that WPF measures it, without being visible to the user. The window is closed again
            // after the capture.
            var window = new Window
            {
              Content = dialog,
              ShowInTaskbar = false,
              WindowStartupLocation = WindowStartupLocation.Manual,
              Left = 5000,
              Top = 5000
            };
            window.Show(); // Window needs to be Shown for it to be measured in CreateImage

            // Make sure this image will fit on the current page
            if (dialog.ActualHeight + PageYPos > _currentPage.Height - PAGE_Y_START)
            {
              AddNewPage();
              rect = new Rectangle(30, (int)PAGE_Y_START, 0, 0);
            }

            rect = AddImage(rect, dialog, true);
            rect.X += 10;
            window.Close();
          }
          // Create space below image to add section title.
          PageYPos += 20;
        }
        // AddImage leaves PageYPos at the top of the last row. The row height is added below to
        // move under it.
        _pageXpos = PAGE_X_START;
        // Create space between rows
        PageYPos += rect.Height + Y_OFFSET;
      }

      // Clear the print ribbons.
      printRibbons.Clear();
      #endregion
    }

    /// <summary>
    /// Creates an image of the element and adds that image to the page.
    /// </summary>
    /// <param name="rect"></param>
    /// <param name="fwElement"></param>
    /// <param name="newRect"></param>
    /// <returns></returns>
    private Rectangle AddImage(Rectangle rect, FrameworkElement fwElement, bool newRect = false)
    {
      // Dialog images (newRect) use the full page width and restart rows at x = 30. Ribbon bar
      // images keep the 60-point side margin.
      var LEFT_PAGE_X = newRect ? 0 : PAGE_X_START;
      using (var image = CreateImage(fwElement, true))
      {
        // Images are drawn at 85% size. For example, a 200 x 100 capture becomes 170 x 85.
        var scaledHeight = (int)(image.Height * SCALE);
        var scaledWidth = (int)(image.Width * SCALE);
        if (rect.X + scaledWidth > _currentPage.Width - LEFT_PAGE_X)
        {
          // reset x to far left and increase y by height
          rect.X = (int)(newRect ? 30 : PAGE_X_START);
          // When an image would cross the right margin, the row wraps: x returns to the left edge
          // and y moves down by the current row's height.
          rect.Y += rect.Height;
        }
        // use the initial height if it hasn't been set for this rect
        if (rect.Height == 0 | newRect)
        {
          rect.Height = scaledHeight; // Height set to image height if is first rect in row or new
        }
        rect.Width = scaledWidth;
        // Draw the image onto the graphics
        _currentPage.Graphics.DrawImage(image, rect);
        if (!newRect)
        {
          // Draw a line around the image
          _currentPage.Graphics.DrawRectangle(new Pen(WebSupergoo.ABCpdf9.Drawing.Color.LightGray, 2), rect);
        }
        rect.X += scaledWidth;
      }
      // The caller's position is left at the top-right of the image just drawn, not below it.
      _pageXpos = rect.X;
      PageYPos = rect.Y;
      return rect;
    }

    /// <summary>
    /// Send display window bitmap images to the report.
    /// </summary>
    /// <param name="ribbonTabInList">The names of the tabs that houses the DockWindow panels we are interested in capturing.</param>
    /// <param name="windowName">The name of the window. Sometimes this is called by a different name than exists.</param>
    /// <param name="bookMarkParent">The name of the parent to add this image to.</param>
    private void CreateDisplayWindow(string ribbonTabInList, string windowName, string bookMarkParent)
    {
      var ss = _beamGage.RibbonDockUIs;
      foreach (var ribbonAndTab in ss)
      {
        if (ribbonAndTab.RibbonTabName == ribbonTabInList)
        {
          var dockWindows = ribbonAndTab.DockWindows;
          foreach (var v in dockWindows)
          {
            var window = v as DockWindow;
            if (window?.Name == windowName)
            {
              var dockWindow = v as DockWindow;

              if (dockWindow != null)
              {
                // The window is selected and laid out first, so its content has a real size when
                // it is captured.
                dockWindow.IsSelected = true;
                dockWindow.UpdateLayout();
                AddDisplayWindowToDoc(bookMarkParent, dockWindow, dockWindow.Header.ToString());
              }
            }
          }
          // Only the first tab with a matching name is searched.
          break;
        }
      }
    }

    /// <summary>
    /// Adds bitmap image of a display window to the report.
    /// </summary>
    /// <param name="bookMarkParent"> The item above this in the bookmarks.</param>
    /// <param name="dockWindow"> The display window itself.</param>
    /// <param name="dockWindowHeader"> The header.</param>
    private void AddDisplayWindowToDoc(string bookMarkParent, DockWindow dockWindow, string dockWindowHeader)
    {
      dockWindow.IsSelected = true;

      var rect = new Rectangle((int)_pageXpos, (int)PageYPos + 10 + Y_OFFSET, 0, 0);

      var c = dockWindow.Content as FrameworkElement;

      // Width and Height of the portion of page minus margins.
      var width = _currentPage.Width;
      var height = _currentPage.Height;

      using (var newBitmap = CreateImage(c, false, new System.Windows.Media.Pen(Brushes.Black, 2)))
      {
        var scaledHeight = GetScaledHeight(newBitmap);
        // The fit test uses the height after width scaling. When the image is already at the top
        // of a page, no page is added; the height clamp below shrinks it instead.
        if (PageYPos + 10 + Y_OFFSET + scaledHeight > height - PAGE_Y_START)
        {
          // only add new page if not at the top of the page
          if (Math.Abs(PageYPos - 60) > Double.Epsilon)
          {
            AddNewPage();
            rect = new Rectangle((int)_pageXpos, (int)PageYPos + 10 + Y_OFFSET, 0, 0);
          }
        }
        var imageWidth = newBitmap.Width; // Current image width.
        var imageHeight = newBitmap.Height; // Current image height.
        string newBookmarkName;

        // if bitmap width is bigger than page width then scale it down
        if (imageWidth > width)
        {
          // get scaling factor
          var yScale = (double)width / imageWidth;
          // An image wider than the page is scaled to the page width, then given 30 points of
          // margin. For example, a 900-pixel image on a 612-point page gives a factor of 0.68; the
          // width becomes 582 and the height is multiplied by 0.68.
          imageWidth = width - 30; // Account for marign.
          imageHeight = (int)(yScale * imageHeight);
        }

        // if bitmap height is bigger that what's available on the current page then reduce it
        if (imageHeight > height - PAGE_Y_START - _pageYpos)
        {
          // If the image is still taller than the space left, its height becomes the page height
          // less 180. The width shrinks by the ratio of that height to the previous image height.
          var scale = (height - (PAGE_Y_START * 3)) / imageHeight;
          imageHeight = (int)(height - (PAGE_Y_START * 3));
          imageWidth = (int)(scale * imageWidth);
        }

        // if bitmap height is greater than half the page scale it down 15%
        if (imageHeight > (height * 0.5))
        {
          // Anything taller than half a page is reduced by a further 15% (SCALE).
          imageWidth = (int)(imageWidth * SCALE);
          imageHeight = (int)(imageHeight * SCALE);
        }

        // Create the bookmark.
        newBookmarkName = bookMarkParent == string.Empty ? dockWindowHeader : bookMarkParent + dockWindowHeader;
        _masterDoc.Doc.AddBookmark(newBookmarkName, false);

        // Add section Title.
        AddSectionTitle(_currentPage, dockWindowHeader, _pageXpos, PageYPos);

        rect.Y += rect.Height + 5; // Add some spacing between new header and image.
        // The image is centred horizontally on the page.
        rect.X = (width - imageWidth) / 2;
        rect.Width = imageWidth;
        rect.Height = imageHeight;

        // Draw the image with the rectangle defined.
        _currentPage.Graphics.DrawImage(newBitmap, rect);
      }
      _pageXpos = PAGE_X_START;
      // The next section starts 10 points below the image.
      PageYPos = rect.Y + rect.Height + 10; // Adds some spacing.
    }

    /// <summary>
    /// Gets the height of this if scaled to the page width.
    /// </summary>
    /// <param name="image">The image.</param>
    /// <returns>Height that has been scaled.</returns>
    private int GetScaledHeight(Image image)
    {
      double width = _currentPage.Width;
      double imageWidth = image.Width;

      // make sure the image width is less than the current width
      if (imageWidth > width)
      {
        // scale it down if it is over the width.
        var yScale = width / imageWidth;
        // For example, a 1224 x 800 image on a 612-point page gives a scale of 0.5 and a height of
        // 400.
        return (int)(yScale * image.Height);
      }
      // base height if not over the width.
      return image.Height;
    }

    /// <summary>
    /// Generates strip chart images created by the application chart manager.
    /// </summary>
    private void CreateStripChartWindows()
    {
      var stripCharts = _chartsManager.StripChartWindows;

      // Make sure we have some strip charts.
      if (stripCharts.Count == 0)
      {
        return;
      }

      var totalChartCount = stripCharts.Count;
      var i = 0;

      // Go through all of the strip charts
      foreach (var chart in stripCharts.Keys)
      {
        ++i; // add count
        var chartUI = stripCharts[chart] as DockWindow;
        if (chartUI != null)
        {
          chartUI.IsSelected = true;
          chartUI.UpdateLayout();
          AddDisplayWindowToDoc(string.Empty, chartUI, chartUI.Header?.ToString() + " - " + Properties.Resources.stripChart);
        }

        if (i != totalChartCount)
        {
          // 15 points are added between strip charts but not after the last one.
          PageYPos += 15;
        }
      }
    }

    #endregion Report creation

    #region Results

    /// <summary>
    /// Generates result tables if results are flag to be added. 
    /// </summary>
    /// <param name="sectionTitle">Header for this results page.</param>
    /// <param name="bookMarkParent">Bookmark.</param>
    /// <param name="includeStats">Determines if this Results table has statistics (mean, standard deviation. etc.)</param>
    /// <param name="rwm">The results window </param>
    private void CreateResults(string sectionTitle, string bookMarkParent, bool includeStats, ResultsWindowManager rwm)
    {
      // This is every group in the system.
      var groups = rwm.Groups;
      
      // check to see if on last page, if so add new page
      if (_masterDoc.Doc.Pos.Y - PageYPos < 150)
      {
        AddNewPage();
      }

      // increment the heights and add spaces between tables if not at top of page, may need tweaking for allignmnet
      if (Math.Abs(PageYPos - 60) > Double.Epsilon)
      {
        // 15 points of space separate a result table from the content above it.
        PageYPos += 15;
      }
      var bookmarkDestination = bookMarkParent == string.Empty ? sectionTitle : bookMarkParent + sectionTitle;

      // add the bookmark
      _masterDoc.Doc.AddBookmark(bookmarkDestination, false);
      AddSectionTitle(_currentPage, sectionTitle, PAGE_X_START, PageYPos);
      _masterDoc.Doc.TextStyle.Bold = _fontType == LanguageType.Unicode;

      // save the current font object index, and get the index for the font to be used
      var origFontIndex = _masterDoc.Doc.Font;
      var fontIndex = _masterDoc.Doc.EmbedFont(_fontFamily, _fontType, false, true);

      // Pass the language type to use as attribute of the text to be drawn - this will make sure every block of text is treated as the correct language
      var lang = _fontLanguage;

      // Show the stats, if specified.
      var stats = new Dictionary<string, string>();
      if (includeStats)
      {
        GetListOfAvailableStats(rwm.Groups, stats);
      }

      // creates a 3x"Number of Columns" Table
      var table = AddTableToPage(fontIndex, 10, stats);

      // add the headers to the document
      var tableIndex = 0;

      // Go through each group in the system
      foreach (var g in groups)
      {
        // Hidden groups still advance tableIndex. Every visible group after the first entry in
        // rwm.Groups therefore gets a separator row.
        if (!HasVisibleResults(g))
        {
          tableIndex += 1;
          continue;
        }

        // The first visible group gets no separator row.
        if (tableIndex++ != 0)
        {
          table.NextRow();
          var currentForeColor = _masterDoc.Doc.Color.String;
          // The separator is a row with "_" in white, which leaves a blank-looking row.
          _masterDoc.Doc.Color.String = "255 255 255";
          // add a white row to separate each group
          table.AddHtml("_");
          _masterDoc.Doc.Color.String = currentForeColor;
          if (CurrentPositionBelowPageMin())
          {
            table.FrameColumns();
            table = AddTableToPage(fontIndex, 20, stats);
          }
        }

        // add the group name, underlined
        table.NextRow();
        // The group name is underlined and tagged with the report language.
        table.AddHtml("<font language=\"" + lang + "\"><u>" + g.DisplayName + "</u></font>");
        table.FillRow("200, 200, 200", table.Row);

        // Go through all results
        var changeRowColor = false; // Determined if the colors for the even rows should be changed intermittently.
        foreach (var r in g.Results)
        {
          if (r.Visible)
          {
            // Move down one row in the table.
            table.NextRow();

            var color = r.DisplayOptions.FontColor;

            // Cells are filled in the order Mean, StdDev, Max, Min, SampleSize. That is the order
            // GetListOfAvailableStats adds them, and the header row in AddTableToPage is built
            // from stats.Values. Both rely on the dictionary listing its entries in insertion
            // order. SampleSize is always last, so its index is not advanced.
            var cells = new string[3 + stats.Count];
            cells[0] = GetFormatString(color, r.DisplayName, lang);
            cells[1] = GetFormatString(r.ValueColor, r.Value, lang);
            cells[2] = GetFormatString(color, r.Units, lang);

            var index = 3;
            if (stats.ContainsKey("Mean")) { cells[index++] = GetFormatString(r.MeanColor, r.Mean, lang); }
            if (stats.ContainsKey("StdDev")) { cells[index++] = GetFormatString(r.StdDevColor, r.StdDev, lang); }
            if (stats.ContainsKey("Max")) { cells[index++] = GetFormatString(r.MaxColor, r.Max, lang); }
            if (stats.ContainsKey("Min")) { cells[index++] = GetFormatString(r.MinColor, r.Min, lang); }
            if (stats.ContainsKey("SampleSize")) { cells[index] = GetFormatString(r.SampleSizeColor, r.SampleSize, lang); }

            table.AddHtml(cells);

            if (changeRowColor)
              table.FillRow("240, 240, 240", table.Row);

            changeRowColor = !changeRowColor;
          }

          // Once the position drops below the page minimum, a new page has already been added. The
          // current table is framed and a fresh one is started on the new page.
          if (CurrentPositionBelowPageMin())
          {
            table.FrameColumns();
            table = AddTableToPage(fontIndex, 20, stats);
          }
        }
      }

      table.FrameColumns();

      // set original font back...
      _masterDoc.Doc.Font = origFontIndex;
    }

    /// <summary>
    /// Retrieves a list of all available stats for the Results to be displayed by.
    /// </summary>
    /// <param name="resultGroups">The result groups on display.</param>
    /// <param name="stats">The mapping of statistics to the statistic names we want them to be mapped to.</param>
    private void GetListOfAvailableStats(ObservableCollection<ResultGroupUI> resultGroups,
      IDictionary<string, string> stats)
    {
      AddStatNameIfExists(stats, resultGroups, "Mean");
      AddStatNameIfExists(stats, resultGroups, "StdDev");
      AddStatNameIfExists(stats, resultGroups, "Max");
      AddStatNameIfExists(stats, resultGroups, "Min");
      AddStatNameIfExists(stats, resultGroups, "SampleSize");
    }

    /// <summary>
    /// Checks to see if the statistic exists. If it does exist, adds it to the collection.
    /// </summary>
    /// <param name="stats">The collection of stats.</param>
    /// <param name="resultGroups">The group of statistics.</param>
    /// <param name="statName">The name of the statistic to add if it exists.</param>
    private void AddStatNameIfExists(IDictionary<string, string> stats, ObservableCollection<ResultGroupUI> resultGroups,
      string statName)
    {
      foreach (var resultGroup in resultGroups)
      {
        foreach (var result in resultGroup.Results)
        {
          foreach (var statUI in result.Statistics)
          {
            if (statUI.StatisticName == statName)
            {
              // Only the first matching statistic is added, so each name appears at most once. Its
              // display name becomes the column header.
              stats.Add(statName, statUI.DisplayName);
              return;
            }
          }
        }
      }
    }

    #endregion Results

    #region Comments

    /// <summary>
    /// Adds comment section to the report.
    /// </summary>
    /// <param name="bookMarkParent">The name of the parent for this bookmark.</param>
    private void AddComment(string bookMarkParent)
    {
      // Give some space for the heading.
      if (Math.Abs(PageYPos - 60) > Double.Epsilon)
      {
        PageYPos += 15;
      }

      // Add the comment bookmark.
      _masterDoc.Doc.AddBookmark(bookMarkParent + Properties.Resources.comment, false);

      // Add the comment section title.
      AddSectionTitle(_currentPage, Properties.Resources.comment, _pageXpos, PageYPos);
      PageYPos += 15;

      // Store the font attributes.
      var currentFont = _masterDoc.Doc.Font;
      var currentSize = _masterDoc.Doc.FontSize;
      var oldRect = _masterDoc.Doc.Rect.String;

      // Configure the font settings for the comment.
      _masterDoc.Doc.Font = _masterDoc.Doc.EmbedFont(_fontFamily, _fontType, false, true);
      _masterDoc.Doc.FontSize = 12;
      // The 60-point left and right edges match PAGE_X_START, so the comment text lines up with
      // the section titles.
      _masterDoc.Doc.Rect.Left = 60;
      _masterDoc.Doc.Rect.Right = _currentPage.Width - 60;
      // Doc.Rect uses bottom-up coordinates, so the top-down offset is converted. For example, on
      // a page 792 points tall with PageYPos 200, the top edge is 592.
      _masterDoc.Doc.Rect.Top = _currentPage.Height - PageYPos;

      // Add the comment to the report.
      _masterDoc.Doc.AddText(_currentFrame.Comment);

      // Set the font and size back to the previous state.
      _masterDoc.Doc.Font = currentFont;
      _masterDoc.Doc.FontSize = currentSize;
      _masterDoc.Doc.Rect.String = oldRect;
    }

    #endregion Comments

    #region Helpers

    /// <summary>
    /// Resets the masterDoc bounding box size and original height
    /// </summary>
    private void ResetMasterDocRect()
    {
      // Set the page y position to the new page position.
      PageYPos = Math.Abs(_currentPage.Height - _masterDoc.Doc.Rect.Height) < Double.Epsilon ? _pageYpos : _masterDoc.Doc.Pos.Point.Y + 10;

      // Reset the document rectangle, sets it to full size
      _masterDoc.Doc.Rect.Left = 0;
      // The rectangle is reset only after PageYPos has been derived from it above. Doing this
      // first would always look like a full-page rectangle and keep the old PageYPos.
      _masterDoc.Doc.Rect.Bottom = 0;
      _masterDoc.Doc.Rect.Width = _currentPage.Width;
      _masterDoc.Doc.Rect.Height = _currentPage.Height;
    }

    /// <summary>
    /// Adds a PDF table to the page.
    /// </summary>
    /// <param name="fontIndex"> The font index.</param>
    /// <param name="offset"> The offset to subtract from the current PageYPos for this table.</param>
    /// <param name="stats"> The list of statistics to add to the table.</param>
    /// <param name="columns"> The default number of table columns to add.</param>
    /// <returns>PDF table.</returns>
    private PDFTable AddTableToPage(int fontIndex, int offset, IDictionary<string, string> stats, int columns = 8)
    {
      // Sets the rectangle back to its full size.
      _masterDoc.Doc.Rect.Left = 0;
      _masterDoc.Doc.Rect.Width = _currentPage.Width;
      // Tables get a 30-point inset on every side.
      _masterDoc.Doc.Rect.Inset(30, 30);

      // Set the current font to the previous value.
      if (_masterDoc.Doc.Font != fontIndex)
        _masterDoc.Doc.Font = fontIndex;

      _masterDoc.Doc.FontSize = 10;

      // Create the table.
      var table = new PDFTable(_masterDoc.Doc, 3 + stats?.Count ?? columns);

      // Create the sizes for the columns.
      var columnSizes = new double[3 + stats?.Count ?? columns];
      // Both the column count passed to PDFTable and the size of this array come from 3 +
      // stats?.Count ?? columns. This parses as (3 + stats?.Count) ?? columns. With stats it gives
      // 3 plus one column per statistic, for example 3 + 2 = 5 for Mean and StdDev. With null
      // stats it gives the columns argument, which CreateDeltaTable sets to _numPartitions.
      if (stats != null)
      {
        columnSizes[0] = 5.5;
        columnSizes[1] = 3.5;
        columnSizes[2] = 1.5;
        for (var i = 0; i < stats.Count; i++)
        {
          columnSizes[3 + i] = 3.5;
        }
      }
      else
      {
        for (var i = 0; i < columnSizes.Length; i++)
        {
          columnSizes[i] = 1;
        }
      }
      table.SetColumnWidths(columnSizes);

      table.FrameHeader = true;
      table.CellPadding = 2d;
      table.RepeatHeader = true;
      // Tables start offset points above PageYPos. Results use 10 points; delta tables and
      // continuation tables use 20.
      table.Advance(PageYPos - offset);

      if (stats != null)
      {
        // add the column headers
        var tableLabels = new string[3 + stats.Count];
        tableLabels[0] = Properties.Resources.name;
        tableLabels[1] = Properties.Resources.value;
        tableLabels[2] = Properties.Resources.units;
        var index = 3;
        foreach (var stat in stats.Values)
        {
          tableLabels[index++] = stat;
        }
        table.HorizontalAlignment = 0.5;
        table.AddHtml(tableLabels);
        table.FillRow("175, 175, 175", table.Row);
        _masterDoc.Doc.FontSize = 10;
        table.HorizontalAlignment = 0;
      }
      return table;
    }

    /// <summary>
    /// Determines whether the current position is below a page minimum.
    /// </summary>
    /// <param name="minValue">The page minimum.</param>
    /// <returns>Boolean value indicating whether the current position is below a specific mimimum.</returns>
    private bool CurrentPositionBelowPageMin(int minValue = 125)
    {
      // The position is measured from the bottom of the page. Under 125 points left adds a page,
      // and true tells the caller to start a new table.
      if (_masterDoc.Doc.Pos.Y >= minValue)
        return false;

      AddNewPage();
      return true;
    }

    /// <summary>
    /// Gets a format string for using within html.
    /// </summary>
    /// <param name="c">The color.</param>
    /// <param name="s">The string to put inside of the html color font tag.</param>
    /// <param name="language">language for the ABCpdf engine to render.  the result graph window is displayed in.</param>
    /// <returns>The formatted string for a given colorFormats to show the color with inside of a PDFDoc.</returns>
    private string GetFormatString(Color c, string s, string language)
    {
      var color = $"#{c.R:X2}{c.G:X2}{c.B:X2}";
      // Null or empty text gives an empty cell with no font tag. The colour is written as #RRGGBB
      // with alpha ignored, so Colors.Red becomes #FF0000. The language attribute makes ABCpdf
      // render the text in the report's language.
      return string.IsNullOrEmpty(s) ? string.Empty : "<font color=\"" + color + "\" language=\"" + language + "\">" + s + "</font>";
    }

    /// <summary>
    /// Determines if the group passed into the method has visible children.
    /// </summary>
    /// <param name="group">The groups UI container object.</param>
    /// <returns>True if the group has visible results.</returns>
    private bool HasVisibleResults(ResultGroupUI group)
    {
      foreach (var result in group.Results)
      {
        if (result.Visible)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Create an ABCpdf Image from a BitmapSource style image.
    /// </summary>
    /// <param name="frameWorkElement">The framework element that provides the display of the content to be captured.</param>
    /// <param name="useOffset">If true the system will add scrolling offsets to the rendering bitmap.</param>
    /// <param name="pen">The outline / color configuration of the image.</param>
    /// <returns>ABCpdf Image that is capable of being drawn to the report.</returns>
    private Image CreateImage(FrameworkElement frameWorkElement, bool useOffset, System.Windows.Media.Pen pen = null)
    {
      // The capture is encoded as BMP into memory so that ABCpdf can read it as an image.
      var bitmapSource = CreateBitmap(frameWorkElement, pen, useOffset);

      // bitmapSource needs to be converted into a memory stream
      var enc = new BmpBitmapEncoder();
      enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource));
      var memoryStream = new MemoryStream();
      enc.Save(memoryStream);

      // Create the bitmap.
      return Image.FromStream(memoryStream);
    }
    /// <summary>
    /// Adds section title to page.
    /// </summary>
    /// <param name="pg">The page.</param>
    /// <param name="description">The description of the ends of the page.</param>
    /// <param name="x">The x position.</param>
    /// <param name="y">The y position.</param>
    public void AddSectionTitle(Doc pg, string description, double x, double y)
    {
      // save the current font and size and change it to the larger heading size
      var currentFont = _masterDoc.Doc.Font;
      var currentSize = _masterDoc.Doc.FontSize;

      // Configure the attributes.
      _masterDoc.Doc.Font = _masterDoc.Doc.EmbedFont(_fontFamily, _fontType, false, true);
      _masterDoc.Doc.TextStyle.Bold = true;
      _masterDoc.Doc.FontSize = 14;
      _masterDoc.Doc.Pos.X = x;
      // Pos.Y is moved down by y from where it is now, not set to y.
      _masterDoc.Doc.Pos.Y -= y;

      // Add the text to the page.
      _masterDoc.Doc.AddText(description);

      // Restore the font and size
      _masterDoc.Doc.Font = currentFont;
      _masterDoc.Doc.FontSize = currentSize;
      _masterDoc.Doc.TextStyle.Bold = false;
    }

    /// <summary>
    /// Creates a snapshot of an element to a bitmap source. This will later be encoded as an image for the report.
    /// </summary>
    /// <param name="element">The element to be drawn into the report as an image. The element itself cannot be used, so we must
    /// redraw it in an offscreen buffer then draw it from there into the report.</param>
    /// <param name="pen">A brush style pen to draw a border for this image.</param>
    /// <param name="useOffset">Should the image bitmap offset the spacing needed to create it?</param>
    /// 
    /// <returns>The image to be saved out.</returns>
    private static BitmapSource CreateBitmap(FrameworkElement element, System.Windows.Media.Pen pen, bool useOffset)
    {
      // This is needed if the controls have not been measured and not have exposed an actual value.
      // Ensure the bounding box gets correctly reported.
      if (Math.Abs(element.ActualHeight) < Double.Epsilon || Math.Abs(element.ActualWidth) < Double.Epsilon)
      {
        // Elements that were never laid out report zero size. Measuring at infinite size and
        // arranging at the desired size gives them real bounds to capture.
        element.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
        element.Arrange(new System.Windows.Rect(new System.Windows.Point(0, 0), element.DesiredSize));
      }

      // Enclose the element tree composition so that we can query for the area that needs to be rendered.
      var bounds = VisualTreeHelper.GetDescendantBounds(element);

      // Ensure the bounds are correct and start from 0,0.
      bounds.X = 0;
      // The origin is forced to 0,0 so width and height cover the whole rendered area. When the
      // descendant bounds are wider than ActualWidth, the difference is trimmed from the bitmap,
      // but only when useOffset is true. For example, 517 - 500 leaves 17 pixels cut.
      bounds.Y = 0;

      // In the case of the waveform display control, descendant bounds isn't reporting the 
      // width correctly and is in fact offset by the size of a scrollbar.
      var widthValue = Math.Round(bounds.Width, 2) > Math.Round(element.ActualWidth, 2) ? (int)(bounds.Width - element.ActualWidth) : 0;

      // create an image with the size of element
      RenderTargetBitmap rtb = useOffset ? new RenderTargetBitmap((int)bounds.Width - widthValue, (int)bounds.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32) : new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96d, 96d, System.Windows.Media.PixelFormats.Default);

      var dv = new System.Windows.Media.DrawingVisual();

      using (var ctx = dv.RenderOpen())
      {
        // Draw the content onto a brush.
        var vb = new System.Windows.Media.VisualBrush(element);

        // Draw the brush to a rectangle.
        ctx.DrawRectangle(vb, pen, new System.Windows.Rect(new System.Windows.Point(), new System.Windows.Point(bounds.Width, bounds.Height)));
      }

      rtb.Render(dv);
      // A frozen bitmap is read-only and can be used from other threads.
      rtb.Freeze();
      return rtb;
    }

    #endregion Helpers

    #region UI Events

    //This prevents setting of out of bounds values directly via SpinEdit controls value field
    /// <summary>
    /// Event for when the "From Frame" value changes.
    /// </summary>
    /// <param name="sender">Our parameter is not used, so this is ignored.</param>
    /// <param name="e">The arguments that define the event.</param>
    private void _fromFrameEdit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
    {
      var fromFrame = e.NewValue;
      // The value is clamped to the range 1 to _maxFramesInFrameBuffer. With 50 frames, 0 becomes
      // 1 and 75 becomes 50. Writing the clamped value raises this event again, which then finds
      // nothing to change.
      var max = Math.Min(Math.Max(fromFrame, 1), _maxFramesInFrameBuffer);
      if (_fromFrameEdit.Value != max)
      {
        _fromFrameEdit.Value = max;
        return;
      }
    }

    /// <summary>
    /// Event for when the number of frames value changed.
    /// </summary>
    /// <param name="sender">Our parameter is not used, so this is ignored.</param>
    /// <param name="e">The arguments that define the event.</param>
    private void _numFramesEdit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
    {
      var value = e.NewValue;
      // Same clamp as the from-frame edit: 1 up to the buffer size.
      var newVal = Math.Min(Math.Max(value, 1), _maxFramesInFrameBuffer);
      if (_numFramesEdit.Value != newVal)
      {
        _numFramesEdit.Value = newVal;
        return;
      }
    }
    #endregion

    #region Source Manager and Options

    /// <summary>
    /// Event handler for when the data source has changed in BeamGage.
    /// We disable / enable the save and print buttons based on the connection status with teh camera.
    /// </summary>
    /// <param name="sender">The data source manager.</param>
    private void SourceStatusChanged(object sender)
    {
      var source = sender as ISourceStartStop;

      if (source == null) return;

      // Saving and printing are disabled while the source runs. Frame serve events are also
      // ignored during that time.
      _dsRunning = source.Status == DataSourceStatus.Running;

      // Invoke a task.
      UserInterfaceTask.OnMain.Invoke(async () =>
      {
        // Update the save and print button controls.
        _saveButton.IsEnabled = !_dsRunning;
        _printButton.IsEnabled = !_dsRunning;

        // No need to update the screen if it's running.
        if (!_dsRunning)
        {
          // Update the from frame value.
          _fromFrameEdit.Value = _frameBuffer.CurrentFrameNum;

          // Get the current frame.
          _currentFrame = await Task.Run(() => _frameBuffer.GetFrame(_frameBuffer.CurrentFrameNum));
        }
      });
    }

    /// <summary>
    /// Event for when the options ribbon is clicked.
    /// </summary>
    /// <param name="sender">The Report Ribbon Bar.</param>
    /// <param name="e">Event arguments.</param>
    private void _options_Click(object sender, RoutedEventArgs e)
    {
      // Update the options.
      UpdateOptions();
    }

    /// <summary>
    /// Updates the report options.
    /// </summary>
    private void UpdateOptions()
    {
      // Get the ribbons from BeamGage.
      var beamGageRibbons = _beamGage.RibbonDockUIs;

      foreach (var ribbonDockUI in beamGageRibbons)
      {
        // Make sure dock windows exist.
        if (ribbonDockUI.DockWindows == null || ribbonDockUI.DockWindows.Count <= 0) continue;
        {
          var dockWindows = ribbonDockUI.DockWindows;
          foreach (var window in dockWindows)
          {
            switch ((window as DockWindow)?.Name)
            {
              case "_beamDisplay2DDockWindow":
                _beamDisplay2DOption.Visibility = window.Visibility;
                break;
              case "_beamDisplay3DDockWindow":
                _beamDisplay3DOption.Visibility = window.Visibility;
                break;
              case "_histogramDockWindow":
                _histogramOption.Visibility = window.Visibility;
                break;
              case "BeamProfileGraphDockWindow1": 
                _beamProfileXOption.Visibility = window.Visibility;
                break;
              case "BeamProfileGraphDockWindow2":
                _beamProfileYOption.Visibility = window.Visibility;
                break;
              case "_positionalStabilityDockWindow":
                _stabilityOption.Visibility = window.Visibility;
                break;
              case "PeakDeltaTable":
                // Delta options are offered only when the matching window is visible and
                // _numPartitions is above 2. With "Full Frame" counted, that means at least two
                // partitions to compare.
                _deltaPeakOption.Visibility = window.Visibility == Visibility.Visible && _numPartitions > 2 ? Visibility.Visible : Visibility.Collapsed;
                break;
              case "XPeakDeltaTable":
                _deltaPeakOptionX.Visibility = window.Visibility == Visibility.Visible && _numPartitions > 2 ? Visibility.Visible : Visibility.Collapsed;
                break;
              case "YPeakDeltaTable":
                _deltaPeakOptionY.Visibility = window.Visibility == Visibility.Visible && _numPartitions > 2 ? Visibility.Visible : Visibility.Collapsed;
                break;
              case "_centerOfMassDelta":
                _deltaCenterOption.Visibility = window.Visibility == Visibility.Visible && _numPartitions > 2 ? Visibility.Visible : Visibility.Collapsed;
                break;
              case "_xCenterOfMassDelta":
                _deltaCenterOptionX.Visibility = window.Visibility == Visibility.Visible && _numPartitions > 2 ? Visibility.Visible : Visibility.Collapsed;
                break;
              case "_yCenterOfMassDelta":
                _deltaCenterOptionY.Visibility = window.Visibility == Visibility.Visible && _numPartitions > 2 ? Visibility.Visible : Visibility.Collapsed;
                break;
            }
          }
        }
      }
      // The strip charts option is shown only while at least one strip chart exists.
      _stripChartOption.Visibility = _chartsManager.StripChartCount > 0 ? Visibility.Visible : Visibility.Collapsed;

      if (_optionsPartitionDict == null)
      {
        _optionsPartitionDict = new Dictionary<string, bool>();
      }

      foreach (var pName in _partitionsList)
      {
        // New partitions start unchecked.
        if (!_optionsPartitionDict.ContainsKey(pName))
          _optionsPartitionDict.Add(pName, false);
      }

      // Update the options if the partitions exist.
      if (_partitionsExist)
      {
        var num = _partitionManager.NumPartitions;
        if (num > 1)
        {
          // Update the options list.
          UpdateOptionsList(FindDifferencesInPartionsList());

          // Look for partitions that dont't have a tab and add it to the list.  1 is added to the setup
          // so additional items are added after Results option.
          var i = 1;
          var partitions = _partitionManager.GetPartitionNames();
          foreach (var p in partitions)
          {
            // "Full Frame" is covered by the Results option, and partitions that already have an
            // item are skipped by Tag.
            if (!p.Equals("Full Frame") && !ControlInList(p))
            {
              // Create a new drop down for the partition.
              var newPartition = new ButtonDropDown
              {
                Tag = p,
                Header = p + " " + Properties.Resources.results,
                IsCheckable = true,
                Role = eButtonRole.Regular,
                StaysOpenOnClick = true
              };
              newPartition.Click += PartitionClick;
              // A re-added partition gets back its last checked state.
              newPartition.IsChecked = _optionsPartitionDict.ContainsKey(p) && _optionsPartitionDict[p];

              // Add the partition after the results option.
              _options.Items.Insert(i, newPartition);
              i++;
            }
          }
        }
      }

      // "Full Frame" always mirrors the Results setting.
      _optionsPartitionDict["Full Frame"] = _reportSettings.Results;
    }

    /// <summary>
    /// Removes items from the options drop down box.
    /// </summary>
    /// <param name="removeList">A list of items to remove from the options list.</param>
    private void UpdateOptionsList(IList<string> removeList)
    {
      // Make sure there are some items to remove
      if (removeList.Count > 0)
      {
        // Items are collected first and removed afterwards, because Items cannot change while it
        // is being enumerated. Every item must be a ButtonDropDown for the cast in the loop.
        IList<ButtonDropDown> comButDownList = new List<ButtonDropDown>();
        foreach (var item in removeList)
        {
          foreach (ButtonDropDown i in _options.Items)
          {
            if (item.Equals(i.Tag as string))
            {
              comButDownList.Add(i);
            }
          }

          if (_optionsPartitionDict.ContainsKey(item))
          {
            _optionsPartitionDict.Remove(item);
          }
        }

        // The flag makes ReportPartitionsDictChanged ignore the change event caused by this
        // assignment.
        _firedFromServer = true;
        _reportSettings.Partitions = _optionsPartitionDict;
        _firedFromServer = false;

        foreach (var dropDown in comButDownList)
        {
          _options.Items.Remove(dropDown);
        }
      }
    }

    /// <summary>
    /// Determines whether the control is contained in the menu.
    /// </summary>
    /// <param name="p">The name of the partition.</param>
    private bool ControlInList(string p)
    {
      foreach (ButtonDropDown i in _options.Items)
      {
        if (p.Equals(i.Tag as string))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Finds the differences between those options that are new and those that are already contained in the menu.
    /// </summary>
    private IList<string> FindDifferencesInPartionsList()
    {
      IList<string> list = new List<string>();      
      // Stale entries are looked for only when the counts differ. The keys returned are those no
      // longer among the partition names.
      if (_partitionsList.Count != _optionsPartitionDict.Count)
      {
        // Scroll through the options partition dictionary
        foreach (var key in _optionsPartitionDict.Keys)
        {
          if (!_partitionsList.Contains(key))
          {
            list.Add(key);
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Event for when the partition drop down list button is clicked.
    /// </summary>
    /// <param name="sender">The partition select button</param>
    /// <param name="e">Event arguments for the message...</param>
    private void PartitionClick(object sender, RoutedEventArgs e)
    {
      var g = sender as ButtonDropDown;
      if (g == null)
        return;

      // The Tag holds the partition name.
      var key = g.Tag as string ?? string.Empty;

      // Determine if we need to add to the partition dictionary.
      if (!_optionsPartitionDict.ContainsKey(key))
      {
        _optionsPartitionDict.Add(key, g.IsChecked == true);
      }
      else
      {
        _optionsPartitionDict[key] = g.IsChecked == true;
      }

      // Set the partitions in the report settings to we can provide updates to the user on other parts of the system
      // that the partition dictionary is changing.
      _firedFromServer = true;
      // The same guard is used here, so our own update does not merge back into the dictionary.
      _reportSettings.Partitions = _optionsPartitionDict;
      _firedFromServer = false;
    }

    /// <summary>
    /// Event for when the results option is clicked.
    /// </summary>
    /// <param name="sender">The report options.</param>
    /// <param name="e">Event arguments for the river.</param>
    private void ResultsClick(object sender, RoutedEventArgs e)
    {
      // The local dictionary is updated directly because the settings change is not pushed back
      // into it.
      _reportSettings.Results = !_reportSettings.Results;

      // Set the options on the dictionary, we don't provide an update, we assume it's the same.
      _optionsPartitionDict["Full Frame"] = _reportSettings.Results;
    }

    /// <summary>
    /// Event for when peak delta is clicked.
    /// </summary>
    /// <param name="sender">The peak delta option.</param>
    /// <param name="e">The event arguments for the click event.</param>
    private void PeakDeltaClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.PeakDelta = !_reportSettings.PeakDelta;
    }

    /// <summary>
    /// Event for when peak delta X is clicked.
    /// </summary>
    /// <param name="sender">The object delta X option.</param>
    /// <param name="e">The event arguments for the click event.</param>
    private void XPeakDeltaClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.PeakDeltaX = !_reportSettings.PeakDeltaX;
    }

    /// <summary>
    /// Event for when peak delta Y is clicked.
    /// </summary>
    /// <param name="sender">The report peak delta Y option.</param>
    /// <param name="e">The routed event arguments for the click event.</param>
    private void YPeakDeltaClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.PeakDeltaY = !_reportSettings.PeakDeltaY;
    }

    /// <summary>
    /// Event for when the center delta is clicked. 
    /// </summary>
    /// <param name="sender">The delta center option.</param>
    /// <param name="e">Event arguments for the delta center drop down.</param>
    private void CentroidDeltaClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.CenterDelta = !_reportSettings.CenterDelta;
    }

    /// <summary>
    /// Event for when the center delta x is clicked.
    /// </summary>
    /// <param name="sender">The report delta center X option.</param>
    /// <param name="e">Event arguments for the button clicked.</param>
    private void XCentroidDeltaClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.CenterDeltaX = !_reportSettings.CenterDeltaX;
    }

    /// <summary>
    /// Event for when the center delta Y is clicked.
    /// </summary>
    /// <param name="sender">The report delta center Y option.</param>
    /// <param name="e">Event arguments for the report delta center Y.</param>
    private void YCentroidDeltaClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.CenterDeltaY = !_reportSettings.CenterDeltaY;
    }

    /// <summary>
    /// Event for when the beam display 2D flag state has changed. 
    /// </summary>
    /// <param name="sender">The beam display 2D option.</param>
    /// <param name="e">Event arguments for the beam display 2D event.</param>
    private void BeamDisplay2DClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.BeamDisplay2D = !_reportSettings.BeamDisplay2D;
    }

    /// <summary>
    /// Event for when the beam display 3D is clicked.
    /// </summary>
    /// <param name="sender">The report option for beam display 3D.</param>
    /// <param name="e">Event arguments for the option drop down button.</param>
    private void BeamDisplay3DClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.BeamDisplay3D = !_reportSettings.BeamDisplay3D;
    }

    /// <summary>
    /// Event for when the histogram is clicked.
    /// </summary>
    /// <param name="sender">The histogram option.</param>
    /// <param name="e">Event arguments for the option drop down button.</param>
    private void HistogramClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.Histogram = !_reportSettings.Histogram;
    }

    /// <summary>
    /// Event for when the beam profile X drop down control is clicked.
    /// </summary>
    /// <param name="sender">The beam profile X option.</param>
    /// <param name="e">Route event information.</param>
    private void BeamProfileXClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.BeamProfileX = !_reportSettings.BeamProfileX;
    }

    /// <summary>
    /// Event for when the beam profile Y is clicked.
    /// </summary>
    /// <param name="sender">The report beam profile Y option.</param>
    /// <param name="e">Routed event arguments for the option drop down button.</param>
    private void BeamProfileYClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.BeamProfileY = !_reportSettings.BeamProfileY;
    }

    /// <summary>
    /// Event for when the positional stability is clicked.
    /// </summary>
    /// <param name="sender">The report setting option.</param>
    /// <param name="e">Routed event arguments for clicked event handler.</param>
    private void PositionalStabilityClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.PositionalStability = !_reportSettings.PositionalStability;
    }

    /// <summary>
    /// Event for when the strip charts option is clicked.
    /// </summary>
    /// <param name="sender">The class to charts for the report.</param>
    /// <param name="e">Routed event arguments for clicked event handler.</param>
    private void StripChartsClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.StripCharts = !_reportSettings.StripCharts;
    }

    /// <summary>
    /// Event for when the comments option is clicked.
    /// </summary>
    /// <param name="sender">The comments option.</param>
    /// <param name="e">Routed event arguments for clicked event handler.</param>
    private void CommentClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.Comment = !_reportSettings.Comment;
    }

    /// <summary>
    /// Event for when the setup option is clicked
    /// </summary>
    /// <param name="sender">The setup option.</param>
    /// <param name="e">Routed event arguments for clicked event handler.</param>
    private void SetupClick(object sender, RoutedEventArgs e)
    {
      _reportSettings.Setup = !_reportSettings.Setup;
    }

    /// <summary>
    /// Event for when the separate page is clicked.
    /// </summary>
    /// <param name="sender">The separat page option.</param>
    /// <param name="e">Routed event arguments for clicked event handler.</param>
    private void _seperate_Click(object sender, RoutedEventArgs e)
    {
      _reportSettings.SeparatePages = !_reportSettings.SeparatePages;
    }
    #endregion

    #region Implementation of IDisposable

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      _processFinished?.Dispose();
      _masterDoc?.Dispose();
      _watermark?.Dispose();

      // Try to delete the temp directory.
      try
      {
        // Deletion can fail, for example while a preview is still open in the viewer, so errors
        // are ignored.
        _printPreviewDir.Delete(true);
      }
      catch
      {
        // ignored
      }
    }

    #endregion
  }
}
