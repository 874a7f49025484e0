/*
 * Exposes a camera's exposure, gain and black level through the Vimba API, with exposure in
 * milliseconds for callers and in microseconds on the camera. Each setter clamps the request to
 * the range its range method reports, writes it and reads the camera back. Only if the read-back
 * differs from the earlier value does the setter cache it and notify every registered IEGBChange
 * callback. While the camera is offline, getters return those cached values and setters do
 * nothing. The ranges depend on the camera's interface type and on whether the raw data source
 * reports an SP504S.
 */
using Fenreria.Interfaces.Vimba;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.RawDataSource.Config;
using EvsaLix.Configuration;
using System;
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Source.Vimba
{
    public class VimbaEGB : SingletonRefObject, IVimbaEGB
    {
        private IVimbaAPI _vimbaAPI;
        private IVimbaRawDataSource _rds;

        private readonly ServerChangeCollection<IEGBChange> _egbChangeCallbacks;

        /// <summary>
        /// These are the offline fallbacks for the getters. They start at zero and are refreshed
        /// only when a setter sees the camera value change.
        /// </summary>
        private int _lastBlackLevel;
        private double _lastGain;
        private double _lastExposure;

        private const double MIN_EXPOSURE = 0.01; //ms
        private const double MAX_EXPOSURE_SP504S = 400; //ms

        /// <summary>
        /// The trunk must resolve the API and the raw data source first, since the range methods
        /// use both. Each value starts at the bottom of its range; if the camera is offline at this
        /// point, the setters return early and nothing is written.
        /// </summary>
        public VimbaEGB(ICoreLogicTrunk trunk)
        {
            _vimbaAPI = trunk.GetInterfaceX(VimbaInterfaces.API.ToString()) as IVimbaAPI;
            _rds = trunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as IVimbaRawDataSource;
            _egbChangeCallbacks = new ServerChangeCollection<IEGBChange>();

            double min, max, inc;
            string units;
            GetExposureRange(out min, out max, out inc, out units);
            Exposure = min;

            GetGainRange(out min, out max, out inc, out units);
            Gain = min;

            GetBlacklevelRange(out var minI, out var maxI);
            Blacklevel = minI;

            //set to off, allows for exposure control
            _vimbaAPI.SetVimbaEnum(VimbaFeature.ExposureAuto, "Off");
            _vimbaAPI.SetVimbaEnum(VimbaFeature.BalanceWhiteAuto, "Off");
        }

        #region IEGB Impl

        public double Exposure
        {
            get
            {
                if (!_vimbaAPI.VimbaCameraIsOnline)
                {
                    return _lastExposure;
                }

                // The camera reports microseconds, so dividing by 1000 turns, for example, 15000
                // us into 15 ms.
                return _vimbaAPI.GetVimbaFloat(GetExposureFeature()) / 1000;    // in ms
            }
            set
            {
                // The equality test uses the unclamped request, so a value equal to the current
                // exposure returns before the range is even queried.
                if (Exposure == value || !_vimbaAPI.VimbaCameraIsOnline)
                {
                    return;
                }

                GetExposureRange(out var min, out var max, out var inc, out var units);

                // Example: on an SP504S whose camera maximum is 1000 ms, a request of 500 ms is
                // clamped to 400 ms and written as 400000 us.
                value = Math.Max(min, value);
                value = Math.Min(max, value);

                var oldExposure = Exposure;

                _vimbaAPI.SetVimbaFloat(GetExposureFeature(), value * 1000.0); // in us

                // The check uses the camera's read-back rather than the requested value, so a
                // write that leaves the camera value unchanged gives no notification and no cache
                // update.
                if (_vimbaAPI.GetVimbaFloat(GetExposureFeature()) / 1000 != oldExposure)
                {
                    _lastExposure = Exposure;
                    _egbChangeCallbacks.CallAll(cb => cb.ExposureChanged(this));
                }
            }
        }

        public void GetExposureRange(out double min, out double max, out double increment, out string units)
        {
            var exposureFeature = GetExposureFeature();

            _vimbaAPI.GetVimbaFloatMinMaxIncrement(exposureFeature, out min, out max, out increment);

            // convert from us to ms
            min = min / 1000.0;
            min = Math.Max(min, MIN_EXPOSURE); // enforce MIN_EXPOSURE, even for cameras that support less
            max = max / 1000.0;
            // The increment is always reported as 0.1 ms, whatever step the camera itself reports.
            increment = 0.1;
            units = "ms";

            // Example: a camera range of 5 us to 1,000,000 us becomes 0.01 ms to 1000 ms, and on
            // an SP504S the maximum drops further to 400 ms.
            if (_rds.DataSourceInfo.IsSP504S())
            {
                max = Math.Min(max, MAX_EXPOSURE_SP504S);
            }
        }

        public double Gain
        {
            get
            {
                return !_vimbaAPI.VimbaCameraIsOnline ? _lastGain : _vimbaAPI.GetVimbaFloat(VimbaFeature.Gain);
            }
            set
            {
                if (Gain == value || !_vimbaAPI.VimbaCameraIsOnline)
                {
                    return;
                }

                var oldGain = Gain;

                GetGainRange(out var min, out var max, out var inc, out var units);

                value = Math.Max(min, value);
                value = Math.Min(max, value);

                _vimbaAPI.SetVimbaFloat(VimbaFeature.Gain, value);

                if (_vimbaAPI.GetVimbaFloat(VimbaFeature.Gain) != oldGain)
                {
                    _lastGain = Gain;
                    _egbChangeCallbacks.CallAll(cb => cb.GainChanged(this));
                }
            }
        }

        public void GetGainRange(out double min, out double max, out double increment, out string units)
        {
            units = "dB";

            // On an SP504S the range collapses to 0..0, so the Gain setter clamps every request to
            // 0 dB.
            if (_rds.DataSourceInfo.IsSP504S())
            {
                min = 0;
                max = 0;
                increment = 0;
                return;
            }
            _vimbaAPI.GetVimbaFloatMinMaxIncrement(VimbaFeature.Gain, out min, out max, out increment);
        }

        public int Blacklevel
        {
            get
            {
                // Black level is a float on the camera and is truncated to int here; for example,
                // 3.9 reads as 3.
                return !_vimbaAPI.VimbaCameraIsOnline ? _lastBlackLevel : (int)_vimbaAPI.GetVimbaFloat(VimbaFeature.BlackLevel);
            }
            set
            {
                if (Blacklevel == value || !_vimbaAPI.VimbaCameraIsOnline)
                {
                    return;
                }

                var oldBlackLevel = Blacklevel;

                GetBlacklevelRange(out var min, out var max);

                value = Math.Max(min, value);
                value = Math.Min(max, value);

                _vimbaAPI.SetVimbaFloat(VimbaFeature.BlackLevel, value);

                if ((int)_vimbaAPI.GetVimbaFloat(VimbaFeature.BlackLevel) != oldBlackLevel)
                {
                    _lastBlackLevel = Blacklevel;
                    _egbChangeCallbacks.CallAll(cb => cb.BlacklevelChanged(this));
                }
            }
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            // The increment is read but not returned, and both bounds are truncated toward zero.
            _vimbaAPI.GetVimbaFloatMinMaxIncrement(VimbaFeature.BlackLevel, out var minD, out var maxD, out var incD);

            min = (int)minD;
            max = (int)maxD;
        }

        #endregion

        #region ServerChange Impl

        public bool AddCallback(IServerChange callback)
        {
            return _egbChangeCallbacks.AddCallback(callback as IEGBChange);
        }

        /// <summary>
        /// All four tests check the same interface. Any IEGBChange callback therefore receives the
        /// exposure, exposure range, gain and black level notifications in that order, and any
        /// other callback receives nothing.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback is IEGBChange exposureChange)
            {
                exposureChange.ExposureChanged(this);
            }

            if (callback is IEGBChange exposureRangeChange)
            {
                exposureRangeChange.ExposureRangeChanged(this);
            }

            if (callback is IEGBChange gainChange)
            {
                gainChange.GainChanged(this);
            }

            if (callback is IEGBChange blacklevelChange)
            {
                blacklevelChange.BlacklevelChanged(this);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _egbChangeCallbacks.RemoveCallback(callback as IEGBChange);
        }

        #endregion

        #region IPersistent

        /// <summary>
        /// While the camera is offline, these reads return the cached last values rather than the
        /// camera's.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();

            state[VimbaEGBState.EXPOSURE.ToString()] = Exposure;
            state[VimbaEGBState.GAIN.ToString()] = Gain;
            state[VimbaEGBState.BLACKLEVEL.ToString()] = Blacklevel;

            return state;
        }

        /// <summary>
        /// Values are applied in the order exposure, gain, black level, and missing keys are
        /// skipped. Any exception is swallowed, such as a stored value boxed as a type other than
        /// double or int, or a null state; values after the failing one are then not applied.
        /// </summary>
        public void SetState(IPersistentStateDictionary state)
        {
            try
            {
                if (state.ContainsKey(VimbaEGBState.EXPOSURE.ToString()))
                {
                    Exposure = (double)state[VimbaEGBState.EXPOSURE.ToString()];
                }

                if (state.ContainsKey(VimbaEGBState.GAIN.ToString()))
                {
                    Gain = (double)state[VimbaEGBState.GAIN.ToString()];
                }

                if (state.ContainsKey(VimbaEGBState.BLACKLEVEL.ToString()))
                {
                    Blacklevel = (int)state[VimbaEGBState.BLACKLEVEL.ToString()];
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Local

        /// <summary>
        /// Firewire cameras use ExposureTime and Ethernet cameras ExposureTimeAbs. Any other
        /// interface type throws, and the exception reaches callers of the exposure range and of
        /// the online exposure getter and setter, including the constructor.
        /// </summary>
        private VimbaFeature GetExposureFeature()
        {
            switch (_vimbaAPI.Camera.InterfaceType)
            {
                case VimbaInterfaceType.Firewire:
                    return VimbaFeature.ExposureTime;
                case VimbaInterfaceType.Ethernet:
                    return VimbaFeature.ExposureTimeAbs;
                default:
                    throw new NotImplementedException(
                        "Haven't implemented exposure for this type of vimba interface");
            }
        }

        #endregion
    }
}
