/*
 * Presents a camera's exposure (ms), gain (dB) and black level as properties and converts them to
 * and from the device's raw integer parameters "ExposureTimeRaw", "GainRaw" and "BlackLevelRaw".
 * Each value is cached in a property struct, where -1 means not yet read. Getters read the device
 * lazily while it is connected; setters clamp, write and then notify the registered IEGBChange
 * callbacks. The exposure range depends on the binning mode and the frame rate, so the constructor
 * subscribes routers to the trunk's BINNING and FRAMERATE notifiers and recomputes the range on
 * each change.
 */
using System;
using System.Collections.Generic;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Elreno;
using Fenreria.Interfaces.Pleora;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

// ReSharper disable InconsistentNaming

namespace Fenreria.Source.Elreno
{
  public class ElrenoEGB : SingletonRefObject, IEGB, ISupportServerChange, IPersistent
  {
    /// <summary>
    /// Gain in dB is raw * increment - GAINSHIFT + DBMIN, a net offset of -2.205 dB, so raw 63 maps
    /// to 0 dB.
    /// </summary>
    private const double DBMIN = 5.3;
    private const double GAINSHIFT = 7.505;
    private readonly ICoreLogicTrunk _rawDataSourceTrunk;
    private IPleoraRawDataSource   _pleoraRawDataSource;

    /// <summary>
    /// Per binning mode, holds the ms per raw exposure step and the largest raw count; their
    /// product is the max exposure, e.g. the default 1250 * 0.048 = 60 ms.
    /// </summary>
    private readonly Dictionary<PleoraBinningModes, double> _incrs = new Dictionary<PleoraBinningModes, double>();
    private readonly Dictionary<PleoraBinningModes, double> _maxIntExposure = new Dictionary<PleoraBinningModes, double>();

    private readonly ServerChangeCollection<IEGBChange> _callbacks = new ServerChangeCollection<IEGBChange>();
    private readonly PropertyDoubleStruct _exposure = new PropertyDoubleStruct();
    private readonly PropertyDoubleStruct _gain;
    private readonly PropertyIntStruct _blacklevel;

    public ElrenoEGB(ICoreLogicTrunk rawDataSourceTrunk)
    {
      _rawDataSourceTrunk = rawDataSourceTrunk ?? throw new ArgumentNullException("rawDataSourceTrunk");

      // Table 33
      foreach (PleoraBinningModes ndx in Enum.GetValues(typeof(PleoraBinningModes)))
      {
        switch (ndx)
        {
          case PleoraBinningModes.BINNING_2X2:
            _incrs[ndx] = 0.051625;
            _maxIntExposure[ndx] = 633;
            break;
          case PleoraBinningModes.BINNING_3X3:
            _incrs[ndx] = 0.055225;
            _maxIntExposure[ndx] = 427;
            break;
          case PleoraBinningModes.BINNING_4X4:
            _incrs[ndx] = 0.058825;
            _maxIntExposure[ndx] = 324;
            break;
          default:
            _incrs[ndx] = 0.048;
            _maxIntExposure[ndx] = 1250;
            break;
        }
      }

      // Table 35
      // Table 36
      var brouter = new BinningRouter("ElrenoEGB");
      // Both routers call ExposureChange, so the exposure range follows later binning and
      // frame-rate changes.
      brouter.BinningChange += ExposureChange;
      var binning = _rawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString()) as ISupportServerChange;
      if (binning == null)
      {
        throw new InvalidOperationException("ElrenoEGB unable to find BINNING in trunk");
      }
      binning.AddCallback(brouter);

      var frouter = new FrameRateRouter("ElrenoEGB");
      frouter.FrameRateChange += ExposureChange;
      var frameRatable = _rawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as ISupportServerChange;
      if (frameRatable == null)
      {
        throw new InvalidOperationException("ElrenoEGB unable to find FRAMERATE in trunk");
      }
      frameRatable.AddCallback(frouter);

      // Needs the BINNING and FRAMERATE interfaces to be in the trunk already, otherwise
      // construction throws.
      GetExposureRange();
      _exposure.value = -1;

      // Increment is dB per raw gain step; value -1 forces the first getter to read the device.
      _gain = new PropertyDoubleStruct
      {
        min = 0,
        max = 33.6,
        value = -1,
        increment = 0.035
      };

      _blacklevel = new PropertyIntStruct
      {
        value = -1,
        units = "todo"
      };
    }

    private IPleoraRawDataSource PleoraRawDataSource
    {
      get
      {
        // Looked up on first use and cached; it throws on every access while the trunk still lacks
        // it.
        if (_pleoraRawDataSource == null)
        {
          _pleoraRawDataSource = (IPleoraRawDataSource)_rawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
        }
        if (_pleoraRawDataSource == null)
        {
          throw new InvalidOperationException("Unable to find the PleaoraRawDataSource");
        }
        return _pleoraRawDataSource;
      }
    }

