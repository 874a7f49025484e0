/*
 * Renders the latest positional-stability frame as a false-colour bitmap and exposes its palette
 * range, pan and zoom to registered listeners. The constructor gets the beam-display palette
 * model, the result translator and the positional-stability model from the trunk and wires their
 * router events. Enabling positional stability then subscribes to the frame result and the
 * peak-pixel-count result. Each frame with data is stored under a lock, rebuilds the image on the
 * UI dispatcher when its size changes, refits pan and zoom to the box of positive pixels, and
 * notifies image listeners. GetImage builds the bitmap only when needed, and `_imageIsCurrent`
 * stops an unchanged frame from being rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvsaLix.Extensions;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.Charts;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Charts
{
 public class PositionalStabilityDisplay : IBeamDisplay, IPan2D, ISupportServerChange, IZoom
 {
  /// <summary>
  /// Index 0 colours values below the minimum threshold, the last entry colours values at or above
  /// the maximum, and the entries between split that range into equal intervals.
  /// </summary>
  private Color[] _palette;
  private IFrame _currentFrame;
  private BitmapSource _image;
  /// <summary>
  /// Both scale bounds are percentages in 0..100, and the setters keep the minimum at or below the
  /// maximum.
  /// </summary>
  private double _minPaletteScale;
  private double _maxPaletteScale = 100;
  /// <summary>
  /// Bitmap source buffer, reused from frame to frame and reallocated only when the frame's pixel
  /// count changes.
  /// </summary>
  private int[] _pixels = new int[0];
  /// <summary>
  /// Cleared by each new frame and before each forced rebuild, and set only after a bitmap has been
  /// built.
  /// </summary>
  private bool _imageIsCurrent;
  /// <summary>
  /// The top palette threshold is a percentage of this constant, while the bottom threshold is a
  /// percentage of int.MaxValue.
  /// </summary>
  private const int MAX_VALUE = 2139095040;
  private readonly BeamDisplay2DChangeRouter _bd2DRouter;
  private TranslatedResultChangeRouter _bsFrameRouter;
  private ITranslatedResult _bsFrame;
  private readonly ISupportInterfaceX _resultTranslator;
  private readonly ServerChangeCollection<IBeamDisplay2DChange > _beamDisplaycallbacks;
  private ITranslatedResult _bsPeakPixelCount;
  private TranslatedResultChangeRouter _bsPeakPixelCountRouter;
  private readonly ServerChangeCollection<IPan2DChange> _pan2DChangeCallbacks = new ServerChangeCollection<IPan2DChange>();
  private Point _translation = new Point(0, 0);
  private readonly ServerChangeCollection<IZoomChange> _zoom2DChangeCallbacks = new ServerChangeCollection<IZoomChange>();
  private double _scale = 1;
  /// <summary>
  /// While either dimension is zero, GetScaleRange leaves the zoom unbounded above.
  /// </summary>
  private Size _lastSize;
  private bool _autoPanEnabled = true;
  /// <summary>
  /// ZoomScaleBy grows the scale in proportion to itself; for example, delta 120 at scale 2 gives 2
  /// + 120 * 0.0025 * 2 = 2.6.
  /// </summary>
  private const double SCALE_RATE = .0025;
  private const double MIN_SCALE = 1.0;
  /// <summary>
  /// While true, UpdatePanZoom limits translation to bounds derived from the content box, then
  /// clears this flag and runs a second pass.
  /// </summary>
  private bool _loadingMap = false;

  /// <summary>
  /// Throws InvalidOperationException if any of the three trunk interfaces is missing or refuses
  /// registration. The EventRefresh calls push current model state into the routers straight away,
  /// so enable, auto-pan and loading-map handlers can run during construction.
  /// </summary>
  public PositionalStabilityDisplay(ICoreLogicTrunk chartsTrunk)
  {
   _beamDisplaycallbacks = new ServerChangeCollection<IBeamDisplay2DChange>();
   _bd2DRouter = new BeamDisplay2DChangeRouter();
   var bd2DTreePatternServerChanger = chartsTrunk.GetInterfaceX(BeamDisplayInterfaces.BEAM_DISPLAY_2D.ToString()) as ISupportServerChange;
   if (bd2DTreePatternServerChanger == null)
   {
    throw new InvalidOperationException("PositionalStabilityDisplay was unable to get BeamDisplay2DModel from the ChartsTrunk");
   }
   if (!bd2DTreePatternServerChanger.AddCallback(_bd2DRouter))
   {
    throw new InvalidOperationException("PositionalStabilityDisplay was unable to register for BeamDisplay2DModel change events");
   }
   _bd2DRouter.PaletteChange += PaletteChanged;
   bd2DTreePatternServerChanger.EventRefresh(_bd2DRouter);
   // This runs after the palette refresh, so any palette that the refresh applied synchronously is
   // replaced by the built-in table.
   SetFarBeamColors45();

   _resultTranslator = chartsTrunk.GetInterfaceX(ResultEngineInterfaces.RESULT_TRANSLATOR.ToString()) as ISupportInterfaceX;
   if (_resultTranslator == null)
   {
    throw new InvalidOperationException("PositionalStabilityDisplay was unable to get the ResultTranslator from the ChartsTrunk");
   }

   var posStabilityChanger = chartsTrunk.GetInterfaceX(ChartsInterfaces.POSITIONAL_STABILITY.ToString()) as ISupportServerChange;
   if (posStabilityChanger == null)
   {
    throw new InvalidOperationException("PositionalStabilityDisplay was unable to get PositionalStability from the ChartsTrunk");
   }
   var posStabilityRouter = new PositionalStabilityRouter();
   if (!posStabilityChanger.AddCallback(posStabilityRouter))
   {
    throw new InvalidOperationException("PositionalStabilityDisplay was unable to register for PositionalStability change events");
   }
   posStabilityRouter.EnableChange += PositionalStabilityEnableChanged;
   posStabilityRouter.AutoPanZoomChange += AutoPanZoomChanged;
   posStabilityRouter.ResetCalled += Reset;
   posStabilityRouter.LoadingMapChange += LoadingMapChanged;
   posStabilityChanger.EventRefresh(posStabilityRouter);
  }

  public Color[] Palette
  {
   get
   {
    // The getter hands out a copy so that callers cannot change the internal palette.
    var copyPalette = new Color[_palette.GetLength(0)];
    _palette.CopyTo(copyPalette, 0);
    return copyPalette;
   }
   set
   {
    _palette = value;
    // The setter stores the caller's array itself and queues a rebuild on the UI thread without
    // waiting for it.
    UserInterfaceTask.OnMain.InvokeAsync(async () => await ConstructImageWithCallBacks()).Forget();
   }
  }

  public double MaxPaletteScale
  {
   get
   {
    return _maxPaletteScale;
   }
   set
   {
    // Changes smaller than double.Epsilon are ignored.
    if (Math.Abs(_maxPaletteScale - value) < double.Epsilon)
    {
     return;
    }
    // Clamped to [MinPaletteScale, 100]; for example, with a minimum of 20, setting 10 stores 20.
    // Palette listeners and zoom listeners are both notified.
    _maxPaletteScale = Math.Min(100, Math.Max(_minPaletteScale, value));
    _beamDisplaycallbacks.CallAll((cb) =>
    {
     cb.PaletteChanged(this);
    });
    _zoom2DChangeCallbacks.CallAll((cb) => { cb.ScaleChanged(this); });
   }
  }

  public double MinPaletteScale
  {
   get { return _minPaletteScale; }
   set
   {
    if (Math.Abs(_minPaletteScale - value) < double.Epsilon)
    {
     return;
    }
    // Clamped to [0, MaxPaletteScale], and only palette listeners are notified.
    _minPaletteScale = Math.Max(0, Math.Min(_maxPaletteScale, value));
    _beamDisplaycallbacks.CallAll((cb) => { cb.PaletteChanged(this); });
   }
  }

  /// <summary>
  /// Shifts both bounds by value within 0..100, narrowing the window when it hits an end; for
  /// example, min 10 and max 90 shifted by 20 give max 100 and min 30. No listener is notified.
  /// </summary>
  public void ScaleBy(double value)
  {
   _maxPaletteScale = Math.Min(100, Math.Max(_minPaletteScale + value, _maxPaletteScale + value));
   _minPaletteScale = Math.Max(0, Math.Min(_maxPaletteScale + value, _minPaletteScale + value));
  }

  public async Task<BitmapSource> GetImage()
  {
   // The result can be null when there is no frame with data or when building the bitmap failed.
   await ConstructImage();
   return _image;
  }

  /// <summary>
  /// Range per palette colour. The first range lies just below the minimum threshold, shifted by
  /// the frame's SubtractionOffset. N-2 equal intervals follow, and the last range runs from
  /// maxValue to int.MaxValue. With 4 colours, min 0, max 100 and offset 0, the result is (-1,-1),
  /// (0,span-1), (span,2span-1) and (MAX_VALUE,int.MaxValue), where span is MAX_VALUE/2.
  /// </summary>
  public List<Range> PaletteValues
  {
   get
   {
    var subtractionOffset = 0;
    if (_currentFrame != null)
    {
     subtractionOffset = _currentFrame.SubtractionOffset;
    }
    var numOfColors = _palette.Length;
    var minValue = (_minPaletteScale / 100) * int.MaxValue;
    var maxValue = (_maxPaletteScale / 100) * MAX_VALUE - subtractionOffset;
    var intervalSpan = (maxValue - minValue) / (numOfColors - 2);
    var paletteValues = new List<Range>(numOfColors) { new Range((int)(minValue - 1 - subtractionOffset), (int)(minValue - 1)) };
    for (var i = 1; i < numOfColors - 1; i++)
    {
     paletteValues.Add(new Range((int)((i - 1) * intervalSpan + minValue), (int)(i * intervalSpan + minValue - 1)));
    }
    if (numOfColors > 1)
    {
     paletteValues.Add(new Range((int)maxValue, int.MaxValue));
    }
    return paletteValues;
   }
  }

  /// <summary>
  /// Frame data is row-major. Coordinates past the right or bottom edge return 0, and any
  /// exception, such as negative coordinates or no current frame, also yields 0.
  /// </summary>
  public int GetPixelValue(int x, int y)
  {
   var pixelValue = 0;
   try
   {
    if (x > _currentFrame.Width - 1 || y > _currentFrame.Height - 1)
    {
     return pixelValue;
    }
    pixelValue = _currentFrame.Data[_currentFrame.Width * y + x];
   }
   catch
   {
   }
   return pixelValue;
  }

  /// <summary>
  /// The callback is offered to each of the three collections, cast to that collection's interface.
  /// The result is true when at least one collection reports success.
  /// </summary>
  public bool AddCallback(IServerChange callback)
  {
   var retVal = false;
   retVal |= _beamDisplaycallbacks.AddCallback(callback as IBeamDisplay2DChange);
   retVal |= _pan2DChangeCallbacks.AddCallback(callback as IPan2DChange);
   retVal |= _zoom2DChangeCallbacks.AddCallback(callback as IZoomChange);
   return retVal;
  }

  public bool RemoveCallback(IServerChange callback)
  {
   var retVal = false;
   retVal |= _beamDisplaycallbacks.RemoveCallback(callback as IBeamDisplay2DChange);
   retVal |= _pan2DChangeCallbacks.RemoveCallback(callback as IPan2DChange);
   retVal |= _zoom2DChangeCallbacks.RemoveCallback(callback as IZoomChange);
   return retVal;
  }

  /// <summary>
  /// Pushes the current palette, translation and scale to one callback, for each interface it
  /// implements.
  /// </summary>
  public void EventRefresh(IServerChange callback)
  {
   (callback as IBeamDisplay2DChange)?.PaletteChanged(this);
   (callback as IPan2DChange)?.TranslationChanged(this);
   (callback as IZoomChange)?.ScaleChanged(this);
  }

  public Point Translation
  {
   get { return _translation; }
   // Each axis is clamped to the intersection of every pan listener's translation limits, and
   // listeners hear of it only when the clamped point differs.
   set
   {
    double minX, maxX, minY, maxY;
    GetTranslationXRange(out minX, out maxX);
    GetTranslationYRange(out minY, out maxY);
    value.X = Math.Min(Math.Max(minX, value.X), maxX);
    value.Y = Math.Min(Math.Max(minY, value.Y), maxY);
    if (value == _translation)
    {
     return;
    }
    _translation = value;
    _pan2DChangeCallbacks.CallAll(cb => cb.TranslationChanged(this));
   }
  }

  /// <summary>
  /// Starts from minIn/maxIn and narrows to the tightest listener bounds. If listeners disagree,
  /// min can end above max, and the Translation setter then settles on max; for example, min 10,
  /// max 5 and value 0 give 5.
  /// </summary>
  public void GetTranslationXRange(out double min, out double max, int minIn = -int.MaxValue, int maxIn = int.MaxValue)
  {
   min = minIn;
   max = maxIn;
   foreach (var callback in _pan2DChangeCallbacks.GetCallbacks())
   {
    min = Math.Max(callback.MinTranslation.X, min);
    max = Math.Min(callback.MaxTranslation.X, max);
   }
  }

  public void GetTranslationYRange(out double min, out double max, int minIn = -int.MaxValue, int maxIn = int.MaxValue)
  {
   min = minIn;
   max = maxIn;
   foreach (var callback in _pan2DChangeCallbacks.GetCallbacks())
   {
    min = Math.Max(callback.MinTranslation.Y, min);
    max = Math.Min(callback.MaxTranslation.Y, max);
   }
  }

  public double Scale
  {
   get { return _scale; }
   set
   {
    // The value is clamped to GetScaleRange first; a NaN result or a change below double.Epsilon
    // is dropped.
    double minScale, maxScale;
    GetScaleRange(out minScale, out maxScale);
    value = Math.Min(Math.Max(value, minScale), maxScale);
    if (double.IsNaN(value) || Math.Abs(_scale - value) < double.Epsilon)
    {
     return;
    }
    _scale = value;
    _zoom2DChangeCallbacks.CallAll(cb => cb.ScaleChanged(this));
   }
  }

  public void GetScaleRange(out double min, out double max)
  {
   min = MIN_SCALE;
   // For a 640x480 frame the upper bound is (640 + 480) / 25 = 44.8, and it is never below
   // MIN_SCALE.
   max = Math.Abs(_lastSize.Width) < double.Epsilon || Math.Abs(_lastSize.Height) < double.Epsilon
     ? double.MaxValue
     : Math.Max((_lastSize.Width + _lastSize.Height)/25, MIN_SCALE);
  }

  public void ZoomScaleBy(double delta)
  {
   Scale = _scale + (delta * SCALE_RATE * _scale);
  }

  private void LoadingMapChanged(bool loadingMap) 
  {
   _loadingMap = loadingMap;
  }

  private void PositionalStabilityEnableChanged(bool enabled)
  {
   // Enabling looks up the frame result and the peak result by name under the RESULT prefix, and
   // throws if either is missing or refuses registration.
   if (enabled)
   {
    _bd2DRouter.PaletteChange += PaletteChanged;
    _bsFrameRouter = new TranslatedResultChangeRouter();
    _bsFrame = _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.RESULT + ".PositionalStabilityFrame." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult;
    if (_bsFrame == null)
    {
     throw new InvalidOperationException("PositionalStabilityDisplay was unable to get the PositionalStabilityFrame result from the ResultTranslator");
    }
    if (!_bsFrame.AddCallback(_bsFrameRouter))
    {
     throw new InvalidOperationException("PositionalStabilityDisplay was unable to register for PositionalStabilityFrame change events");
    }
    _bsFrameRouter.OResultChange += FrameOResultChanged;

    _bsPeakPixelCountRouter = new TranslatedResultChangeRouter();
    _bsPeakPixelCount = _resultTranslator.GetInterfaceX(ResultTranslatorInterfaces.RESULT + ".PositionalStabilityPeakPixelCount." + nameof(MasterFrameName.FULL_FRAME)) as ITranslatedResult;
    if (_bsPeakPixelCount == null)
    {
     throw new InvalidOperationException("PositionalStabilityDisplay was unable to get the PositionalStabilityPeakPixelCount result from the ResultTranslator");
    }
    if (!_bsPeakPixelCount.AddCallback(_bsPeakPixelCountRouter))
    {
     throw new InvalidOperationException("PositionalStabilityDisplay was unable to register for PositionalStabilityPeakPixelCount change events");
    }
    _bsPeakPixelCountRouter.ResultChange += PeakPixelCountResultChanged;
   }
   else
   {
    // Disabling unregisters and drops both results and routers, so the next enable creates new
    // ones.
    _bd2DRouter.PaletteChange -= PaletteChanged;
    _bsFrame?.RemoveCallback(_bsFrameRouter);
    _bsFrameRouter = null;
    _bsFrame = null;

    _bsPeakPixelCount?.RemoveCallback(_bsPeakPixelCountRouter);
    _bsPeakPixelCountRouter = null;
    _bsPeakPixelCount = null;
   }
  }

  private void AutoPanZoomChanged(bool autoPanZoomEnabled)
  {
   _autoPanEnabled = autoPanZoomEnabled;
   if (_autoPanEnabled)
   {
    UpdatePanZoom();
   }
  }

  private void PeakPixelCountResultChanged(double? peak)
  {
   // Converts the peak into a percentage of int.MaxValue - 1; for example, half of that value
   // gives 50. A null peak lifts to null, so ?? gives 0, which the setter raises to
   // MinPaletteScale.
   MaxPaletteScale = peak / (int.MaxValue - 1) * 100 ?? 0;
  }

  private void Reset()
  {
   // _imageIsCurrent is left as it is, so GetImage keeps returning null until a new frame or
   // palette clears that flag.
   _image = null;
   _beamDisplaycallbacks.CallAll(cb => cb.ImageChanged(this));
  }

  private void FrameOResultChanged(object sender)
  {
   // Null senders, strings, non-frames and frames without data are ignored, and the previous frame
   // stays in place.
   if ((sender == null) || (sender is string))
   {
    return;
   }
   Size newSize;
   // This lock is shared with ConstructImage, so swapping the frame and clearing the flag cannot
   // interleave with a bitmap build.
   lock (this)
   {
    // Make local reference in case _currentFrame gets set null by another thread?
    var tempFrame = sender as IFrame;
    if (tempFrame == null)
    {
     return;
    }
    if (!tempFrame.HasData)
    {
     return;
    }
    _currentFrame = tempFrame;
    _imageIsCurrent = false;
   }
   newSize = new Size(_currentFrame.Width, _currentFrame.Height);
   // Only a size change rebuilds here. Same-size frames just mark the image stale, and listeners
   // rebuild it through GetImage after ImageChanged.
   if (_lastSize != newSize)
   {
    UserInterfaceTask.OnMain.Invoke(async () => await ConstructImageWithCallBacks());
   }
    _lastSize = newSize;
    UpdatePanZoom();
    _beamDisplaycallbacks.CallAll(cb => cb.ImageChanged(this));
  }

  private void PaletteChanged(object sender)
  {
   // Only senders implementing IBeamDisplay2D supply a palette.
   var beamDisplay = sender as IBeamDisplay2D;
   if (beamDisplay == null)
   {
    return;
   }
   Palette = beamDisplay.Palette;
  }

  private void UpdatePanZoom()
  {
   // Finds the bounding box of pixels with positive values. If no pixel is positive, the box stays
   // inverted: its centre equals the image centre, so translation becomes 0, and the negative size
   // makes the scale clamp to MIN_SCALE.
   if (_autoPanEnabled && _currentFrame != null && _currentFrame.HasData)
   {
    var frameWidth = _currentFrame.Width;
    var frameHeight = _currentFrame.Height;
    var frameData = _currentFrame.Data;
    var boxLeft = frameWidth + 1;
    var boxRight = -1;
    var boxTop = frameHeight + 1;
    var boxBottom = -1;
    for (var y = 0; y < frameHeight; y++)
    {
     for (var x = 0; x < frameWidth; x++)
     {
      if (frameData[y * frameWidth + x] > 0)
      {
       boxLeft = Math.Min(boxLeft, x);
       boxRight = Math.Max(boxRight, x);
       boxTop = Math.Min(boxTop, y);
       boxBottom = Math.Max(boxBottom, y);
      }
     }
    }
    var imageScaleXum = (double)_currentFrame.PixelScaleXum;
    double minX, maxX, minY, maxY;
    // While loading a map, the content box is turned into limits using PixelScaleXum: left and top
    // are divided by it, right and bottom are multiplied by it.
    int xMin = _loadingMap ? (int)(boxLeft / imageScaleXum) : -int.MaxValue;
    int xMax = _loadingMap ? (int)(boxRight * imageScaleXum) : int.MaxValue;
    int yMin = _loadingMap ? (int)(boxTop / imageScaleXum) : -int.MaxValue;
    int yMax = _loadingMap ? (int)(boxBottom * imageScaleXum) : int.MaxValue;
    GetTranslationXRange(out minX, out maxX, xMin, xMax);
    GetTranslationYRange(out minY, out maxY, yMin, yMax);
    var imageCenterX = frameWidth / 2.0;
    var imageCenterY = frameHeight / 2.0;
    var eCenterX = (boxRight + boxLeft) / 2.0;
    var eCenterY = (boxBottom + boxTop) / 2.0;
    // Content centred in the frame gives translation 0. For width 100, maxX 50 and box centre 25,
    // X = 50 - 50 * 25 / 50 = 25.
    Translation = new Point(maxX - (maxX * eCenterX / imageCenterX), maxY - (maxY * eCenterY / imageCenterY));
    var eWidth = boxRight - boxLeft;
    var eHeight = boxBottom - boxTop;
    double size;
    int imageSize;
    if (eWidth > eHeight)
    {
     size = eWidth;
     imageSize = frameWidth;
    }
    else
    {
     size = eHeight;
     imageSize = frameHeight;
    }
    // The longer box side fills 16/18 of the view; for example, a 50-wide box in a 100-wide frame
    // gives 100 / 50 / 1.125 ≈ 1.78. A one-pixel box divides by zero, giving infinity, which the
    // Scale setter clamps to the maximum.
    Scale = (imageSize / size) / ((18.0 / 16.0));
    if (_loadingMap) 
    {
      // Clearing the flag before recursing limits it to one extra pass, which uses the
      // unrestricted ranges.
      _loadingMap = false;
      UpdatePanZoom();
    }
   }
  }

  #region Palette Handling (Currently Hardcoded)

  /// <summary>
  /// Turns the RGB table into opaque colours. The first row colours values below the minimum
  /// threshold and the last row colours values at or above the maximum.
  /// </summary>
  private void SetFarBeamColors45()
  {
   int[,] colorArray45 = {
			{64, 64, 64}, //streaks in the dark
			{40, 0, 60},
			{50, 0, 70},
			{60, 0, 80},
			{70, 0, 85},
			{80, 0, 90},
			{95, 0, 100},
			{105, 0, 110},
			{115, 0, 115},
			{125, 0, 115},
			{140, 0, 115},
			{155, 0, 115},
			{170, 0, 115},
			{185, 0, 115},
			{200, 0, 125},
			{210, 0, 135},
			{220, 0, 150},
			{220, 0, 180},
			{205, 0, 200},
			{205, 0, 230},
			{190, 0, 255},
			{170, 0, 255},
			{150, 0, 255},
			{130, 0, 255},
			{110, 0, 255},
			{80, 0, 255},
			{40, 0, 255},
			{0, 0, 255},
			//Blue
			{0, 0, 245},
			{0, 0, 235},
			{0, 0, 225},
			{0, 0, 215},
			{0, 0, 205},
			{0, 35, 205},
			{0, 50, 205},
			{0, 65, 205},
			{0, 80, 205},
			{0, 95, 205},
			{0, 105, 210},
			{0, 115, 220},
			{0, 125, 225},
			{0, 125, 235},
			{0, 135, 240},
			{0, 145, 250},
			{0, 155, 255},
			{0, 170, 255},
			{0, 185, 255},
			{0, 195, 255},
			{0, 210, 255},
			{0, 230, 255},
			{0, 245, 255},
			//Green
			{0, 255, 235},
			{0, 255, 220},
			{0, 255, 180},
			{0, 255, 140},
			{0, 255, 80},
			{0, 255, 0},
			{0, 240, 0},
			{0, 235, 0},
			{0, 230, 0},
			{0, 225, 0},
			{0, 220, 0},
			{0, 215, 0},
			{0, 210, 0},
			{0, 205, 0},
			{0, 200, 0},
			{0, 195, 0},
			{0, 190, 0},
			{30, 195, 0},
			{35, 200, 0},
			{40, 205, 0},
			{50, 210, 0},
			{70, 215, 0},
			{90, 220, 0},
			{118, 225, 0},
			{137, 230, 0},
			{156, 234, 0},
			{174, 238, 0},
			{191, 241, 0},
			{207, 245, 0},
			{221, 248, 0},
			{233, 250, 0},
			{242, 252, 0},
			{249, 254, 0},
			{254, 255, 0},
			//RED
			{255, 255, 0}, //yellow
			{255, 254, 0},
			{255, 252, 0},
			{255, 249, 0},
			{255, 244, 0},
			{255, 238, 0},
			{255, 231, 0},
			{255, 223, 0},
			{255, 215, 0},
			{255, 206, 0},
			{255, 196, 0},
			{255, 187, 0},
			{255, 177, 0},
			{255, 168, 0},
			{255, 160, 0},
			{255, 152, 0},
			{255, 145, 0},
			{255, 139, 0},
			{255, 134, 0},
			{255, 131, 0},
			{255, 129, 0},
			{255, 128, 0},
			{255, 127, 0},
			{255, 125, 0},
			{255, 122, 0},
			{255, 117, 0},
			{255, 111, 0},
			{255, 104, 0},
			{255, 96, 0},
			{255, 87, 0},
			{255, 78, 0},
			{255, 69, 0},
			{255, 59, 0},
			{255, 50, 0},
			{255, 41, 0},
			{255, 32, 0},
			{255, 24, 0},
			{255, 17, 0},
			{255, 11, 0},
			{255, 6, 0},
			{255, 3, 0},
			{255, 1, 0},
			{255, 0, 0},
			{255, 0, 1},//red
			{255, 255, 255}//saturated
		};

   var numOfColors = colorArray45.GetLength(0);
   _palette = new Color[numOfColors];
   for (var i = 0; i < numOfColors; i++)
   {
    var curPalette = new Color
    {
     R = (byte)colorArray45[i, 0],
     G = (byte)colorArray45[i, 1],
     B = (byte)colorArray45[i, 2],
     A = 255
    };
    _palette[i] = curPalette;
   }
  }

  #endregion

  #region Image Handling

  /// <summary>
  /// Each source value maps to palette[0] below minval, to the last colour at or above maxval, and
  /// otherwise to index floor((v - minval) / span) + 1. With 4 colours and a range of 0..100, span
  /// is 50, so the value 60 maps to index 2. Memory errors while creating the bitmap return null.
  /// </summary>
  private static unsafe BitmapSource ConstructDisplayBitmap32(int* src, int* dest, int height, int width, Color[] palette, double minval, double maxval)
  {
   var setCount = palette.Length;
   var start = src;
   var destStart = dest;
   var frameSize = height * width;
   var minColor = palette[0];
   var maxColor = palette[setCount - 1];
   var intervalSpan = (maxval - minval) / (setCount - 2);
   while ((start - src) < frameSize)
   {
    var value = *start++;
    Color color;
    if (value < minval)
    {
     color = minColor;
    }
    else if (value >= maxval)
    {
     color = maxColor;
    }
    else
    {
     color = palette[(int)((value - minval) / intervalSpan) + 1];
    }
    *destStart++ = color.R << 16 | color.G << 8 | color.B;
   }
   // Each pixel is written as 0x00RRGGBB, which a little-endian Bgr32 buffer reads as blue, green,
   // red.
   var stride = width * 4; // 4 bytes per pixel (bgr32)
   try
   {
    return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr32, null, (IntPtr)dest, height*stride, stride);
   }
   catch (System.InsufficientMemoryException)
   {
    return null;
   }
   catch (OutOfMemoryException)
   {
    return null;
   }
  }

  private async Task ConstructImage()
  {
   await DispatcherTaskScheduler.Run(() =>
   {
    lock (this)
    {
     if (_imageIsCurrent)
     {
      return;
     }
     if ((_currentFrame == null) || (_currentFrame.HasData == false))
     {
      _image = null;
      return;
     }
     var width = _currentFrame.Width;
     var height = _currentFrame.Height;
     // A new buffer is allocated only when the pixel count changes, collecting first so that the
     // old buffer can be freed. If allocation fails, the method returns with no buffer and the
     // flag still cleared.
     if ((_pixels == null) || (_pixels.Length != (width * height)))
     {
      _pixels = null;
      GC.Collect();
      GC.WaitForPendingFinalizers();
      try
      {
       _pixels = new int[width*height];
      }
      catch (OutOfMemoryException)
      {
       return;
      }
     }
     // The minimum threshold is a percentage of int.MaxValue plus 1, and the maximum is a
     // percentage of MAX_VALUE, matching PaletteValues.
     var minValue = ((_minPaletteScale / 100) * int.MaxValue + 1);
     var maxValue = ((_maxPaletteScale / 100) * MAX_VALUE);
     unsafe
     {
      // The fixed statements pin both arrays so that the raw pointers stay valid while the bitmap
      // is built.
      fixed (int* pSrc = _currentFrame.Data)
      {
       fixed (int* pDest = _pixels)
       {
        _image = ConstructDisplayBitmap32(pSrc, pDest, height, width, _palette, minValue, maxValue);
       }
      }
     }
     // A frozen bitmap can be read from threads other than the dispatcher that built it.
     _image?.Freeze();

     if (_image == null)
     {
      _imageIsCurrent = false;
      return;
     }

     _imageIsCurrent = true;
     return;
    }
   });
  }

  private async Task ConstructImageWithCallBacks()
  {
   // Without a frame with data, listeners are still told the image changed, and GetImage will then
   // return null.
   if ((_currentFrame == null) || (_currentFrame.HasData == false))
   {
    _imageIsCurrent = false;
    _beamDisplaycallbacks.CallAll((cb) =>
    {
     cb.ImageChanged(this);
    });
    return;
   }

   // Clearing the flag forces ConstructImage to rebuild even for an unchanged frame, as palette
   // changes need. ImageChanged is raised before PaletteChanged.
   _imageIsCurrent = false;
   await ConstructImage();
   _beamDisplaycallbacks.CallAll((cb) =>
   {
    cb.ImageChanged(this);
   });
   _beamDisplaycallbacks.CallAll((cb) =>
   {
    cb.PaletteChanged(this);
   });
  }

  #endregion
 }
}
