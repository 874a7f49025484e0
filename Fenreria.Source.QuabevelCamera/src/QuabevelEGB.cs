using System;

// ReSharper disable UseNameofExpression
// ReSharper disable AssignNullToNotNullAttribute

using EvsaLix.Configuration;

using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Math = System.Math;

namespace Fenreria.Source.QuabevelCamera
{
    /// <summary>
    /// Holds exposure, gain and black level for one camera, clamps writes to the ranges last read
    /// from the hardware, and notifies IEGBChange listeners when a value or the exposure range
    /// changes.
    /// </summary>
    public class QuabevelEGB : SingletonRefObject, IEGB
    {
        private readonly IQuabevelAPI _lucamAPI;
        private LucamModel _model = LucamModel.UNKNOWN;
        /// <summary>
        /// Ranges are split into SCALING_FACTOR - 1 steps to get an increment, e.g. a range of 0 to
        /// 1023 ms gives an increment of 1.0.
        /// </summary>
        private static int SCALING_FACTOR = 1024;
        private readonly PropertyDoubleStruct _exposure = new PropertyDoubleStruct();
        private readonly PropertyDoubleStruct _gain = new PropertyDoubleStruct();
        private readonly PropertyIntStruct _blackLevel = new PropertyIntStruct();
        private static int BLACK_LEVEL_MIN = 0;
        private static int BLACK_LEVEL_MAX = 255;
        private static int BLACK_LEVEL_DEFAULT = 49;
        private bool _initialized;

        private readonly FrameRateRouter _frameRateRouter = new FrameRateRouter(nameof(QuabevelEGB));
        private readonly RawDataSourceRouter _frameFormatRouter = new RawDataSourceRouter(nameof(QuabevelEGB));

        private readonly ServerChangeCollection<IEGBChange> _callbackImp = new ServerChangeCollection<IEGBChange>();

        // This is the exposure range for application, not hardware.
        private LucamPropRange _currentBGExposureRange;
        /// <summary>
        /// Last raw hardware range seen by GetExposureRange; while it stays the same, the probing
        /// of the application range is skipped.
        /// </summary>
        private LucamPropRange _currentLucamExposureRange;

        /// <summary>
        /// Throws if the camera API, raw data source or frame rate service is missing from the
        /// trunk, or if registering with either source fails.
        /// </summary>
        public QuabevelEGB(ICoreLogicTrunk trunk)
        {
            _lucamAPI = trunk.GetInterfaceX("LUCAM_CAMERA_API") as IQuabevelAPI;
            if (_lucamAPI == null)
                throw new InvalidOperationException("QuabevelEGB unable to find QuabevelCameraAPI in trunk");

            if (!(trunk.GetInterfaceX("RAW_DATA_SOURCE") is ISupportServerChange rawDataSource))
                throw new InvalidOperationException("QuabevelEGB unable to find IQuabevelRawDataSource in trunk");

            if (!(trunk.GetInterfaceX("FRAMERATE") is ISupportServerChange lucamFrameRate))
                throw new InvalidOperationException("QuabevelEGB unable to find IQuabevelFrameRate in trunk");

            _frameFormatRouter.CameraOnlineChange += OnCameraOnlineChanged;
            _frameFormatRouter.FrameFormatChange += FrameFormatChanged;

            if (!rawDataSource.AddCallback(_frameFormatRouter))
                throw new InvalidOperationException("QuabevelEGB unable to register for events effecting format, rate and trigger changes");

            _frameRateRouter.FrameRateChange += FrameRateChanged;
            if (!lucamFrameRate.AddCallback(_frameRateRouter))
                throw new InvalidOperationException("QuabevelEGB unable to register for events effecting format, rate and trigger changes");

            _exposure.units = "ms";
            _exposure.unitsAbbr = "ms";
            _gain.units = "dB";
            _gain.unitsAbbr = "dB";

            _exposure.value = 0;
            _gain.value = 0;
            _blackLevel.value = BLACK_LEVEL_DEFAULT;
            _blackLevel.min = BLACK_LEVEL_MIN;
            _blackLevel.max = BLACK_LEVEL_MAX;
            _blackLevel.increment = 1;
        }