    public double Exposure
    {
      get
      {
        // When disconnected, 0 is returned without caching, so a later call reads the device
        // again.
        if (_exposure.value < 0)
        {
          if (!PleoraRawDataSource.IsConnected)
          {
            return 0;
          }
          _exposure.value = GetExposure();
        }
        // A cached raw value of 0 is reported as the current maximum exposure.
        if (_exposure.value == 0)
        {
          return _exposure.max;
        }
        // E.g. raw 625 with the 1x1 increment 0.048 gives 30 ms.
        return _exposure.value * _exposure.increment;
      }
      set
      {
        if (!PleoraRawDataSource.IsConnected)
        {
          return;
        }
        // Converts ms to raw steps and clamps: 30 ms at 0.048 becomes 625, and the 1x1 bounds are
        // raw 1..1250.
        value /= _exposure.increment;
        value = Math.Min(value, _exposure.max / _exposure.increment);
        value = Math.Max(value, _exposure.min / _exposure.increment);
        _exposure.value = Math.Round(value);

        WithExposure(p => p.Value = (int)_exposure.value);
        _callbacks.CallAll(cb => cb.ExposureChanged(this));
      }
    }

    private void WithExposure(Action<IPleoraIntegerParameter> action)
    {
      PleoraRawDataSource.UseIntegerParameter("ExposureTimeRaw", action);
    }

    private int GetExposure()
    {
      int value = 0;
      // The lambda writes the captured local, so 0 is returned if it never assigns a value.
      PleoraRawDataSource.UseIntegerParameter("ExposureTimeRaw", p => value = (int)p.Value);
      return value;
    }

    /// <summary>
    /// Min (0), Max, and Increment(Units) of exposure
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <param name="increment"></param>
    /// <param name="units"></param>
    public void GetExposureRange(out double min, out double max, out double increment, out string units)
    {
      min = _exposure.min;
      max = _exposure.max;
      increment = _exposure.increment;
      units = _exposure.units;
    }

    /// <summary>
    /// This is dependent on the binning and the frame rate
    /// </summary>
    private void GetExposureRange()
    {
      var binning = (IBinning)_rawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString());
      if (binning == null)
      {
        throw new InvalidOperationException("Exposure range is dependent on binning");
      }

      // Binning strings other than the three listed fall back to the 1x1 row.
      PleoraBinningModes pbm = PleoraBinningModes.BINNING_1X1;
      switch (binning.Binning)
      {
        case "2x2":
          pbm = PleoraBinningModes.BINNING_2X2;
          break;
        case "3x3":
          pbm = PleoraBinningModes.BINNING_3X3;
          break;
        case "4x4":
          pbm = PleoraBinningModes.BINNING_4X4;
          break;
      }

      _exposure.units = "ms";
      _exposure.increment = _incrs[pbm];
      // The minimum exposure is one raw step.
      _exposure.min = _exposure.increment;
      _exposure.max = _maxIntExposure[pbm] * _exposure.increment;

