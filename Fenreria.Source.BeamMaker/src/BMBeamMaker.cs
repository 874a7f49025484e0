/*
 * Keeps the settings of six beams, each with its own geometry, power, phase and generator shape,
 * and exposes the selected beam through clamped properties that notify registered listeners after
 * each change. The constructor looks up a raw data source and three shape generators through the
 * trunk and subscribes to all four, then builds the default beam table. Selecting a beam pushes
 * its stored shape parameters into the matching generator, while generator changes are copied back
 * into the selected beam's entry, so the generators always describe the selected beam. Pixel
 * scales and the frame size from the data source turn the unitless beam-to-frame scales into
 * widths. GetState and SetState save and restore the table, and SetState also accepts older
 * single-beam keys.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.Shared.BeamMaker;
using Fenreria.Source.BeamMaker.Properties;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;


#nullable disable
namespace Fenreria.Source.BeamMaker;

/// <summary>Revamped version of BMBeamMaker.</summary>
public class BMBeamMaker : SingletonRefObject, IBeamMaker, ISupportServerChange, IPersistent
{
  /// <summary>Trunk used to look up the interfaces BeamMaker depends on</summary>
  protected ICoreLogicTrunk _bmTrunk;
  /// <summary>
  /// Fixed size of every per-beam list; Beams, _beamMakerStructs and _beamShapeStructs always hold
  /// exactly this many entries after SetupDefaultBeams, and each index in them refers to the same
  /// beam.
  /// </summary>
  private const int BEAM_COUNT = 6;
  /// <summary>Index of the beam currently being formed</summary>
  private int _currentBeam;
  /// <summary>Handles our callback implementation</summary>
  protected ServerChangeCollection<IBeamMakerChange> _callbackImp;
  /// <summary>
  /// Reference to an RAW_DATA_SOURCE that BeamMaker acts on
  /// </summary>
  private IRawDataSource _rds;
  /// <summary>
  /// Size of one pixel in X, clamped by the PixelScaleX setter to [0.01, 100]; multiplying a
  /// beam-to-frame scale by the frame width and this value gives the beam width.
  /// </summary>
  private double _pixelScaleX;
  /// <summary>
  /// Y counterpart of _pixelScaleX, used with the frame height.
  /// </summary>
  private double _pixelScaleY;
  /// <summary>
  /// Starts at zero and is set to the default of 12 at the end of the constructor; the setter keeps
  /// it within [8, 32].
  /// </summary>
  private int _pixelBits;
  /// <summary>
  /// The generators are shared by all beams and hold only the selected beam's shape; each beam's
  /// own copy lives in _beamShapeStructs.
  /// </summary>
  private readonly IHermite _hermite;
  private readonly ILaguerre _laguerre;
  private readonly IDonut _donut;
  /// <summary>
  /// Mirrors Beams[_currentBeam]; BeamSelect reloads it on each selection change, and BeamType
  /// writes both values together.
  /// </summary>
  private GeneratorType _beamType = GeneratorType.Hermite;
  /// <summary>Represents maximum possible values allotted by Beam Maker.</summary>
  private readonly BeamMakerSettings _max = new BeamMakerSettings(1.0, 1.0, 1.0, 1.5707963267948966, 1.0, 1.0, 10000.0, 6.283185307179586);
  /// <summary>Represents minimum possible values allotted by Beam Maker.</summary>
  private readonly BeamMakerSettings _min = new BeamMakerSettings(0.01, 0.01, 0.0, -1.5707963267948966, 0.0, 0.0, 0.0, 0.0);
  /// <summary>
  /// Represents default values for when BeammMaker is Intialized.
  /// </summary>
  private readonly BeamMakerSettings _default = new BeamMakerSettings(0.25, 0.25, 0.95, 0.0, 0.5, 0.5, 10.0, 0.0);
  /// <summary>Holds the settings of each beam</summary>
  private readonly List<BeamMakerSettings> _beamMakerStructs = new List<BeamMakerSettings>();
  /// <summary>Holds the shape parameters of each beam</summary>
  private readonly List<object> _beamShapeStructs = new List<object>();
  /// <summary>Holds generator types for the beams</summary>
  public List<GeneratorType> Beams { get; } = new List<GeneratorType>();

  /// <summary>Beam Maker Constructor</summary>
  public BMBeamMaker(ICoreLogicTrunk trunk)
  {
    // A null trunk is rejected up front because every later step in the constructor depends on it.
    this._bmTrunk = trunk != null ? trunk : throw new ArgumentException("Valid trunk object required to create BMBeamMaker");
    // Every notification raised by this class is sent through this collection, and the class also
    // uses it as the lock object around those notifications.
    this._callbackImp = new ServerChangeCollection<IBeamMakerChange>("C:\\agent-2\\_work\\426\\s\\Common\\Source\\Fenreria.Source.BeamMaker\\BMBeamMaker.cs");
    this._rds = this._bmTrunk.GetInterfaceX("RAW_DATA_SOURCE") as IRawDataSource;
    // The pixel scales are read before any router is registered; the setters clamp the values and
    // notify, although no listener can be registered yet at this point.
    this.PixelScaleX = (this._rds.CurrentFrameFormat as IRawFrame).PixelScaleXum;
    this.PixelScaleY = (this._rds.CurrentFrameFormat as IRawFrame).PixelScaleYum;
    RawDataSourceRouter router = new RawDataSourceRouter(nameof (BMBeamMaker));
    // Frame format changes go to OnFrameFormatChange, which refreshes the pixel scales and the
    // derived widths.
    router.FrameFormatChange += new Void_Object(this.OnFrameFormatChange);
    this._rds.AddCallback(router);
    // Asks the data source to refresh the router it has just registered.
    this._rds.EventRefresh(router);
    this._hermite = (IHermite) this._bmTrunk.GetInterfaceX("HERMITE");
    BMHermiteRouter bmHermiteRouter = new BMHermiteRouter(nameof (BMBeamMaker));
    // Each generator handler writes the new value into the shape entry of the beam selected at the
    // time of the event, so a change made directly on a generator is remembered for that beam
    // only. The handlers assume that entry is a struct of the matching generator type.
    bmHermiteRouter.MTermsChange += new Void_Object(sender => (this._beamShapeStructs[this._currentBeam] as HermiteStruct).MTerms = this._hermite.MTerms);
    bmHermiteRouter.NTermsChange += new Void_Object(sender => (this._beamShapeStructs[this._currentBeam] as HermiteStruct).NTerms = this._hermite.NTerms);
    this._hermite.AddCallback(bmHermiteRouter);
    this._laguerre = (ILaguerre) this._bmTrunk.GetInterfaceX("LAGUERRE");
    BMLaguerreRouter bmLaguerreRouter = new BMLaguerreRouter(nameof (BMBeamMaker));
    bmLaguerreRouter.PTermsChange += new Void_Object(sender => (this._beamShapeStructs[this._currentBeam] as LaguerreStruct).PTerms = this._laguerre.PTerms);
    bmLaguerreRouter.LTermsChange += new Void_Object(sender => (this._beamShapeStructs[this._currentBeam] as LaguerreStruct).LTerms = this._laguerre.LTerms);
    bmLaguerreRouter.ModeTypeChange += new Void_Object(sender => (this._beamShapeStructs[this._currentBeam] as LaguerreStruct).ModeType = this._laguerre.ModeType);
    this._laguerre.AddCallback(bmLaguerreRouter);
    this._donut = (IDonut) this._bmTrunk.GetInterfaceX("DONUT");
    BMDonutRouter bmDonutRouter = new BMDonutRouter(nameof (BMBeamMaker));
    bmDonutRouter.ThinChange += new Void_Object(sender => (this._beamShapeStructs[this._currentBeam] as DonutStruct).Thin = this._donut.Thin);
    this._donut.AddCallback(bmDonutRouter);
    // Must run after the generator lookups, because the first beam's Hermite entry is seeded from
    // the Hermite generator's current terms.
    this.SetupDefaultBeams();
    int minValue;
    int maxValue;
    int value;
    // Only the default value is used, so the pixel bits start at 12 and the setter notifies
    // because the field still holds zero.
    this.GetPixelBitsRange(out minValue, out maxValue, out value);
    this.PixelBits = value;
  }

  /// <summary>
  /// Builds the six-beam table in place: the first beam uses _beamType (Hermite at construction)
  /// with a Hermite shape taken from the generator, and the other five have type None and a null
  /// shape. It writes the lists directly, so no property notifications fire apart from those
  /// BeamSelect may raise.
  /// </summary>
  private void SetupDefaultBeams()
  {
    // At construction _currentBeam is already 0, so this setter returns at once; that early return
    // matters because Beams is still empty here and the setter would otherwise index into it.
    this.BeamSelect = 0;
    this._beamMakerStructs.Clear();
    // Each beam gets its own new settings object copied from _default, so editing one beam never
    // changes another beam or the defaults.
    for (int index = 0; index < BEAM_COUNT; ++index)
      this._beamMakerStructs.Add(new BeamMakerSettings(this._default.BeamToFrameScaleX, this._default.BeamToFrameScaleY, this._default.BeamIntensityScale, this._default.BeamAngle, this._default.CenterX, this._default.CenterY, this._default.Power, this._default.Phase));
    this.Beams.Clear();
    this.Beams.Add(this._beamType);
    for (int index = 1; index < BEAM_COUNT; ++index)
      this.Beams.Add(GeneratorType.None);
    this._beamShapeStructs.Clear();
    // Only beam 0 gets a shape object; a null entry marks a beam whose type is None.
    this._beamShapeStructs.Add(new HermiteStruct(this._hermite.MTerms, this._hermite.NTerms));
    for (int index = 1; index < BEAM_COUNT; ++index)
      this._beamShapeStructs.Add(null);
  }

  /// <summary>
  /// Unlike SetupDefaultBeams, this resets through the public properties, so every value is clamped
  /// and each change notifies listeners. It visits beams 0 to 5 in turn and finishes with beam 0
  /// selected.
  /// </summary>
  private void ResetToDefaultBeams()
  {
    for (int index = 0; index < BEAM_COUNT; ++index)
    {
      this.BeamSelect = index;
      // Changing a beam's type through BeamType replaces its shape entry; a beam set to None gets
      // a null shape.
      this.BeamType = index == 0 ? GeneratorType.Hermite : GeneratorType.None;
      this.BeamAngle = this._default.BeamAngle;
      this.BeamToFrameScaleX = this._default.BeamToFrameScaleX;
      this.BeamToFrameScaleY = this._default.BeamToFrameScaleY;
      this.BeamIntensityScale = this._default.BeamIntensityScale;
      this.XLoc = this._default.CenterX;
      this.YLoc = this._default.CenterY;
      this.BeamPower = this._default.Power;
      this.Phase = this._default.Phase;
    }
    // After the loop beam 5 is selected, so selecting 0 again reloads beam 0's type and shape into
    // the generators and notifies listeners.
    this.BeamSelect = 0;
  }

  /// <summary>Gets or sets the beam that is being formed</summary>
  public int BeamSelect
  {
    get => this._currentBeam;
    set
    {
      // Selecting the beam that is already selected does nothing, so there is no generator update
      // and no BeamSelectedChanged notification.
      if (value == this._currentBeam)
        return;
      lock (this._callbackImp)
      {
        // The index is updated before the generators are written. If a generator reports these
        // writes back through the routers registered in the constructor, the handlers then store
        // the values in the newly selected beam's entry, which already holds them. An index
        // outside 0 to 5 makes the next line throw after _currentBeam has already changed.
        this._currentBeam = value;
        this._beamType = this.Beams[this._currentBeam];
        // A beam of type None matches no case, so the generators keep the shape of the previously
        // selected beam.
        switch (this._beamType)
        {
          case GeneratorType.Hermite:
            this._hermite.MTerms = (this._beamShapeStructs[this._currentBeam] as HermiteStruct).MTerms;
            this._hermite.NTerms = (this._beamShapeStructs[this._currentBeam] as HermiteStruct).NTerms;
            break;
          case GeneratorType.Laguerre:
            this._laguerre.ModeType = (this._beamShapeStructs[this._currentBeam] as LaguerreStruct).ModeType;
            this._laguerre.LTerms = (this._beamShapeStructs[this._currentBeam] as LaguerreStruct).LTerms;
            this._laguerre.PTerms = (this._beamShapeStructs[this._currentBeam] as LaguerreStruct).PTerms;
            break;
          case GeneratorType.Donut:
            this._donut.Thin = (this._beamShapeStructs[this._currentBeam] as DonutStruct).Thin;
            break;
        }
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamSelectedChanged(this)));
      }
    }
  }

  /// <summary>
  /// Gets Beam settings for the requested beam index.
  /// </summary>
  /// <param name="beamIndex">Index of the beam to get</param>
  /// <returns>Beam setting structure for the given index.</returns>
  public BeamMakerSettings GetBeamSetting(int beamIndex)
  {
    // Returns the stored settings object itself, not a copy, so changes the caller makes to it
    // change the beam without clamping or notification.
    return this._beamMakerStructs[beamIndex];
  }

  /// <summary>
  /// Gets Beam shape parameters for the requested beam index.
  /// </summary>
  /// <param name="beamIndex">Index of the beam to get</param>
  /// <returns>Beam shape parameter structure for the given index.</returns>
  public object GetBeamShapeSetting(int beamIndex) => this._beamShapeStructs[beamIndex];

  /// <summary>
  /// Handler for frame format changes from the raw data source. The pixel-scale setters notify only
  /// if the scale changes, but the frame width or height may change on its own, so all four width
  /// and scale notifications are then sent every time.
  /// </summary>
  private void OnFrameFormatChange(object sender)
  {
    this.PixelScaleX = (this._rds.CurrentFrameFormat as IRawFrame).PixelScaleXum;
    this.PixelScaleY = (this._rds.CurrentFrameFormat as IRawFrame).PixelScaleYum;
    lock (this._callbackImp)
    {
      this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamWidthXChanged(this)));
      this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamWidthYChanged(this)));
      this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.PixelScaleXChanged(this)));
      this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.PixelScaleYChanged(this)));
    }
  }

  /// <summary>
  /// Debug support: returns the settings of the selected beam as text
  /// </summary>
  public override string ToString() => this._beamMakerStructs[this.BeamSelect].ToString();

  /// <summary>Gets or sets the type of generator to employ</summary>
  public GeneratorType BeamType
  {
    // Returns the selected beam's type as last loaded by BeamSelect or set here.
    get => this._beamType;
    set
    {
      // Setting the current type again returns early, so the beam keeps its stored shape
      // parameters instead of being reseeded from the generator.
      if (value == this._beamType)
        return;
      this._beamType = value;
      this.Beams[this._currentBeam] = value;
      // A beam given a new type gets a fresh shape struct seeded from that generator's current
      // parameters: Hermite uses M and N terms, Laguerre uses L terms, P terms and mode type,
      // Donut uses Thin, and None gives a null entry. The beam's earlier shape is discarded.
      this._beamShapeStructs[this._currentBeam] = value != GeneratorType.Hermite ? (value != GeneratorType.Laguerre ? (value != GeneratorType.Donut ? (object) null : (object) new DonutStruct(this._donut.Thin)) : (object) new LaguerreStruct(this._laguerre.LTerms, this._laguerre.PTerms, this._laguerre.ModeType)) : (object) new HermiteStruct(this._hermite.MTerms, this._hermite.NTerms);
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamTypeChanged(this)));
      }
    }
  }

  /// <summary>
  /// Gets Generator Types supported by this Beam Maker
  /// </summary>
  public IDictionary<string, GeneratorType> SupportedGeneratorTypes
  {
    get
    {
      // Builds a new dictionary on each call, keyed by the display strings from the project
      // resources, with one entry for each of the four generator types.
      return new Dictionary<string, GeneratorType>()
      {
        {
          Resources.None,
          GeneratorType.None
        },
        {
          Resources.Hermite,
          GeneratorType.Hermite
        },
        {
          Resources.Laguerre,
          GeneratorType.Laguerre
        },
        {
          Resources.Donut,
          GeneratorType.Donut
        }
      };
    }
  }

  /// <summary>
  /// Gets or sets the Beam width (defined to be 6 sigma)
  /// </summary>
  public double BeamWidthX
  {
    // Width is scale × frame width in pixels × pixel scale; for example, a scale of 0.25 with a
    // frame 640 pixels wide and a pixel scale of 4.5 gives 0.25 × 640 × 4.5 = 720.
    get => this._beamMakerStructs[this._currentBeam].BeamToFrameScaleX * this._rds.CurrentFrameFormat.Width * this.PixelScaleX;
    set
    {
      // Compared before clamping, so an out-of-range request that would clamp to the current width
      // is still stored and notified.
      if (value == this.BeamWidthX)
        return;
      // For a Laguerre beam the Y width is set to the same requested value first, so both axes
      // follow an X width change.
      if (this.BeamType == GeneratorType.Laguerre)
        this.BeamWidthY = value;
      double minWidth = this._min.BeamToFrameScaleX * this._rds.CurrentFrameFormat.Width * this.PixelScaleX;
      double maxWidth = this._max.BeamToFrameScaleX * this._rds.CurrentFrameFormat.Width * this.PixelScaleX;
      // With a frame 640 pixels wide and a pixel scale of 4.5, the limits are 0.01 × 640 × 4.5 =
      // 28.8 and 1.0 × 640 × 4.5 = 2880; a request of 5000 becomes 2880 and is stored as a scale
      // of 2880 / 2880 = 1.0.
      value = Math.Min(maxWidth, Math.Max(minWidth, value));
      // Only the unitless scale is stored, so the width later follows changes in frame size or
      // pixel scale.
      this._beamMakerStructs[this.BeamSelect].BeamToFrameScaleX = value / (this._rds.CurrentFrameFormat.Width * this.PixelScaleX);
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamWidthXChanged(this)));
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamToFrameScaleXChanged(this)));
      }
    }
  }

  /// <summary>
  /// Gets or sets the Beam width (defined to be 6 sigma)
  /// </summary>
  public double BeamWidthY
  {
    // Same as BeamWidthX but uses the frame height and the Y pixel scale; for example, 0.25 × 480
    // × 4.5 = 540.
    get => this._beamMakerStructs[this._currentBeam].BeamToFrameScaleY * this._rds.CurrentFrameFormat.Height * this.PixelScaleY;
    set
    {
      double minWidth = this._min.BeamToFrameScaleY * this._rds.CurrentFrameFormat.Height * this.PixelScaleY;
      double maxWidth = this._max.BeamToFrameScaleY * this._rds.CurrentFrameFormat.Height * this.PixelScaleY;
      // Clamped before the equality test, so a request that clamps to the current width notifies
      // nothing.
      value = Math.Min(maxWidth, Math.Max(minWidth, value));
      if (value == this.BeamWidthY)
        return;
      this._beamMakerStructs[this.BeamSelect].BeamToFrameScaleY = value / (this._rds.CurrentFrameFormat.Height * this.PixelScaleY);
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamWidthYChanged(this)));
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamToFrameScaleYChanged(this)));
      }
    }
  }

  /// <summary>Gets or sets the beam rotation angle</summary>
  public double BeamAngle
  {
    // Angle of the selected beam, kept within ±1.5707963267948966 by the setter.
    get => this._beamMakerStructs[this.BeamSelect].BeamAngle;
    set
    {
      // Compared before clamping, so an out-of-range request whose clamped value equals the stored
      // angle is still written and notified.
      if (value == this._beamMakerStructs[this.BeamSelect].BeamAngle)
        return;
      value = Math.Min(value, this._max.BeamAngle);
      value = Math.Max(this._min.BeamAngle, value);
      this._beamMakerStructs[this.BeamSelect].BeamAngle = value;
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamAngleChanged(this)));
      }
    }
  }

  /// <summary>Gets or sets the phase of the beam</summary>
  public double Phase
  {
    get => this._beamMakerStructs[this.BeamSelect].Phase;
    set
    {
      // Kept within [0, 6.283185307179586] by the two limits below; a request of 7.0 is stored as
      // 6.283185307179586.
      value = Math.Min(value, this._max.Phase);
      value = Math.Max(this._min.Phase, value);
      if (value == this._beamMakerStructs[this.BeamSelect].Phase)
        return;
      this._beamMakerStructs[this.BeamSelect].Phase = value;
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamPhaseChanged(this)));
      }
    }
  }

  /// <summary>
  /// Gets or sets the number of bits in an image pixel (e.g. 12bits)
  /// </summary>
  public int PixelBits
  {
    get => this._pixelBits;
    set
    {
      // Kept within [8, 32], the same limits GetPixelBitsRange reports; a request of 64 becomes 32
      // and a request of 4 becomes 8.
      value = Math.Min(value, 32);
      value = Math.Max(value, 8);
      if (value == this._pixelBits)
        return;
      this._pixelBits = value;
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.PixelBitsChanged(this)));
      }
    }
  }

  /// <summary>Gets or sets the X scaling of the beam to image.</summary>
  public double BeamToFrameScaleX
  {
    get => this._beamMakerStructs[this.BeamSelect].BeamToFrameScaleX;
    set
    {
      // The scale is kept within [0.01, 1.0]; since widths are derived from it, listeners are told
      // about the width change as well.
      value = Math.Min(value, this._max.BeamToFrameScaleX);
      value = Math.Max(value, this._min.BeamToFrameScaleX);
      if (value == this._beamMakerStructs[this.BeamSelect].BeamToFrameScaleX)
        return;
      this._beamMakerStructs[this.BeamSelect].BeamToFrameScaleX = value;
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamToFrameScaleXChanged(this)));
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamWidthXChanged(this)));
      }
    }
  }

  /// <summary>Gets or sets the Y scaling of the beam to image.</summary>
  public double BeamToFrameScaleY
  {
    get => this._beamMakerStructs[this.BeamSelect].BeamToFrameScaleY;
    set
    {
      // Y counterpart of BeamToFrameScaleX, with the same [0.01, 1.0] limits and the same pair of
      // notifications.
      value = Math.Min(value, this._max.BeamToFrameScaleY);
      value = Math.Max(value, this._min.BeamToFrameScaleY);
      if (value == this._beamMakerStructs[this.BeamSelect].BeamToFrameScaleY)
        return;
      this._beamMakerStructs[this.BeamSelect].BeamToFrameScaleY = value;
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamToFrameScaleYChanged(this)));
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamWidthYChanged(this)));
      }
    }
  }

  /// <summary>Gets or sets the Beam To Intensity Scale factor</summary>
  /// <remarks>
  /// The beams are not PEAK scaled and range from -1 to 1, beam scale factor gives a way
  /// to display a more maximized beam representation.
  /// </remarks>
  public double BeamIntensityScale
  {
    // Kept within [0, 1] by the setter, with 0.95 as the default.
    get => this._beamMakerStructs[this.BeamSelect].BeamIntensityScale;
    set
    {
      value = Math.Min(value, this._max.BeamIntensityScale);
      value = Math.Max(value, this._min.BeamIntensityScale);
      if (value == this._beamMakerStructs[this.BeamSelect].BeamIntensityScale)
        return;
      this._beamMakerStructs[this.BeamSelect].BeamIntensityScale = value;
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamIntensityScaleChanged(this)));
      }
    }
  }

  /// <summary>
  /// Gets or sets a value representing how much power is contained in the beam
  /// </summary>
  public double BeamPower
  {
    // Kept within [0, 10000] by the setter, with 10 as the default.
    get => this._beamMakerStructs[this.BeamSelect].Power;
    set
    {
      value = Math.Min(value, this._max.Power);
      value = Math.Max(value, this._min.Power);
      if (value == this._beamMakerStructs[this.BeamSelect].Power)
        return;
      this._beamMakerStructs[this.BeamSelect].Power = value;
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamPowerChanged(this)));
      }
    }
  }

  /// <summary>Gets or sets the X scaling of pixels to microns.</summary>
  public double PixelScaleX
  {
    get => this._pixelScaleX;
    set
    {
      // Kept within [0.01, 100]; because BeamWidthX depends on this value, a change also raises
      // BeamWidthXChanged.
      value = Math.Min(value, 100.0);
      value = Math.Max(value, 0.01);
      if (value == this._pixelScaleX)
        return;
      this._pixelScaleX = value;
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.PixelScaleXChanged(this)));
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamWidthXChanged(this)));
      }
    }
  }

  /// <summary>Gets or sets the Y scaling of pixels to microns.</summary>
  public double PixelScaleY
  {
    get => this._pixelScaleY;
    set
    {
      // Y counterpart of PixelScaleX, with the same limits and a BeamWidthYChanged notification.
      value = Math.Min(value, 100.0);
      value = Math.Max(value, 0.01);
      if (value == this._pixelScaleY)
        return;
      this._pixelScaleY = value;
      lock (this._callbackImp)
      {
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.PixelScaleYChanged(this)));
        this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamWidthYChanged(this)));
      }
    }
  }

  /// <summary>Get or set the location of the center of the beam.</summary>
  public double XLoc
  {
    // Centre of the selected beam as a fraction of the frame, kept within [0, 1] by the setter.
    get => this._beamMakerStructs[this._currentBeam].CenterX;
    set
    {
      // Compared before clamping, so a request of 1.5 when the centre is already 1.0 is still
      // written and notified.
      if (value == this._beamMakerStructs[this._currentBeam].CenterX)
        return;
      value = Math.Min(1.0, value);
      value = Math.Max(0.0, value);
      this._beamMakerStructs[this._currentBeam].CenterX = value;
      this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamMakerLocationChanged(this)));
    }
  }

  /// <summary>Get or set the location of the center of the beam.</summary>
  public double YLoc
  {
    // Y counterpart of XLoc, with the same [0, 1] limits and the same location notification.
    get => this._beamMakerStructs[this._currentBeam].CenterY;
    set
    {
      if (value == this._beamMakerStructs[this._currentBeam].CenterY)
        return;
      value = Math.Min(1.0, value);
      value = Math.Max(0.0, value);
      this._beamMakerStructs[this._currentBeam].CenterY = value;
      this._callbackImp.CallAll(new Action<IBeamMakerChange>(cb => cb.BeamMakerLocationChanged(this)));
    }
  }

  /// <summary>Get the range of valid beam angles.</summary>
  /// <param name="dMin">Minimum allowed angle</param>
  /// <param name="dMax">Maximum allowed angle</param>
  /// <param name="dDefault">Initial angle</param>
  public void GetBeamAngleRange(out double dMin, out double dMax, out double dDefault)
  {
    dMin = this._min.BeamAngle;
    dMax = this._max.BeamAngle;
    dDefault = this._default.BeamAngle;
  }

  /// <summary>Get the range of valid beam widths (Width defined as 6 sigma).</summary>
  /// <param name="dMin">Minimum</param>
  /// <param name="dMax">Maximum</param>
  /// <param name="dDefault">Initial</param>
  public void GetBeamWidthXRange(out double dMin, out double dMax, out double dDefault)
  {
    // Unlike the fixed-range getters, these limits come from the current frame width and pixel
    // scale, so they change when either one does.
    dMin = this._min.BeamToFrameScaleX * this._rds.CurrentFrameFormat.Width * this.PixelScaleX;
    dMax = this._max.BeamToFrameScaleX * this._rds.CurrentFrameFormat.Width * this.PixelScaleX;
    dDefault = this._default.BeamToFrameScaleX * this._rds.CurrentFrameFormat.Width * this.PixelScaleX;
  }

  /// <summary>Get the range of valid beam widths (Width defined as 6 sigma).</summary>
  /// <param name="dMin">Minimum</param>
  /// <param name="dMax">Maximum</param>
  /// <param name="dDefault">Initial</param>
  public void GetBeamWidthYRange(out double dMin, out double dMax, out double dDefault)
  {
    // Y counterpart of GetBeamWidthXRange, computed from the frame height and PixelScaleY.
    dMin = this._min.BeamToFrameScaleY * this._rds.CurrentFrameFormat.Height * this.PixelScaleY;
    dMax = this._max.BeamToFrameScaleY * this._rds.CurrentFrameFormat.Height * this.PixelScaleY;
    dDefault = this._default.BeamToFrameScaleY * this._rds.CurrentFrameFormat.Height * this.PixelScaleY;
  }

  /// <summary>Get the range of valid pixel bits.</summary>
  /// <param name="iMin">Minimum</param>
  /// <param name="iMax">Maximum</param>
  /// <param name="iDefault">Initial</param>
  public void GetPixelBitsRange(out int iMin, out int iMax, out int iDefault)
  {
    // These limits match the clamp in the PixelBits setter, and the default of 12 is what the
    // constructor applies.
    iMin = 8;
    iMax = 32;
    iDefault = 12;
  }

  /// <summary>Get the range of valid beam scaling factors.</summary>
  /// <param name="dMin">Minimum</param>
  /// <param name="dMax">Maximum</param>
  /// <param name="dDefault">Initial</param>
  public void GetBeamToFrameScaleXRange(out double dMin, out double dMax, out double dDefault)
  {
    dMin = this._min.BeamToFrameScaleX;
    dMax = this._max.BeamToFrameScaleX;
    dDefault = this._default.BeamToFrameScaleX;
  }

  /// <summary>Get the range of valid beam scaling factors.</summary>
  /// <param name="dMin">Minimum</param>
  /// <param name="dMax">Maximum</param>
  /// <param name="dDefault">Initial</param>
  public void GetBeamToFrameScaleYRange(out double dMin, out double dMax, out double dDefault)
  {
    dMin = this._min.BeamToFrameScaleY;
    dMax = this._max.BeamToFrameScaleY;
    dDefault = this._default.BeamToFrameScaleY;
  }

  /// <summary>Get the range of valid beam scaling factors.</summary>
  /// <param name="dMin">Minimum</param>
  /// <param name="dMax">Maximum</param>
  /// <param name="dDefault">Initial</param>
  public void GetBeamIntensityScaleRange(out double dMin, out double dMax, out double dDefault)
  {
    dMin = this._min.BeamIntensityScale;
    dMax = this._max.BeamIntensityScale;
    dDefault = this._default.BeamIntensityScale;
  }

  /// <summary>Get the range of valid beam powers.</summary>
  /// <param name="dMin">Minimum</param>
  /// <param name="dMax">Maximum</param>
  /// <param name="dDefault">Initial</param>
  public void GetBeamPowerRange(out double dMin, out double dMax, out double dDefault)
  {
    dMin = this._min.Power;
    dMax = this._max.Power;
    dDefault = this._default.Power;
  }

  /// <summary>Get the range of valid pixel scales.</summary>
  /// <param name="dMin">Minimum</param>
  /// <param name="dMax">Maximum</param>
  /// <param name="dDefault">Initial</param>
  public void GetPixelScaleRange(out double dMin, out double dMax, out double dDefault)
  {
    // Fixed values, not read from the frame format; the limits match the clamp in the PixelScaleX
    // and PixelScaleY setters.
    dMin = 0.01;
    dMax = 100.0;
    dDefault = 4.5;
  }

  /// <summary>Get the range of valid beam phases.</summary>
  /// <param name="dMin">Minimum</param>
  /// <param name="dMax">Maximum</param>
  /// <param name="dDefault">Initial</param>
  public void GetPhaseRange(out double dMin, out double dMax, out double dDefault)
  {
    dMin = this._min.Phase;
    dMax = this._max.Phase;
    dDefault = this._default.Phase;
  }

  /// <summary>
  /// Inherited from ISupportServerChange.
  /// </summary>
  /// <param name="callback">Object seeking notification of changes.</param>
  /// <returns>True for a successful registration, otherwise False.</returns>
  public bool AddCallback(IServerChange callback)
  {
    // Registration takes the same lock as notification, so a callback is never added while CallAll
    // is running under that lock.
    lock (this._callbackImp)
      return this._callbackImp.AddCallback(callback as IBeamMakerChange);
  }

  /// <summary>
  /// Inherited from ISupportServerChange.
  /// </summary>
  /// <param name="callback">Object registered for notification of changes.</param>
  /// <returns>True for a successful de-registration, otherwise False.</returns>
  public bool RemoveCallback(IServerChange callback)
  {
    lock (this._callbackImp)
      return this._callbackImp.RemoveCallback(callback as IBeamMakerChange);
  }

  /// <summary>Handle one of the properties that needs refreshed.</summary>
  public void EventRefresh(IServerChange yourRouter)
  {
    // Routers that are not IBeamMakerChange are ignored; any other router receives every
    // notification once, so it can read the full current state.
    if (!(yourRouter is IBeamMakerChange beamMakerChange))
      return;
    beamMakerChange.BeamSelectedChanged(this);
    beamMakerChange.BeamTypeChanged(this);
    beamMakerChange.BeamAngleChanged(this);
    beamMakerChange.BeamPhaseChanged(this);
    beamMakerChange.BeamWidthXChanged(this);
    beamMakerChange.BeamWidthYChanged(this);
    beamMakerChange.BeamToFrameScaleXChanged(this);
    beamMakerChange.BeamToFrameScaleYChanged(this);
    beamMakerChange.BeamIntensityScaleChanged(this);
    beamMakerChange.BeamPowerChanged(this);
    beamMakerChange.PixelScaleXChanged(this);
    beamMakerChange.PixelScaleYChanged(this);
    beamMakerChange.PixelBitsChanged(this);
    beamMakerChange.BeamMakerLocationChanged(this);
  }

  /// <summary>
  /// Saves the selection, the selected beam's type, the pixel scales and pixel bits, and then three
  /// entries per beam keyed by a name plus the beam index, such as BEAM_TYPES0 through BEAM_TYPES5.
  /// A beam of type None saves a null shape.
  /// </summary>
  public IPersistentStateDictionary GetState()
  {
    PersistentStateDictionary state = new PersistentStateDictionary();
    state["BEAM_SELECTED"] = this.BeamSelect;
    state["BEAM_TYPE"] = this.BeamType;
    state["PIXEL_SCALE_X"] = this.PixelScaleX;
    state["PIXEL_SCALE_Y"] = this.PixelScaleY;
    state["PIXEL_BITS"] = this.PixelBits;
    for (int index = 0; index < BEAM_COUNT; ++index)
    {
      state.Add("BEAM_MAKER_STRUCTS" + index.ToString(), this._beamMakerStructs[index]);
      state.Add("BEAM_TYPES" + index.ToString(), this.Beams[index]);
      state.Add("BEAM_SHAPE_STRUCTS" + index.ToString(), this._beamShapeStructs[index]);
    }
    return state;
  }

  /// <summary>
  /// Restores state saved by GetState and also reads older single-beam keys. Each step sits in its
  /// own empty catch, so a missing or mistyped entry skips only that step and later steps still
  /// run. Order matters: the selection is applied first, then the type, the older shape keys, the
  /// per-beam tables and finally the older single-value keys, which therefore override the per-beam
  /// values for the selected beam.
  /// </summary>
  public void SetState(IPersistentStateDictionary nodes)
  {
    // Only when none of the older Hermite or Laguerre term keys are present are the beams reset to
    // defaults first; state in the older format is applied on top of the current beams.
    if (!nodes.ContainsKey("L_TERMS") && !nodes.ContainsKey("P_TERMS") && !nodes.ContainsKey("M_TERMS") && !nodes.ContainsKey("N_TERMS"))
      this.ResetToDefaultBeams();
    try
    {
      if (nodes.ContainsKey("BEAM_SELECTED"))
        this.BeamSelect = (int) nodes["BEAM_SELECTED"];
    }
    catch
    {
    }
    try
    {
      if (nodes.ContainsKey("BEAM_TYPE"))
        this.BeamType = (GeneratorType) nodes["BEAM_TYPE"];
    }
    catch
    {
    }
    try
    {
      // Older term keys describe a single beam and are written into beam 0 and the Hermite
      // generator; this assumes beam 0's shape entry is a HermiteStruct.
      if (this.BeamType == GeneratorType.Hermite && (nodes.ContainsKey("M_TERMS") || nodes.ContainsKey("N_TERMS")))
      {
        this.BeamSelect = 0;
        if (nodes.ContainsKey("M_TERMS"))
        {
          (this._beamShapeStructs[0] as HermiteStruct).MTerms = (int) nodes["M_TERMS"];
          this._hermite.MTerms = (int) nodes["M_TERMS"];
        }
        if (nodes.ContainsKey("N_TERMS"))
        {
          (this._beamShapeStructs[0] as HermiteStruct).NTerms = (int) nodes["N_TERMS"];
          this._hermite.NTerms = (int) nodes["N_TERMS"];
        }
      }
    }
    catch
    {
    }
    try
    {
      // The Laguerre counterpart of the step above, writing the older L and P term keys into beam
      // 0 and the Laguerre generator.
      if (this.BeamType == GeneratorType.Laguerre && (nodes.ContainsKey("L_TERMS") || nodes.ContainsKey("P_TERMS")))
      {
        this.BeamSelect = 0;
        if (nodes.ContainsKey("L_TERMS"))
        {
          (this._beamShapeStructs[0] as LaguerreStruct).LTerms = (int) nodes["L_TERMS"];
          this._laguerre.LTerms = (int) nodes["L_TERMS"];
        }
        if (nodes.ContainsKey("P_TERMS"))
        {
          (this._beamShapeStructs[0] as LaguerreStruct).PTerms = (int) nodes["P_TERMS"];
          this._laguerre.PTerms = (int) nodes["P_TERMS"];
        }
      }
    }
    catch
    {
    }
    try
    {
      for (int index = 0; index < BEAM_COUNT; ++index)
      {
        if (nodes.ContainsKey("BEAM_MAKER_STRUCTS" + index.ToString()))
        {
          BeamMakerSettings beamMakerSettings = (BeamMakerSettings) nodes["BEAM_MAKER_STRUCTS" + index.ToString()];
          // For the selected beam the values go through the property setters first, so they are
          // clamped and listeners are notified.
          if (index == this._currentBeam)
          {
            this.BeamAngle = beamMakerSettings.BeamAngle;
            this.BeamToFrameScaleX = beamMakerSettings.BeamToFrameScaleX;
            this.BeamToFrameScaleY = beamMakerSettings.BeamToFrameScaleY;
            this.BeamIntensityScale = beamMakerSettings.BeamIntensityScale;
            this.XLoc = beamMakerSettings.CenterX;
            this.YLoc = beamMakerSettings.CenterY;
            this.BeamPower = beamMakerSettings.Power;
            this.Phase = beamMakerSettings.Phase;
          }
          // The stored entry is then replaced by the restored object itself, so the values kept
          // for every beam are those read from the state rather than the clamped copies.
          this._beamMakerStructs[index] = beamMakerSettings;
        }
      }
    }
    catch
    {
    }
    try
    {
      for (int index = 0; index < BEAM_COUNT; ++index)
      {
        // Only the Beams list is updated here; _beamType keeps the value restored from BEAM_TYPE.
        if (nodes.ContainsKey("BEAM_TYPES" + index.ToString()))
          this.Beams[index] = (GeneratorType) nodes["BEAM_TYPES" + index.ToString()];
      }
    }
    catch
    {
    }
    try
    {
      for (int index = 0; index < BEAM_COUNT; ++index)
      {
        if (nodes.ContainsKey("BEAM_SHAPE_STRUCTS" + index.ToString()))
          this._beamShapeStructs[index] = nodes["BEAM_SHAPE_STRUCTS" + index.ToString()];
      }
      // After the shape tables are replaced, the selected beam's shape is loaded into its
      // generator, but only if the shape entry matches the beam type; a mismatch leaves the
      // generator unchanged.
      if (this._beamMakerStructs[this.BeamSelect] != null)
      {
        if (this.BeamType == GeneratorType.Hermite && this._beamShapeStructs[this.BeamSelect] is HermiteStruct)
        {
          this._hermite.NTerms = (this._beamShapeStructs[this.BeamSelect] as HermiteStruct).NTerms;
          this._hermite.MTerms = (this._beamShapeStructs[this.BeamSelect] as HermiteStruct).MTerms;
        }
        else if (this.BeamType == GeneratorType.Laguerre && this._beamShapeStructs[this.BeamSelect] is LaguerreStruct)
        {
          this._laguerre.LTerms = (this._beamShapeStructs[this.BeamSelect] as LaguerreStruct).LTerms;
          this._laguerre.PTerms = (this._beamShapeStructs[this.BeamSelect] as LaguerreStruct).PTerms;
        }
        else if (this.BeamType == GeneratorType.Donut && this._beamShapeStructs[this.BeamSelect] is DonutStruct)
          this._donut.Thin = (this._beamShapeStructs[this.BeamSelect] as DonutStruct).Thin;
      }
    }
    catch
    {
    }
    try
    {
      if (nodes.ContainsKey("BEAM_ANGLE"))
        this.BeamAngle = (double) nodes["BEAM_ANGLE"];
    }
    catch
    {
    }
    try
    {
      // Applied through the width setter, so the value is clamped against the current frame size
      // and pixel scale and stored as a scale.
      if (nodes.ContainsKey("BEAM_WIDTH_X"))
        this.BeamWidthX = (double) nodes["BEAM_WIDTH_X"];
    }
    catch
    {
    }
    try
    {
      if (nodes.ContainsKey("BEAM_WIDTH_Y"))
        this.BeamWidthY = (double) nodes["BEAM_WIDTH_Y"];
    }
    catch
    {
    }
    try
    {
      if (nodes.ContainsKey("BEAM_TO_FRAME_SCALE_X"))
        this.BeamToFrameScaleX = (double) nodes["BEAM_TO_FRAME_SCALE_X"];
    }
    catch
    {
    }
    try
    {
      if (nodes.ContainsKey("BEAM_TO_FRAME_SCALE_Y"))
        this.BeamToFrameScaleY = (double) nodes["BEAM_TO_FRAME_SCALE_Y"];
    }
    catch
    {
    }
    try
    {
      if (nodes.ContainsKey("BEAM_TO_INTENSITY_SCALE"))
        this.BeamIntensityScale = (double) nodes["BEAM_TO_INTENSITY_SCALE"];
    }
    catch
    {
    }
    try
    {
      // Pixel scales and pixel bits are applied last; a new pixel scale also changes the widths
      // derived from the restored scales.
      if (nodes.ContainsKey("PIXEL_SCALE_X"))
        this.PixelScaleX = (double) nodes["PIXEL_SCALE_X"];
    }
    catch
    {
    }
    try
    {
      if (nodes.ContainsKey("PIXEL_SCALE_Y"))
        this.PixelScaleY = (double) nodes["PIXEL_SCALE_Y"];
    }
    catch
    {
    }
    try
    {
      if (nodes.ContainsKey("PIXEL_BITS"))
        this.PixelBits = (int) nodes["PIXEL_BITS"];
    }
    catch
    {
    }
  }
}