        private void OnCameraOnlineChanged(object sender)
        {
            if (!(sender is IQuabevelRawDataSource lucamRawDataSource))
                throw new InvalidOperationException($"Sender was of type {sender.GetType()}, but expected {nameof(IQuabevelRawDataSource)} here");

            if (!lucamRawDataSource.IsOnline)
                return;

            // The model must be read before the range and exposure code below, because increments
            // and the starting exposure depend on it.
            _model = lucamRawDataSource.LucamModel;

            // Firstly, need to start with a copy of the old exposure range, so that we can determine if it changes from some other source.
            var oldExpRange = _exposure.max - _exposure.min;

            // Reading the ranges here refreshes the min, max and units of _exposure and _gain, so
            // the writes below clamp to the current hardware.
            GetExposureRange(out _, out _, out _, out _exposure.units);
            GetGainRange(out _, out _, out _, out _gain.units);

            // Set the exposure and gain using cached values from GUI or SetState
            // only if this is not the first invocation.
            if (!_initialized)
                Exposure = _model == LucamModel.LT38 ? _exposure.max : _exposure.min;
            else
            {
                // Exposure goes first, then gain and black level, reapplying cached values from
                // the GUI or SetState after the camera comes back online.
                Exposure = _exposure.value;
                Gain = _gain.value;
                Blacklevel = _blackLevel.value;
            }

            // Reads back what the hardware accepted, which can differ from what was requested.
            _exposure.value = GetExposure();
            _gain.value = GetGain();
            _blackLevel.value = GetBlackLevel();

            _initialized = true;

            // Now check if the exposure range changed, and fire an event if it did.
            // Otherwise there might be 2 range change events in a row, which causes bugs in OverlayDisplayService
            if (Math.Abs(oldExpRange - (_exposure.max - _exposure.min)) > double.Epsilon)
            {
                // This gets non-application range.
                _callbackImp.CallAll(cb => { cb.ExposureRangeChanged(this); });
            }
        }

        private void FrameFormatChanged(object sender)
        {
            CheckExposureRange();
        }

        private void FrameRateChanged(object sender)
        {
            CheckExposureRange();
        }

        /// <summary>
        /// Called after a frame format or frame rate change, since either one can change the
        /// allowed exposure range.
        /// </summary>
        private void CheckExposureRange()
        {
            // If a non-LucamAPIException exception is thrown, this stays a default range and is
            // compared against the cached limits as such.
            LucamPropRange newExpRange = new LucamPropRange();
            try
            {
                newExpRange = _lucamAPI.LucamPropertyRange(LucamCameraProperties.Exposure); // This takes frame rate and frame format into account
            }
            catch (Exception ex)
            {
                if (ex.GetType() == typeof(LucamAPIException))
                    throw;  // This is an actual error
            }

            // This gets non-application range.
            if (Math.Abs(_exposure.max - newExpRange.max) > double.Epsilon ||
                Math.Abs(_exposure.min - newExpRange.min) > double.Epsilon)
            {
                _exposure.max = newExpRange.max;
                _exposure.min = newExpRange.min;
                // For example, a range of 0.1 to 102.4 ms gives 102.3 / 1023 = 0.1.
                _exposure.increment = Math.Round((newExpRange.max - newExpRange.min) / (SCALING_FACTOR - 1), 3);
                if (_model == LucamModel.LCM8)
                    _exposure.increment = 0.019;
                _callbackImp.CallAll(cb => { cb.ExposureRangeChanged(this); });
            }

            // Update the exposure to be in the new range if it currently is not
            if (_exposure.value < newExpRange.min)
                Exposure = newExpRange.min;
            else if (_exposure.value > newExpRange.max)
                Exposure = newExpRange.max;
            else
                Exposure = _exposure.value;
        }

        public int Blacklevel
        {
            get { return _blackLevel.value; }
            set
            {
                // Clamps to the limits from the last GetBlacklevelRange call, or 0 to 255 before
                // that.
                value = Math.Max(_blackLevel.min, value);
                value = Math.Min(_blackLevel.max, value);

                if (_lucamAPI.LucamSetProperty(LucamCameraProperties.Blacklevel, value, LucamCameraPropFlags.None))
                {
                    _blackLevel.value = value;
                    _callbackImp.CallAll(cb => { cb.BlacklevelChanged(this); });
                    return;
                }
                throw new InvalidOperationException("Quabevel EGB Blacklevel failed to set for model " + _model);
            }
        }

