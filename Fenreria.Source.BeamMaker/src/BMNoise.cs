/*
 * Holds simulated noise settings (level in dB, distribution, DC offset) clamped to fixed bounds,
 * and serves them through two listener sets: INoiseChange for the noise values and IEGBChange for
 * an exposure/gain/black-level view. Black level is not stored separately but derived from
 * OffsetDC scaled by 1000, so writing it goes through the OffsetDC setter and notifies both sets.
 * StdDevNoise turns the dB level into an absolute standard deviation using the bit depth of the
 * current raw data source format. GetState and SetState persist the three noise values under
 * string keys, and restoring goes through the clamping setters.
 */
using System;
using System.Collections.Generic;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Source.BeamMaker.Properties;
using ILaguerre = Fenreria.Interfaces.BeamMaker.ILaguerre;

namespace Fenreria.Source.BeamMaker
{
  public class BMNoise : SingletonRefObject,
                         Fenreria.Interfaces.BeamMaker.INoise,
                         ISupportServerChange,
                         IPersistent,
                         IEGB
  {
    protected ICoreLogicTrunk _bmTrunk;

    private NoiseStruct _value = new NoiseStruct(60, NoiseDistribution.Gaussian, 0);
    private NoiseStruct _max = new NoiseStruct(70, NoiseDistribution.Gaussian, 0.1);
    private NoiseStruct _min = new NoiseStruct(30, NoiseDistribution.None, -0.1);
    private NoiseStruct _default = new NoiseStruct(60, NoiseDistribution.Gaussian, 0);

    protected ServerChangeCollection<INoiseChange> _noiseCallbacks;
    protected ServerChangeCollection<IEGBChange> _egbCallbacks;

    public BMNoise(ICoreLogicTrunk trunk)
    {
      // Setting the resource culture here makes the names returned by SupportedNoiseTypes follow
      // the current globalization culture.
      Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;

      _bmTrunk = trunk ?? throw new ArgumentException("Valid trunk object required to create BMNoise");

      _noiseCallbacks = new ServerChangeCollection<INoiseChange>(@"C:\agent-2\_work\426\s\Common\Source\Fenreria.Source.BeamMaker\BMNoise.cs");
      _egbCallbacks = new ServerChangeCollection<IEGBChange>(@"C:\agent-2\_work\426\s\Common\Source\Fenreria.Source.BeamMaker\BMNoise.cs");
    }

    #region object
    public override string ToString()
    {
      return _value.ToString();
    }
    #endregion

    #region INoise
    public double NoiseDB
    {
      get
      {
        return _value.NoiseDB;
      }
      set
      {
        // Check if new Noise Level is within Min - Max range.
        value = Math.Min(value, _max.NoiseDB);
        value = Math.Max(value, _min.NoiseDB);

        // The comparison happens after clamping, so a request of 90 while already at 70 returns
        // here without notifying.
        if (value == _value.NoiseDB)
        {
          return;
        }
        lock (_noiseCallbacks)
        {
          // The value is written inside the lock so listeners reading NoiseDB during CallAll see
          // the new level.
          _value.NoiseDB = value;
          _noiseCallbacks.CallAll(cb => cb.NoiseDBChanged(this));
        }
      }
    }

    /// <summary>
    /// Standard Deviation, when you take a log and convert it into linear
    /// </summary>
    public double StdDevNoise => Math.Pow(2.0, (_bmTrunk.GetInterfaceX(@"RAW_DATA_SOURCE") as IRawDataSource).CurrentFrameFormat.BitsPerPixel) / Math.Pow(10, _value.NoiseDB / 20);
    public NoiseDistribution NoiseType
    {
      get { return _value.NoiseType; }
      set
      {
        if (_value.NoiseType == value)
          return;

        lock (_noiseCallbacks)
        {
          _value.NoiseType = value;

          _noiseCallbacks.CallAll(cb => cb.NoiseTypeChanged(this));
        }
      }
    }
    public double OffsetDC
    {
      get
      {
        return _value.OffsetDC;
      }
      set
      {
        // Bounds are -0.1 to 0.1, so a request of 0.25 is stored as 0.1.
        value = Math.Min(value, _max.OffsetDC);
        value = Math.Max(value, _min.OffsetDC);

        if (value == _value.OffsetDC)
        {
          return;
        }

        lock (_noiseCallbacks)
        {
          _value.OffsetDC = value;
          _noiseCallbacks.CallAll(cb => cb.OffsetDCChanged(this));
        }
      }
    }

    /// <summary>
    /// A new dictionary is built on every read, keyed by the localized display names, so its keys
    /// depend on the culture set in the constructor.
    /// </summary>
    public IDictionary<string, NoiseDistribution> SupportedNoiseTypes => new Dictionary<string, NoiseDistribution>
                                                                         {
                                                                           { Resources.None, NoiseDistribution.None },
                                                                           { Resources.Gaussian, NoiseDistribution.Gaussian }
                                                                         };

    public void GetNoiseDBRange(out double dMin, out double dMax, out double dDefault)
    {
      dMin = _min.NoiseDB;
      dMax = _max.NoiseDB;
      dDefault = _default.NoiseDB;
    }

    public void GetOffsetDCRange(out double dMin, out double dMax, out double dDefault)
    {
      dMin = _min.OffsetDC;
      dMax = _max.OffsetDC;
      dDefault = _default.OffsetDC;
    }
    #endregion

    #region ISupportServerChange Members
    /// <summary>
    /// A callback implementing both interfaces is added to both sets, and the result is true if
    /// either addition succeeded; the single lock on _noiseCallbacks covers both sets.
    /// </summary>
    public bool AddCallback(IServerChange callback)
    {
      lock (_noiseCallbacks)
      {
        var added = false;
        if (callback is INoiseChange)
          added = _noiseCallbacks.AddCallback(callback as INoiseChange);

        if (callback is IEGBChange)
          added |= _egbCallbacks.AddCallback(callback as IEGBChange);

        return added;
      }
    }

    public bool RemoveCallback(IServerChange callback)
    {
      lock (_noiseCallbacks)
      {
        var removed = false;
        if (callback is INoiseChange)
          removed = _noiseCallbacks.RemoveCallback(callback as INoiseChange);

        if (callback is IEGBChange)
          removed |= _egbCallbacks.RemoveCallback(callback as IEGBChange);

        return removed;
      }
    }

    /// <summary>
    /// Replays the current values to one router, once per interface it implements, so a router
    /// implementing both receives all six notifications.
    /// </summary>
    public void EventRefresh(IServerChange yourRouter)
    {
      if (yourRouter is INoiseChange)
      {
        var callback = yourRouter as INoiseChange;
        callback.NoiseDBChanged(this);
        callback.NoiseTypeChanged(this);
        callback.OffsetDCChanged(this);
      }
      if (yourRouter is IEGBChange)
      {
        var callback = yourRouter as IEGBChange;
        callback.BlacklevelChanged(this);
        callback.ExposureChanged(this);
        callback.GainChanged(this);
      }
    }
    #endregion

    #region IPersistent
    public IPersistentStateDictionary GetState()
    {
      return new PersistentStateDictionary
               {
                 {@"NOISE_DB", _value.NoiseDB},
                 {@"NOISE_TYPE", _value.NoiseType},
                 {@"OFFSET_DC", _value.OffsetDC},
               };
    }

    /// <summary>
    /// Absent keys leave the current value untouched; present ones go through the property setters,
    /// so restored values are clamped and fire change notifications. The casts unbox, so each entry
    /// must hold exactly a double or a NoiseDistribution.
    /// </summary>
    public void SetState(IPersistentStateDictionary nodes)
    {
      if (nodes.ContainsKey(@"NOISE_DB"))
        NoiseDB = (double)nodes[@"NOISE_DB"];

      if (nodes.ContainsKey(@"NOISE_TYPE"))
        NoiseType = (NoiseDistribution)nodes[@"NOISE_TYPE"];

      if (nodes.ContainsKey(@"OFFSET_DC"))
        OffsetDC = (double)nodes[@"OFFSET_DC"];
    }
    #endregion

    #region IEGB
    /// <summary>
    /// Gain and Exposure are plain stored values with no bounds and no notifications.
    /// </summary>
    public double Gain { get; set; }

    public double Exposure { get; set; }

    public int Blacklevel
    {
      get
      {
        // An OffsetDC of 0.05 reads as a black level of 50.
        return (int)Math.Round(OffsetDC * 1000);
      }
      set
      {
        // Lock order here is _egbCallbacks, then _noiseCallbacks inside the OffsetDC setter.
        // BlacklevelChanged fires on every set, even when clamping leaves OffsetDC unchanged:
        // setting 250 stores 0.1, and Blacklevel then reads 100.
        lock (_egbCallbacks)
        {
          OffsetDC = value / 1000.0;
          _egbCallbacks.CallAll(cb => cb.BlacklevelChanged(this));
        }
      }
    }

    public void GetExposureRange(out double min, out double max, out double increment, out string units)
    {
      min = 0;
      max = 0;
      increment = 0;
      units = "ms";
    }

    public void GetGainRange(out double min, out double max, out double increment, out string units)
    {
      min = 0;
      max = 0;
      increment = 0;
      units = "dB";
    }

    /// <summary>
    /// Derived from the OffsetDC bounds, so -0.1 and 0.1 become -100 and 100.
    /// </summary>
    public void GetBlacklevelRange(out int min, out int max)
    {
      double dmin, dmax, d;

      GetOffsetDCRange(out dmin, out dmax, out d);

      min = (int)(dmin * 1000);
      max = (int)(dmax * 1000);
    }
    #endregion IEGB
  }
}
