/*
 * Keeps a camera's exposure, gain and black level in step with the camera API. Each setter clamps
 * the request to a cached raw range, writes it, reads back what the camera applied into a
 * PropertyIntStruct, and notifies registered IEGBChange listeners. Exposure and gain are exchanged
 * in milliseconds and decibels but held as raw integer steps, converted through the API. Frame
 * rate and frame format events re-read the exposure range, because it depends on them. The
 * exposure and gain setters clamp to cached ranges and snap using increments that only
 * GetExposureRange, GetGainRange or SyncToHardware fill in, so one of these must run first.
 */
using System;

using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.SP;

using EvsaLix.Configuration;
using Fenreria.Interfaces.Events;
using Fenreria.Shared;
using Fenreria.Source.SPCamera.Properties;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Math = System.Math;

namespace Fenreria.Source.SPCamera
{
    /// <summary>
    /// Exposure, Gains, and Blacklevel control for a camera.
    /// </summary>
    public class SPEGB : SingletonRefObject, IEGB, IHardwareSync, ISupportServerChange, IPersistent
    {
        /// <summary>
        /// Every hardware read and write goes through this API object; setters lock on it around
        /// each write call.
        /// </summary>
        private readonly ISPAPI _camAPI;
        /// <summary>
        /// Stays true until the first SyncToHardware has applied the starting exposure, gain and
        /// black level.
        /// </summary>
        private bool _firstUpdate = true;

        /// <summary>
        /// The value field holds the raw step read back from the camera, not the step that was
        /// requested; min and max are the cached raw limits the setters clamp to.
        /// </summary>
        private readonly PropertyIntStruct _exposure = new PropertyIntStruct();
        private readonly PropertyIntStruct _gain = new PropertyIntStruct();
        private readonly PropertyIntStruct _blacklevel = new PropertyIntStruct();
        /// <summary>
        /// Width of one raw step in ms or dB, filled by the range methods. While it is zero, the
        /// setters never nudge, because diff &lt; 0 is never true.
        /// </summary>
        private double _expDoubleInc;
        private double _gainDoubleInc;

        /// <summary>
        /// Both routers forward their events to CheckExposureRange.
        /// </summary>
        private readonly FrameRateRouter _frameRateRouter = new FrameRateRouter("SPEGB");
        private readonly RawDataSourceRouter _frameFormatRouter = new RawDataSourceRouter("SPEGB");

        protected ServerChangeCollection<IEGBChange> _callbacks;
        /// <summary>
        /// The last value requested in ms or dB, before clamping. Asking again for the same value
        /// skips the one-step nudge.
        /// </summary>
        private double _lastExpSet;
        private double _lastGainSet;

        public SPEGB(ICoreLogicTrunk trunk)
        {
            Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            _camAPI = trunk.GetInterfaceX(SPCameraInterfaces.SP_CAMERA_API.ToString()) as ISPAPI;

            _callbacks = new ServerChangeCollection<IEGBChange>();

            _frameRateRouter.FrameRateChange += FrameRateChange;
            _frameFormatRouter.FrameFormatChange += FrameFormatChange;

            _exposure.units = "ms";
            _exposure.unitsAbbr = "ms";
            _gain.units = "dB";
            _gain.unitsAbbr = "dB";

            // Registration short-circuits, so the format router is not tried if the rate router
            // fails. If either fails, the constructor throws.
            if (!((ISupportServerChange)trunk)
                .AddCallback(_frameRateRouter) ||
                !((ISupportServerChange)trunk)
                .AddCallback(_frameFormatRouter))
            {
                throw new SPCameraException(
                    "EGB control object is unable to register for events effecting exposure range changes");
            }
        }

        private void FrameFormatChange(object sender)
        {
            CheckExposureRange();
        }

        private void FrameRateChange(object sender)
        {
            CheckExposureRange();
        }

        /// <summary>
        /// Compares the span max − min before and after re-reading the range. A shift with an equal
        /// span, such as 10..500 becoming 20..510, raises no range event.
        /// </summary>
        private void CheckExposureRange()
        {
            var factor = 0;
            var enabled = false;

            // save off the last value of the value range...
            var range = _exposure.max - _exposure.min;
            var ret = _camAPI.SPCaptureGetCameraShutterRange(ref _exposure.min, ref _exposure.max,
                                                              ref factor, ref enabled);
            if (ret != SPCaptureError.SP_CAPTURE_OK)
            {
                throw new SPAPIException("Failed call to \"SPCaptureGetCameraGainRange()\" returned " + ret);
            }

            // only trigger callbacks for changes in the value range...
            if (_exposure.max - _exposure.min != range)
            {
                // Whether or not the span changed, the current raw exposure is written back
                // through the Exposure setter, which re-clamps it to the new range and raises
                // ExposureChanged.
                _callbacks.CallAll(cb => cb.ExposureRangeChanged(this));
            }

            // make sure the exposure value has been updated
            Exposure = _camAPI.SPCaptureShutterSpeed2Ms(_exposure.value);
        }