        public double Exposure
        {
            get { return _exposure.value; }
            // Skips the write when the change is under 0.001, compared with the hardware value
            // rather than the cached one.
            set
            {
                var tmpExp = GetExposure();
                if (Math.Abs(value - tmpExp) < 0.001)
                    return;

                value = Math.Max(_exposure.min, value);
                value = Math.Min(_exposure.max, value);
                // The direction of the change is used below to detect when the hardware has
                // actually moved.
                var inc = (tmpExp < value);
                var done = false;

                // Locks on this object, the same lock GetExposureRange takes while it probes the
                // hardware.
                lock (this)
                {
                    // The background exposure is written to the same value, so both stay equal.
                    if (!_lucamAPI.LucamSetProperty(LucamCameraProperties.Exposure, (float)value, LucamCameraPropFlags.IsAbsoluteValue)
                        || !_lucamAPI.LucamSetProperty(LucamCameraProperties.ExposureBackground, (float)value, LucamCameraPropFlags.IsAbsoluteValue))
                    {
                        throw new LucamAPIException("QuabevelCameraAPI.LucamSetProperty failed to set value for: Exposure");
                    }

                    // Polls the hardware for about 50 ms for the reading to move past the old
                    // value; listeners are told only if it does.
                    var tries = 50;
                    while (!done && tries-- > 0)
                    {
                        System.Threading.Thread.Sleep(1);
                        _exposure.value = GetExposure();
                        done = inc ? _exposure.value > tmpExp : tmpExp > _exposure.value;
                    }
                }

                if (done)
                    _callbackImp.CallAll(cb => { cb.ExposureChanged(this); });
            }
        }

        private double GetExposure()
        {
            return _lucamAPI.LucamGetProperty(LucamCameraProperties.Exposure);
        }

        private double GetGain()
        {
            return _lucamAPI.LucamGetProperty(LucamCameraProperties.GainRed);
        }

        private int GetBlackLevel()
        {
            return (int)_lucamAPI.LucamGetProperty(LucamCameraProperties.Blacklevel);
        }

        public double Gain
        {
            get { return _gain.value; }
            set
            {
                var tmpGain = GetGain();
                if (Math.Abs(tmpGain - value) < 0.001)
                    return;

                var done = false;

                lock (this)
                {
                    // This code attempts to set the gain as requested.  For some reason,
                    // when setting the gain, the API does not set the gain
                    // to the requested value.  Instead, it sets the gain to
                    // the next acceptable lower value if raising the gain.
                    // In the case of the red and blue gains, this is acceptable.  But
                    // in the case of the master gain, the API will not step the master
                    // gain.  So, this code needs to handle the case where the API does
                    // not act in an acceptable manner.
                    var keepStepping = _model == LucamModel.LT38 || _model == LucamModel.LT25;
                    // LT38 and LT25 may ignore a request, so the value is stepped by the gain
                    // increment until the read-back changes or a limit is reached.
                    do        // Try to set to the value desired.  Increment where desired
                    {
                        value = Math.Max(_gain.min, value);
                        value = Math.Min(_gain.max, value);
                        // Red gain and master gain are written to the same value, and GainRed is
                        // read back as the gain.
                        var redGainSet = _lucamAPI.LucamSetProperty(LucamCameraProperties.GainRed, (float)value, LucamCameraPropFlags.IsAbsoluteValue);
                        var masterGainSet = _lucamAPI.LucamSetProperty(LucamCameraProperties.Gain, (float)value, LucamCameraPropFlags.IsAbsoluteValue);
                        if (!redGainSet || !masterGainSet)
                        {
                            throw new LucamAPIException("QuabevelCameraAPI.LucamSetProperty failed to set value for: Gain");
                        }

                        _gain.value = GetGain();
                        done = Math.Abs(_gain.value - tmpGain) > 0.001;
                        keepStepping = keepStepping && !done && value > _gain.min && value < _gain.max;
                        if (keepStepping)
                        {
                            if (value > tmpGain)
                                value += _gain.increment;
                            else
                                value -= _gain.increment;
                        }
                    }
                    while (keepStepping);
                }

                // A request clamped to a limit still notifies, even if the read-back did not
                // change.
                if (done || value == _gain.max || value == _gain.min)
                {
                    _callbackImp.CallAll(cb => { cb.GainChanged(this); });
                }
            }
        }

