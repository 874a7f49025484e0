/*
 * Switches a camera between a computed maximum frame rate and a 7.5 fps mode by setting the
 * device's ExposureMode and PLC_I0 parameters. Binning and trigger notifications decide whether
 * 7.5 is offered, and IFrameRateChange callbacks are told when the offered list changes. A set
 * that needs a mode change re-selects the current frame format while a router is briefly
 * registered, so FrameFormatPreChange writes the registers inside that format change. If a caller
 * has set FormatChanging, the registers are written directly instead. _frameRate keeps the last
 * requested rate, and that is what GetState saves.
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

namespace Fenreria.Source.Elreno
{
  public class ElrenoFrameRate : SingletonRefObject, IFrameRate, IAmConcernedWithFormatChanges, ISupportServerChange, IPersistent
  {
    private readonly IPleoraRawDataSource _ds;
    private double _frameRate;
    private readonly ServerChangeCollection<IFrameRateChange> _callbacks = new ServerChangeCollection<IFrameRateChange>();
    private readonly RawDataSourceRouter _rawDataSourceRouter = new RawDataSourceRouter("ElrenoFrameRate");
    /// <summary>
    /// True when binning is anything other than "1x1".
    /// </summary>
    private bool _binning;
    private bool _triggering;
    private readonly ICoreLogicTrunk _dsTrunk;
    /// <summary>
    /// Set through FormatChanging and cleared by each setter call made while the device is
    /// connected.
    /// </summary>
    private bool _formatIsAlreadyChanging;

    public ElrenoFrameRate(ICoreLogicTrunk trunk)
    {
      _dsTrunk = trunk ?? throw new ArgumentNullException("trunk");
      _ds = (IPleoraRawDataSource)trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());
      if (_ds == null)
      {
        throw new InvalidOperationException("No raw data source found in the trunk");
      }

      // Gev spec requires that this callback will need to be unregsitered and reregistered.
      _rawDataSourceRouter.FrameFormatPreChange += FrameFormatPreChange;

      // Determine if we have to limit our choice of frame rates because we are binning
      var brouter = new BinningRouter("ElrenoFrameRate");
      var binningNotifier = (ISupportServerChange)_dsTrunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString());
      brouter.BinningChange += binRouter_BinningChange;
      if (binningNotifier == null)
      {
        throw new InvalidOperationException("ElrenoFrameRate needs to register for binning change events");
      }
      // Registration failures throw, so no instance exists without binning and trigger
      // notification.
      if (!binningNotifier.AddCallback(brouter))
      {
        throw new InvalidOperationException("ElrenoFrameRate was unable to register for binning change events");
      }

      // Determine if we have to limit our choice of frame rates because we are triggering
      var triggerNotifier = (ISupportServerChange)_dsTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString());
      if (triggerNotifier == null)
      {
        throw new InvalidOperationException("ElrenoFrameRate needs to register for trigger change events");
      }
      var trouter = new TriggerRouter("ElrenoFrameRate");
      trouter.TriggerInChange += trigRouter_TriggerInChange;
      if (!triggerNotifier.AddCallback(trouter))
      {
        throw new InvalidOperationException("ElrenoFrameRate was unable to register for trigger change events");
      }
    }

    private void trigRouter_TriggerInChange(object sender)
    {
      var trigger = sender as ITrigger;
      if (trigger == null)
      {
        throw new InvalidOperationException("Expected an ITrigger here");
      }
      _triggering = trigger.TriggerIn;
      // Trigger changes always notify; binning changes notify only when the binning flag flips.
      _callbacks.CallAll(cb => cb.SupportedFrameRatesChanged(this));
    }

    private void binRouter_BinningChange(object sender)
    {
      var binning = sender as IBinning;
      if (binning == null)
      {
        throw new InvalidOperationException("Expected an IBinning here");
      }
      var before = _binning;
      // E.g. 2x2 to 3x3 leaves the flag true and sends no notification.
      _binning = binning.Binning != "1x1";
      if (before != _binning)
      {
        _callbacks.CallAll(cb => cb.SupportedFrameRatesChanged(this));
      }
    }

    /// <summary>
    /// Follow the instructions from Table 35
    /// </summary>
    private void FrameFormatPreChange(object sender)
    {
      if (!_ds.IsConnected) { return; }

      // The lambdas are nested so both parameters are written in the same callback.
      _ds.UseEnumParameter("ExposureMode", expMode =>
      _ds.UseEnumParameter("PLC_I0", line =>
      {
        // 7.5 selects INTERNAL_TRIGGER with line value 11; any other rate selects TIMED with line
        // value 0.
        switch (_frameRate == 7.5)
        {
          // 11 ReadOut Active pg 189: GigE Vision Device Setup Approach
          case true:
            expMode.Value = (int)PleoraExposureModes.INTERNAL_TRIGGER;
            line.Value = 11;
            break;
          // no need to explicitly set Line0 10 = Exposure Active
          default:
            expMode.Value = (int)PleoraExposureModes.TIMED;
            line.Value = 0;
            break;
        }
      }));
    }

    public double FrameRate
    {
      get
      {
        if (!_ds.IsConnected)
        {
          return 0;
        }
        // The rate is derived from the current mode; null means it has to be computed from
        // binning.
        double? framerate = _ds.UseEnumParameter("ExposureMode", expMode =>
        {
          if (expMode.Value == (int)PleoraExposureModes.INTERNAL_TRIGGER)
          {
            return 7.5;
          }
          else if (expMode.Value == (int)PleoraExposureModes.TRIGGER_CONTROLLED && Math.Abs(_frameRate - 7.5) < double.Epsilon)
          {
            return _frameRate;
          }
          return default(double?);
        });
        if (framerate != null)
        {
          return (double)framerate;
        }

        // Else calculate the maximum frame rate based  on the binning
        var bin = (IBinning)_dsTrunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString());
        if (bin == null)
        {
          throw new InvalidOperationException("Exposure range is dependant on binning");
        }

        // Max rate is one full exposure per frame: 1x1 is 60 ms and about 16.67 fps, 2x2 is about
        // 32.68 ms and 30.6 fps.
        double ms = 1250 * 0.048;
        switch (bin.Binning)
        {
          case "2x2":
            ms = 633 * 0.051625;
            break;
          case "3x3":
            ms = 427 * 0.055225;
            break;
          case "4x4":
            ms = 324 * 0.058825;
            break;
        }
        return 1000.0 / ms;
      }
      set
      {
        if (!_ds.IsConnected)
        {
          return;
        }
        // Exits early when the device is already in the matching mode (TIMED for a rate other than
        // 7.5, INTERNAL_TRIGGER for 7.5); other modes always go on.
        var expMode = _ds.UseEnumParameter("ExposureMode", p => p.Value);
        switch (expMode)
        {
          case (int)PleoraExposureModes.TIMED:
            if (Math.Abs(value - 7.5) > double.Epsilon)
            {
              _formatIsAlreadyChanging = false;
              return;
            }
            break;
          case (int)PleoraExposureModes.INTERNAL_TRIGGER:
            if (Math.Abs(value - 7.5) < double.Epsilon)
            {
              _formatIsAlreadyChanging = false;
              return;
            }
            break;
        }

        // Stored before the registers are written, because FrameFormatPreChange reads it.
        _frameRate = value;
        if (_formatIsAlreadyChanging)
        {
          // Already inside a format change, so the registers are written directly.
          FrameFormatPreChange(null);
        }
        else
        {
          // It appears as though we need to update the format registers
          if (!_ds.AddCallback(_rawDataSourceRouter))
          {
            throw new InvalidOperationException("ElrenoFrameRate was unable to register for RawDataSource change evnets");
          }
          // Re-selecting the current format fires the pre-change event through the router;
          // unregistering afterwards keeps that handler from running for format changes started
          // elsewhere.
          _ds.SetFrameFormatByName(_ds.CurrentFrameFormatName);
          if (!_ds.RemoveCallback(_rawDataSourceRouter))
          {
            throw new InvalidOperationException("ElrenoFrameRate was unable to un-register for RawDataSource change events");
          }
        }
        _formatIsAlreadyChanging = false;
        _callbacks.CallAll(cb => cb.FrameRateChanged(this));
      }
    }

    public List<double> GetSupportedFrameRates()
    {
      // 17.0 is always listed; 7.5 is added only when neither binning nor triggering is active.
      var result = new List<double> { 17.0 };
      // 15Hz corresponds to 1280 x 960 for max FPS: Table 2
      // we can reach 7.5Hz by changing exposure modes.
      if (!_binning && !_triggering)
      {
        result.Add(7.5);
      }
       return result;
    }

    public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
    {
      throw new NotImplementedException("Don't know why Talnezo is forcing this interface on all other Data Sources");
    }

    public bool AddCallback(IServerChange callback)
    {
      return _callbacks.AddCallback(callback as IFrameRateChange);
    }

    public bool RemoveCallback(IServerChange callback)
    {
      return _callbacks.RemoveCallback(callback as IFrameRateChange);
    }

    public void EventRefresh(IServerChange callback)
    {
      (callback as IFrameRateChange)?.FrameRateChanged(this);
    }

    public bool FormatChanging
    {
      set { _formatIsAlreadyChanging = value; }
    }

    public void SetState(IPersistentStateDictionary nodes)
    {
      if (nodes == null)
        return;

      if (nodes.ContainsKey(ElrenoFrameRateState.RATE.ToString()))
      {
        FrameRate = (double)nodes[ElrenoFrameRateState.RATE.ToString()];
      }
    }

    public IPersistentStateDictionary GetState()
    {
      var state = new PersistentStateDictionary();
      string key = ElrenoFrameRateState.RATE.ToString();
      // Saves the requested rate, not the getter's value, so it is 0 if no rate was ever set;
      // SetState replays it through the setter.
      state[key] = _frameRate;
      return state;
    }
  }
}