        /// <summary>
        /// The setter re-reads the range on every call, so it needs no earlier sync.
        /// BlacklevelChanged fires even when the value read back is unchanged.
        /// </summary>
        public int Blacklevel
        {
            get { return _blacklevel.value; }
            set
            {
                GetBlacklevelRange(out _blacklevel.min, out _blacklevel.max);

                // Clamp example: with a range of 0..255, a request of 300 becomes 255 and −5
                // becomes 0.
                value = Math.Max(value, _blacklevel.min);
                value = Math.Min(value, _blacklevel.max);

                bool enabled = false;
                SPCaptureError ret;
                // Lock order is this, then _camAPI, in every setter. The read-back call runs under
                // this only.
                lock (this)
                {
                    lock (_camAPI)
                    {
                        ret = _camAPI.SPCaptureSetCameraBrightness(value, enabled);
                    }

                    if (ret != SPCaptureError.SP_CAPTURE_OK)
                    {
                        throw new SPAPIException("Failed call to \"SPCaptureSetCameraBrightness()\" returned " + ret);
                    }

                    ret = _camAPI.SPCaptureGetCameraBrightness(ref _blacklevel.value, ref enabled);
                }

                if (ret != SPCaptureError.SP_CAPTURE_OK)
                {
                    throw new SPAPIException("Failed call to \"SPCaptureGetCameraBrightness()\" returned " + ret);
                }

                _callbacks.CallAll(cb => cb.BlacklevelChanged(this));
            }
        }

        /// <summary>
        /// The setter converts ms to a raw step. If the request differs from both the current and
        /// the last requested value, a gap of more than half but less than one increment moves
        /// exactly one raw step. Example: increment 0.05, current 10.00 ms, request 10.03 ms gives
        /// a diff of 0.03, so the raw value becomes current + 1.
        /// </summary>
        public double Exposure
        {
            get { return _camAPI.SPCaptureShutterSpeed2Ms(_exposure.value); }
            set
            {
                int val;

                // try setting the exposure value by its millisecond value.
                val = _camAPI.SPCaptureMs2ShutterSpeed(value);
                
                // get the exposure value in ms of the actual value we have now (if set)...
                var currExp = _camAPI.SPCaptureShutterSpeed2Ms(_exposure.value);
                
                // if the value set is not equal either to what we had or what we last set...
                if (value != currExp && value != _lastExpSet)
                {
                    // get the actual difference...
                    var diff = Math.Abs(currExp - value);
                    
                    // if the delta is within our increment tolerance but more than half an increment...
                    if (diff < _expDoubleInc && diff > (_expDoubleInc / 2))
                    {
                        // step one raw value in the requested direction (+/-)
                        if (currExp < value)
                        {
                            val = _exposure.value + 1;
                        }
                        else
                        {
                            val = _exposure.value - 1;
                        }
                    }
                }

                // These are the cached raw limits from the last range read, with max already
                // reduced by one in GetExposureRange.
                val = Math.Max(val, _exposure.min);
                val = Math.Min(val, _exposure.max);

                var enabled = false;
                lock (this)
                {
                    SPCaptureError ret;
                    lock (_camAPI)
                    {
                        ret = _camAPI.SPCaptureSetCameraShutter(val, enabled);
                    }

                    if (ret != SPCaptureError.SP_CAPTURE_OK)
                    {
                        throw new SPAPIException("Failed call to \"SPCaptureSetCameraShutter()\" returned " + ret);
                    }

                    // After this read, Exposure returns what the camera accepted, which can differ
                    // from val.
                    ret = _camAPI.SPCaptureGetCameraShutter(ref _exposure.value, ref enabled);
                    if (ret != SPCaptureError.SP_CAPTURE_OK)
                    {
                        throw new SPAPIException("Failed call to \"SPCaptureGetCameraShutter()\" returned " + ret);
                    }
                }

                // save off the last value... for next time
                _lastExpSet = value;

                // Listeners are told after the locks are released.
                _callbacks.CallAll(cb => cb.ExposureChanged(this));
            }
        }