        /// <summary>
        /// Exposure properties on the hardware are briefly set to the max and min, then restored,
        /// to measure the limits that actually apply.
        /// </summary>
        public void GetExposureRange(out double min, out double max, out double increment, out string units)
        {
            min = max = increment = 0;
            units = _exposure.units;

            // API returns the current hardware range, which could have changed due to changes in properties like 
            // Frame rate, frame format, other camera settings, and history
            LucamPropRange newExpRange = _lucamAPI.LucamPropertyRange(LucamCameraProperties.Exposure);

            // If the range has changed, get the new range and hardware values
            if (newExpRange.max != _currentLucamExposureRange.max || newExpRange.min != _currentLucamExposureRange.min)
            {
                lock (this)
                {
                    _currentLucamExposureRange = newExpRange; // Used internally as a sentinel

                    // Determine the exposure range for the application
                    _lucamAPI.LucamSetProperty(LucamCameraProperties.Exposure, (float)newExpRange.max, LucamCameraPropFlags.IsAbsoluteValue); // Set the hardware range max
                    // The max is capped by LimitingMin.
                    _currentBGExposureRange.max = Math.Min(_lucamAPI.LucamGetProperty(LucamCameraProperties.Exposure), LimitingMin);
                    _lucamAPI.LucamSetProperty(LucamCameraProperties.Exposure, (float)newExpRange.min, LucamCameraPropFlags.IsAbsoluteValue); // Set the hardware range min
                    _currentBGExposureRange.min = _lucamAPI.LucamGetProperty(LucamCameraProperties.Exposure);
                    // Puts back the exposure value that was reported with the range.
                    _lucamAPI.LucamSetProperty(LucamCameraProperties.Exposure, (float)newExpRange.value, LucamCameraPropFlags.IsAbsoluteValue); // Restore the hardware range value
                }
            }

            _exposure.max = max = _currentBGExposureRange.max; // calculate and store range
            _exposure.min = min = _currentBGExposureRange.min;

            // LCM8 always uses a fixed increment of 0.019.
            increment = Math.Round((max - min) / (SCALING_FACTOR - 1), 3);
            if (_model == LucamModel.LCM8)
                increment = 0.019;
        }

        public double LimitingMin
        {
            get
            {
                // For some reason, 399 causes an error after setting the exposure to max and min for the LCM.
                // Until we find a better solution, we will hard code the exposure range
                LucamModel model = _model;
                // For these models, the capped max exposure is hard coded.
                if (model == LucamModel.LCM5 || model == LucamModel.LCM6 || model == LucamModel.LCM7 || model == LucamModel.LCM9)
                {
                    return 399.99798583984375; // From experimentation
                }

                return 2000; // Original value
            }
        }

        public void GetGainRange(out double min, out double max, out double increment, out string units)
        {
            min = max = increment = 0;
            units = _gain.units;

            LucamPropRange newGainRange = _lucamAPI.LucamPropertyRange(LucamCameraProperties.GainRed);
            _gain.min = min = newGainRange.min;
            _gain.max = max = newGainRange.max;
            increment = Math.Round((max - min) / (SCALING_FACTOR - 1), 3);

            // LT38 uses twice the computed gain increment, which is also the step used when
            // stepping the gain.
            if (_model == LucamModel.LT38)
                increment = increment * 2;
            _gain.increment = increment;
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            // Only BG01 and BG02 read black level limits from the hardware; other models use the
            // fixed 0 to 255.
            switch (_model)
            {
                case LucamModel.BG01:
                case LucamModel.BG02:
                    LucamPropRange newBlackRange = _lucamAPI.LucamPropertyRange(LucamCameraProperties.Blacklevel);
                    _blackLevel.min = min = (int)newBlackRange.min;
                    _blackLevel.max = max = (int)newBlackRange.max;
                    break;
                default:
                    _blackLevel.min = min = BLACK_LEVEL_MIN;
                    _blackLevel.max = max = BLACK_LEVEL_MAX;
                    break;
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.AddCallback(callback as IEGBChange);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.RemoveCallback(callback as IEGBChange);
            }
        }

        public void EventRefresh(IServerChange callback)
        {
            // Callbacks that are not IEGBChange are ignored.
            if (!(callback is IEGBChange egbChange))
                return;

            egbChange.BlacklevelChanged(this);
            egbChange.GainChanged(this);
            egbChange.ExposureChanged(this);
            egbChange.ExposureRangeChanged(this);
        }

        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary
            {
                {"BLACK_LEVEL", _blackLevel.value},
                {"INT_EXPOSURE", _exposure.value},
                {"INT_GAIN", _gain.value}
            };

            return state;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // Black level is applied first, then gain, then exposure; the fallbacks are used when
            // no saved value exists, minimum gain and maximum exposure.
            nodes?.TryApplyValue<int>("BLACK_LEVEL", blackLevel => this.Blacklevel = blackLevel);
            nodes?.TryApplyValue<double>("INT_GAIN", gain => this.Gain = gain, () =>
            {
                GetGainRange(out var min, out var _, out var _, out var _);
                return min;
            });

            nodes?.TryApplyValue<double>("INT_EXPOSURE", exposure => this.Exposure = exposure, () =>
            {
                GetExposureRange(out var _, out var max, out var _, out var _);
                return max;
            });

            // Marks the object as initialized so the next online event reapplies these values
            // instead of the model defaults.
            _initialized = true;
        }
    }
}