      //if Table 36 gets even more complicated with trigger mode, this should be moved
      var frameRate = (IFrameRate)_rawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString());
      //Caculated from frame rate 
      if (frameRate == null)
      {
        throw new InvalidOperationException("Exposure range is dependant on frameRate");
      }

      // ExposureTimeRaw: Table 35: Exposure, Software mode. max = 2778; 
      _exposure.max = Math.Abs(frameRate.FrameRate - 7.5) < double.Epsilon ? 2778 * _exposure.increment : _exposure.max;
    }

    /// <summary>
    /// Only the range is recomputed. The cached raw exposure is kept, so the getter then multiplies
    /// it by the new increment.
    /// </summary>
    private void ExposureChange(object sender)
    {
      GetExposureRange();
    }

    private int GetGain()
    {
      int value = 0;
      PleoraRawDataSource.UseIntegerParameter("GainRaw", p => value = (int)p.Value);
      return value;
    }

    public double Gain
    {
      get
      {
        if (_gain.value < 0)
        {
          if (!PleoraRawDataSource.IsConnected)
          {
            return 0;
          }
          _gain.value = GetGain();
        }
        // E.g. raw 100 gives 3.5 - 7.505 + 5.3 = 1.295 dB; results below 0 are clamped to 0 and
        // rounded to 3 decimals.
        var v = Math.Max((_gain.value * _gain.increment) - GAINSHIFT + DBMIN, _gain.min);
        return Math.Round(v, 3);
      }
      set
      {
        if (!PleoraRawDataSource.IsConnected)
        {
          return;
        }

        // Inverse of the getter: 10 dB becomes (10 + 2.205) / 0.035 = 348.7, rounded to raw 349,
        // then clamped to raw 63..1023, which are 0 dB and 33.6 dB.
        value += GAINSHIFT;
        value -= DBMIN;
        value = Math.Round(value / _gain.increment);
        value = Math.Max(Math.Round(2.205 / _gain.increment), value);
        _gain.value = Math.Min(Math.Round((_gain.max + 2.205) / _gain.increment), value);

        WithGain(p => p.Value = (int)_gain.value);
        _callbacks.CallAll(cb => cb.GainChanged(this));
      }
    }

    /// <summary>
    /// IGain
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <param name="increment"></param>
    /// <param name="units"></param>
    public void GetGainRange(out double min, out double max, out double increment, out string units)
    {
      // Units are "dB" even when disconnected, but min, max and increment are then all 0.
      min = 0;
      max = 0;
      increment = 0;
      units = "dB";
      if (!PleoraRawDataSource.IsConnected)
      {
        return;
      }
      min = _gain.min;
      max = _gain.max;
      increment = _gain.increment;
    }

    private void WithGain(Action<IPleoraIntegerParameter> action)
    {
      PleoraRawDataSource.UseIntegerParameter("GainRaw", action);
    }

    public int Blacklevel
    {
      get
      {
        if (_blacklevel.value < 0)
        {
          if (!PleoraRawDataSource.IsConnected)
          {
            return 0;
          }
          // The range is read before the value, so later setter clamps use the device's bounds
          // rather than 0..0.
          GetBlacklevelRange();
          _blacklevel.value = GetBlackLevel();
        }
        return _blacklevel.value;
      }
      set
      {
        if (!PleoraRawDataSource.IsConnected)
        {
          return;
        }
        // GetBlacklevelRange does not change units, so this check re-reads the range on each set.
        if (_blacklevel.units == "todo") GetBlacklevelRange();

        // Clamps to the device's min/max; with an unread range both are 0 and every value becomes
        // 0.
        _blacklevel.value = Math.Max(value, _blacklevel.min);
        _blacklevel.value = Math.Min(_blacklevel.value, _blacklevel.max);
        WithBlackLevel(p => p.Value = _blacklevel.value);
        _callbacks.CallAll(cb => cb.BlacklevelChanged(this));
      }
    }

    #region IBlackLevel
    public void GetBlacklevelRange(out int min, out int max)
    {
      min = 0;
      max = 0;
      if (_blacklevel.units == "todo")
      {
        if (!PleoraRawDataSource.IsConnected)
        {
          return;
        }
        GetBlacklevelRange();
      }
      min = _blacklevel.min;
      max = _blacklevel.max;
    }

    public void GetBlacklevelRange()
    {
      // The range comes from the BlackLevelRaw parameter's own Min and Max.
      WithBlackLevel(p =>
      {
        _blacklevel.min = (int)p.Min;
        _blacklevel.max = (int)p.Max;
      }
      );
    }
    #endregion

    private void WithBlackLevel(Action<IPleoraIntegerParameter> action)
    {
      PleoraRawDataSource.UseIntegerParameter("BlackLevelRaw", action);
    }

    private int GetBlackLevel()
    {
      int value = 0;
      PleoraRawDataSource.UseIntegerParameter("BlackLevelRaw", p => value = (int)p.Value);
      return value;
    }

    public bool AddCallback(IServerChange callback)
    {
      // A callback that is not an IEGBChange is passed on as null; the collection decides the
      // result.
      return _callbacks.AddCallback(callback as IEGBChange);
    }

    public bool RemoveCallback(IServerChange callback)
    {
      return _callbacks.RemoveCallback(callback as IEGBChange);
    }

    /// <summary>
    /// Pushes the current state to one callback in a fixed order: black level, exposure, exposure
    /// range, gain.
    /// </summary>
    public void EventRefresh(IServerChange callback)
    {
      var cb = callback as IEGBChange;
      if (cb == null) return;
      cb.BlacklevelChanged(this);
      cb.ExposureChanged(this);
      cb.ExposureRangeChanged(this);
      cb.GainChanged(this);
    }

    /// <summary>
    /// Missing keys are skipped. The setters do nothing while disconnected, so a state applied
    /// before connection is dropped.
    /// </summary>
    public void SetState(IPersistentStateDictionary nodes)
    {
      if (nodes == null)
        return;

      if (nodes.ContainsKey(ElrenoEGBState.EXPOSURE.ToString()))
      {
        Exposure = (double)nodes[ElrenoEGBState.EXPOSURE.ToString()];
      }
      if (nodes.ContainsKey(ElrenoEGBState.GAIN.ToString()))
      {
        Gain = (double)nodes[ElrenoEGBState.GAIN.ToString()];
      }
      if (nodes.ContainsKey(ElrenoEGBState.BLACK_LEVEL.ToString()))
      {
        Blacklevel = (int)nodes[ElrenoEGBState.BLACK_LEVEL.ToString()];
      }
    }

    /// <summary>
    /// Reads through the getters, so unread values saved while disconnected are stored as 0.
    /// </summary>
    public IPersistentStateDictionary GetState()
    {
      var state = new PersistentStateDictionary();
      state[ElrenoEGBState.EXPOSURE.ToString()] = Exposure;
      state[ElrenoEGBState.GAIN.ToString()] = Gain;
      state[ElrenoEGBState.BLACK_LEVEL.ToString()] = Blacklevel;
      return state;
    }
  }
}