        /// <summary>
        /// Same scheme as Exposure, but in dB, using _gainDoubleInc and _lastGainSet.
        /// </summary>
        public double Gain
        {
            get { return _camAPI.SPCaptureGain2DB(_gain.value); }
            set
            {
                int val = _camAPI.SPCaptureDB2Gain(value);

                var currDb = _camAPI.SPCaptureGain2DB(_gain.value);
                
                if (value != currDb && value != _lastGainSet)
                {
                    var diff = Math.Abs(currDb - value);
                    if (diff < _gainDoubleInc && diff > (_gainDoubleInc / 2))
                    {
                        if (currDb < value)
                        {
                            val = _gain.value + 1;
                        }
                        else
                        {
                            val = _gain.value - 1;
                        }
                    }
                }

                // After GetGainRange, the raw minimum corresponds to 2.1 dB rather than the SDK
                // minimum.
                val = Math.Max(val, _gain.min);
                val = Math.Min(val, _gain.max);

                var enabled = false;
                lock (this)
                {
                    SPCaptureError ret;
                    lock (_camAPI)
                    {
                        ret = _camAPI.SPCaptureSetCameraGain(val, enabled);
                    }

                    if (ret != SPCaptureError.SP_CAPTURE_OK)
                    {
                        throw new SPAPIException("Failed call to \"SPCaptureSetCameraGain()\" returned " + ret);
                    }

                    ret = _camAPI.SPCaptureGetCameraGain(ref _gain.value, ref enabled);
                    if (ret != SPCaptureError.SP_CAPTURE_OK)
                    {
                        throw new SPAPIException("Failed call to \"SPCaptureGetCameraGain()\" returned " + ret);
                    }
                }

                // save off the last value... for next time
                _lastGainSet = value;

                _callbacks.CallAll(cb => cb.GainChanged(this));
            }
        }

        /// <summary>
        /// Refreshes the cached raw range, lowers the raw max by one, converts both ends to ms, and
        /// derives the ms per raw step. Example: raw 0..4 becomes 0..3 and maps to 0..1 ms, so 1/3
        /// + 0.0005 = 0.33383, which rounds to 0.334.
        /// </summary>
        public void GetExposureRange(out double min, out double max, out double increment, out string units)
        {
            var factor = 0;
            var enabled = false;
            var ret = _camAPI.SPCaptureGetCameraShutterRange(ref _exposure.min, ref _exposure.max,
                                                              ref factor, ref enabled);
            
            if (ret != SPCaptureError.SP_CAPTURE_OK)
            {
                throw new SPAPIException("Failed call to \"SPCaptureGetCameraGainRange()\" returned ");
            }

            // The reduced max is also what the setter clamps to and what SyncToHardware uses as
            // the first exposure.
            _exposure.max--;
            min = _camAPI.SPCaptureShutterSpeed2Ms(_exposure.min);
            max = _camAPI.SPCaptureShutterSpeed2Ms(_exposure.max);
            increment = Math.Round((max - min) / (_exposure.max - _exposure.min) + 0.0005 /*for rounding*/, 3);

            // Feeds the half-step nudge in the Exposure setter.
            _expDoubleInc = increment;
            units = _exposure.units;
        }
        
        /// <summary>
        /// Works like GetExposureRange without lowering max. The increment is computed from the SDK
        /// minimum before the minimum is replaced.
        /// </summary>
        public void GetGainRange(out double min, out double max, out double increment, out string units)
        {
            var factor = 0;
            var enabled = false;
            var ret = _camAPI.SPCaptureGetCameraGainRange(ref _gain.min, ref _gain.max,
                                                          ref factor, ref enabled);
            
            if (ret != SPCaptureError.SP_CAPTURE_OK)
            {
                throw new SPAPIException("Failed call to \"SPCaptureGetCameraGainRange()\" returned " + ret);
            }

            min = _camAPI.SPCaptureGain2DB(_gain.min);
            max = _camAPI.SPCaptureGain2DB(_gain.max);

            increment = Math.Round((max - min) / (_gain.max - _gain.min) + 0.0005 /*for rounding*/, 3);
            _gainDoubleInc = increment;

            units = _gain.units;

            // overriding minimum gain since SDK can return incorrect range
            min = 2.1;
            // The cached raw minimum now matches the 2.1 dB floor, so the Gain setter cannot go
            // below it. The returned min is 2.1 as well.
            _gain.min = _camAPI.SPCaptureDB2Gain(min);
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            // These seed values are passed by ref; the outputs are whatever the API then writes
            // into them.
            min = 0;
            max = 1;
            int increment = 0;
            bool enabled = false;

            var ret = _camAPI.SPCaptureGetCameraBrightnessRange(ref min, ref max, ref increment, ref enabled);
            if (ret != SPCaptureError.SP_CAPTURE_OK)
            {
                throw new SPAPIException("Failed call to \"SPCaptureGetCameraBrightnessRange()\" returned " + ret);
            }
        }

        // IHardwareSync
        public void SyncToHardware()
        {
            // save off the last hardware value (exposure is linked to framerate)...
            var exp = _exposure.max - _exposure.min;
            
            // One throwaway variable takes all three numeric outputs. Passing the units fields
            // writes each unit string back onto itself.
            double unused;
            GetExposureRange(out unused, out unused, out unused, out _exposure.units);
            GetGainRange(out unused, out unused, out unused, out _gain.units);
            GetBlacklevelRange(out _blacklevel.min, out _blacklevel.max);

            // if this the first time synchronizing...
            if (_firstUpdate)
            {
                // The first sync starts at the top of the reduced exposure range. The Gain setter
                // clamps 2.06 dB to the raw floor set by GetGainRange. Each assignment fires its
                // own change event.
                Exposure = _camAPI.SPCaptureShutterSpeed2Ms(_exposure.max);
                Gain = 2.06;
                Blacklevel = _blacklevel.min;
                _firstUpdate = false;
            }

            // only trigger callback when the value range changes
            if (exp != _exposure.max - _exposure.min)
            {
                _callbacks.CallAll(cb => cb.ExposureRangeChanged(this));
            }
        }

        // ISupportServerChange
        public bool AddCallback(IServerChange callback)
        {
            // A callback that is not an IEGBChange reaches the collection as null.
            lock (_callbacks)
            {
                return (_callbacks.AddCallback(callback as IEGBChange));
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbacks)
            {
                return (_callbacks.RemoveCallback(callback as IEGBChange));
            }
        }

        /// <summary>
        /// Replays all four events to a single listener so it can catch up on current state. Other
        /// callback types are ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            var _cb = callback as IEGBChange;
            if (_cb == null) return;
            
            _cb.BlacklevelChanged(this);
            _cb.GainChanged(this);
            _cb.ExposureChanged(this);
            _cb.ExposureRangeChanged(this);
        }

        #region IPersistent Interface Implementation

        /// <summary>
        /// Only raw integer steps are saved, under the INT_ and BLACKLEVEL keys.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary ips = new PersistentStateDictionary();
            ips[SPEGBState.INT_EXPOSURE.ToString()] = _exposure.value;
            ips[SPEGBState.INT_GAIN.ToString()] = _gain.value;
            ips[SPEGBState.BLACKLEVEL.ToString()] = _blacklevel.value;
            return ips;
        }

        /// <summary>
        /// Each key is applied in its own try, so a bad or failing entry, including an
        /// SPAPIException from a setter, does not stop the rest. The ms and dB keys are applied
        /// before the raw keys, so the raw value wins when both are present.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                if (nodes.ContainsKey(SPEGBState.EXPOSURE.ToString()))
                {
                    Exposure = Convert.ToDouble(nodes[SPEGBState.EXPOSURE.ToString()]);
                }
            }
            catch
            { }
            try
            {
                if (nodes.ContainsKey(SPEGBState.INT_EXPOSURE.ToString()))
                {
                    // The raw step is converted to ms and then goes back through the setter, which
                    // converts, nudges and clamps it again.
                    Exposure = _camAPI.SPCaptureShutterSpeed2Ms(Convert.ToInt32(nodes[SPEGBState.INT_EXPOSURE.ToString()]));
                }
            }
            catch
            { }
            try
            {
                if (nodes.ContainsKey(SPEGBState.GAIN.ToString()))
                {
                    Gain = Convert.ToDouble(nodes[SPEGBState.GAIN.ToString()]);
                }
            }
            catch
            { }
            try
            {
                if (nodes.ContainsKey(SPEGBState.INT_GAIN.ToString()))
                {
                    Gain = _camAPI.SPCaptureGain2DB(Convert.ToInt32(nodes[SPEGBState.INT_GAIN.ToString()]));
                }
            }
            catch 
            { }
            try
            {
                Blacklevel = Convert.ToInt32(nodes[SPEGBState.BLACKLEVEL.ToString()]);
            }
            catch
            { }
        }

        #endregion
    }
}
