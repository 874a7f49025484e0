/*
 * Reads and sets a camera's exposure (shutter), gain and black level (brightness) through the
 * IPGRAPI interface obtained from the core logic trunk, and caches each property's range and value
 * in small structs. The constructor reads the ranges and sets starting values. It then subscribes
 * to frame rate, frame format and trigger routers, so that each of those events re-reads the
 * shutter range and re-applies the current exposure. Setters clamp to the cached range, read back
 * the value the camera accepted and notify registered IEGBChange callbacks. Values can be saved
 * and restored as a dictionary keyed by PGREGBState names, and privilege settings are merged and
 * published to the trunk as per-application flags.
 */
using System;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Application;
using Fenreria.Interfaces.Privilege;
using EvsaLix.Configuration;

namespace Fenreria.Source.PGRCamera
{
    public class PGREGB : SingletonRefObject, IPGREGB
    {
        private readonly ICoreLogicTrunk _pgrCoreLogicTrunk;
        private readonly IPGRAPI _pgrCamAPI;

        /// <summary>
        /// Listeners told about exposure, gain, black level and exposure-range changes; AddCallback
        /// and RemoveCallback lock on this collection object.
        /// </summary>
        protected ServerChangeCollection<IEGBChange> _callbacks;

        /// <summary>
        /// All three routers are registered with the trunk in the constructor, and all four of
        /// their change events go to ProcessChange.
        /// </summary>
        private readonly FrameRateRouter _frameRateRouter = new FrameRateRouter("PGREGB");
        private readonly RawDataSourceRouter _frameFormatRouter = new RawDataSourceRouter("PGREGB");
        private readonly TriggerRouter _triggerRouter = new TriggerRouter("PGREGB");


        public PGREGB(ICoreLogicTrunk trunk)
        {
            _pgrCoreLogicTrunk = trunk;
            // The trunk looks up interfaces by string name; the as cast leaves the field null if
            // the returned object is not an IPGRAPI.
            _pgrCamAPI =  _pgrCoreLogicTrunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGRAPI;
            // Read once here; GetGainRange uses it to choose the replacement for a gain minimum
            // below 0.03.
            _isFX = (_pgrCoreLogicTrunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.IRawDataSource.ToString()) as IPGRRawDataSource).IsFX;

            // Passing an empty dictionary builds the default user privileges and publishes the
            // authorization flags before any camera property is touched.
            SetPrivilege(new PrivilegeDictionary());

            _callbacks = new ServerChangeCollection<IEGBChange>();
            // Order matters: the gain setter clamps to the cached range, so the range must be read
            // first, and the same holds for exposure below.
            GetGainRange();
            Gain = _gain.min;
            GetExposureRange();
            // Firefly cameras start at 13.5 and others at the top of the exposure range; the
            // setter then clamps either value into the range.
            Exposure = (_pgrCoreLogicTrunk.GetInterfaceX(Interfaces.RawDataSource.RawDataSourceInterfaces.IRawDataSource.ToString()) as IPGRRawDataSource).IsFirefly ? 13.5f : _exposure.max;
            // The Blacklevel setter reads its own range, so no separate range call is needed here.
            Blacklevel = 0;

            _frameRateRouter.FrameRateChange    += ProcessChange;
            _frameFormatRouter.FrameFormatChange+= ProcessChange;
            _triggerRouter.TriggerInChange      += ProcessChange;
            _triggerRouter.TriggerOutChange     += ProcessChange;

            // Because of short-circuiting, a failed registration leaves the later routers
            // unregistered, and the exception aborts construction.
            if (!_pgrCoreLogicTrunk.AddCallback(_frameRateRouter)  ||
                !_pgrCoreLogicTrunk.AddCallback(_frameFormatRouter)||
                !_pgrCoreLogicTrunk.AddCallback(_triggerRouter)) 
            {
                throw new InvalidOperationException("EGB control object is unable to register for events affecting exposure range changes");
            }

            // The handlers are attached above, so the current state replayed to these routers can
            // already reach ProcessChange.
            _pgrCoreLogicTrunk.EventRefresh(_frameFormatRouter);
            _pgrCoreLogicTrunk.EventRefresh(_frameRateRouter);
            _pgrCoreLogicTrunk.EventRefresh(_triggerRouter);
        }

        /// <summary>
        /// A change in frame rate, format or trigger can move the allowed shutter range. Re-reading
        /// the range and re-assigning the current value pulls the exposure into the new range,
        /// reads it back and notifies listeners. The sender is ignored.
        /// </summary>
        private void ProcessChange(object sender)
        {
            GetExposureRange();
            Exposure = _exposure.value;
        }

        /// <summary>
        /// Fetched from the trunk on every access. Unboxing to IntPtr throws if the trunk returns
        /// anything other than a boxed IntPtr.
        /// </summary>
        private IntPtr FlyCaptureContext
        {
            get { return (IntPtr)_pgrCoreLogicTrunk.GetInterfaceX(PGRInterfaces.FLYCAPTURE_CONTEXT.ToString()); }
        }

        private readonly PropertyFloatStruct _exposure = new PropertyFloatStruct();
        public double Exposure
        {
            get
            {
                return _exposure.value;
            }
            set
            {
                // Clamping happens before the comparison, so an out-of-range request becomes the
                // nearest limit and may equal the current value.
                float newExposure = (float) value;

                // limit range
                if (newExposure<_exposure.min)
                    newExposure = _exposure.min;

                if (newExposure>_exposure.max)
                    newExposure = _exposure.max;

                if (newExposure!=_exposure.value)
                {
                    bool up = _exposure.value<newExposure;

                    // Small moves use one raw register step and larger ones use an absolute write.
                    // Example: with increment 0.01 and value 5.00, a request for 5.01 (difference
                    // 0.01 < 0.012) steps up by one, while a request for 5.05 writes 5.05
                    // directly. With an increment of zero the step path is never taken.
                    if(Math.Abs((_exposure.value-newExposure))<(_exposure.increment*1.2))
                    {
                        ChangeExposureByOne(up);
                    }
                    else
                    {
                        _pgrCamAPI.FlycaptureSetCameraAbsProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_SHUTTER, newExposure);
                    }

                }

                // refresh
                _pgrCamAPI.FlycaptureGetCameraAbsProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_SHUTTER, out _exposure.value);

                // Listeners are notified on every assignment, even an unchanged one, and only
                // after the read-back, so they see the camera's actual value.
                _callbacks.CallAll(cb =>
                                       {
                                           cb.ExposureChanged(this);
                                       });

            }
        }

        /// <summary>
        /// Reads the raw integer shutter setting and moves its first value by one, up or down. It
        /// writes that value back with the second value and the auto flag unchanged, without
        /// checking the raw range.
        /// </summary>
        private void ChangeExposureByOne(bool up)
        {
            int val;
            int valueB;
            bool auto;
            _pgrCamAPI.FlycaptureGetCameraProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_SHUTTER, out val, out valueB, out auto);
            if (up)
                val++;
            else
                val--;
            _pgrCamAPI.FlycaptureSetCameraProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_SHUTTER, val, valueB, auto);

            float ms;
            _pgrCamAPI.FlycaptureGetCameraAbsProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_SHUTTER, out ms);
        }

        private readonly PropertyFloatStruct _gain = new PropertyFloatStruct();
        public double Gain
        {
            get
            {
                return _gain.value;
            }
            set
            {
                float newGain = (float) value;
                // Unlike Exposure, the gain step is chosen before clamping, and the threshold is
                // exactly one increment. Example: increment 0.5, value 2.0, request 2.3 gives a
                // difference of 0.3 < 0.5, so one raw step is taken and its read-back result
                // replaces 2.3.
                if (newGain != _gain.value)
                {
                    bool up = _gain.value < newGain;
                    if (Math.Abs(_gain.value - newGain) < _gain.increment) newGain = ChangeGainByOne(up);
                }
                // Both the stepped result and any direct request are clamped, then written as an
                // absolute value.
                if (newGain < _gain.min) newGain = _gain.min;
                if (newGain > _gain.max) newGain = _gain.max;
                _gain.value = newGain;
                // The write is followed by a read-back, so _gain.value holds whatever value the
                // camera settled on.
                _pgrCamAPI.FlycaptureSetCameraAbsProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN, _gain.value);
                _pgrCamAPI.FlycaptureGetCameraAbsProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN, out _gain.value);
                _callbacks.CallAll(cb =>
                                       {
                                           cb.GainChanged(this);
                                       });
            }
        }

        /// <summary>
        /// Same raw one-step move as for exposure, but it returns the resulting absolute gain so
        /// the Gain setter can use it as the new target.
        /// </summary>
        private float ChangeGainByOne(bool up)
        {
            int val;
            int valueB;
            bool auto;
            _pgrCamAPI.FlycaptureGetCameraProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN, out val, out valueB, out auto);
            if (up)
                val++;
            else
                val--;
            _pgrCamAPI.FlycaptureSetCameraProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN, val, valueB, auto);
            float result;
            _pgrCamAPI.FlycaptureGetCameraAbsProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN, out result);
            return result;
        }

        private readonly PropertyIntStruct _blacklevel = new PropertyIntStruct();
        public int Blacklevel
        {
            get
            {
                return _blacklevel.value;
            }
            set
            {
                // Re-reads the range on every set; this also overwrites _blacklevel.value with the
                // camera's current raw value before the new one is applied.
                GetBlacklevelRange();
                if (value < _blacklevel.min) value = _blacklevel.min;
                if (value > _blacklevel.max) value = _blacklevel.max;
                _blacklevel.value = value;
                // Black level is written as a raw integer brightness with the second value 0 and
                // auto off, then read back.
                _pgrCamAPI.FlycaptureSetCameraProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_BRIGHTNESS, _blacklevel.value, 0,false);

                // refresh
                int d1;
                bool d2;
                _pgrCamAPI.FlycaptureGetCameraProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_BRIGHTNESS, out _blacklevel.value, out d1,out d2);

                _callbacks.CallAll(cb =>
                                       {
                                           cb.BlacklevelChanged(this);
                                       });
            }
        }

        /// <summary>
        /// Refreshes the cached shutter range and step size from the camera, and notifies listeners
        /// only when something actually moved.
        /// </summary>
        protected void GetExposureRange()
        {
            var oldmax = _exposure.max;
            var oldmin = _exposure.min;
            var oldinc = _exposure.increment;

            FlyCaptureError status;
            bool present;
            status = _pgrCamAPI.FlycaptureGetCameraAbsPropertyRange(
                    FlyCaptureContext, 
                    FlyCaptureProperty.FLYCAPTURE_SHUTTER,
                    out _exposure.bPresent,
                out _exposure.min,
                    out _exposure.max,
                    out IntPtr unitsPointer,
                    out IntPtr unitsAbbrPointer
                );
            // The unit strings are set whatever the query status was.
            _exposure.units = "millseconds";
            _exposure.unitsAbbr = "ms";
            // If either range query fails, the method returns early: the increment is not
            // recomputed and no range notification is sent.
            if (status != FlyCaptureError.FLYCAPTURE_OK)
                return;
            bool onePush,readOut,onOff,auto,manual;
            int min, max;
            // The raw integer range gives the number of register steps that span the absolute
            // range.
            status = _pgrCamAPI.FlycaptureGetCameraPropertyRangeEx(
                FlyCaptureContext,
                FlyCaptureProperty.FLYCAPTURE_SHUTTER,
                out present,
                out onePush,
                out readOut,
                out onOff,
                out auto,
                out manual,
                out min,
                out max);

            // Increment is the absolute span divided by the raw step count, rounded to three
            // decimals after adding 0.0005. Example: 0.01–66.6 ms over raw 1–1000 gives 66.59/999
            // ≈ 0.066657; adding 0.0005 gives 0.067157, which rounds to 0.067.
            if (status != FlyCaptureError.FLYCAPTURE_OK)
                return;

            // increment is not in units so it is a double but must be rounded off because of floating point
            _exposure.increment =(float)Math.Round(((_exposure.max - _exposure.min) / (max - min) + 0.0005), 3);

            // Compared against the values saved at entry, so repeated refreshes with an unchanged
            // range stay silent.
            if (oldmax != _exposure.max || oldmin != _exposure.min || oldinc != _exposure.increment)
                _callbacks.CallAll(cb =>
                                       {
                                           cb.ExposureRangeChanged(this);
                                       });


        }

        /// <summary>
        /// Queries the camera before answering; units is the abbreviation "ms".
        /// </summary>
        public void GetExposureRange(out double min, out double max, out double increment, out string units)
        {
            GetExposureRange();
            min = _exposure.min;
            max = _exposure.max;
            increment = _exposure.increment;
            units = _exposure.unitsAbbr;
        }

        private readonly bool _isFX;
        /// <summary>
        /// Reads the absolute gain range. The status is not checked, and the increment is not
        /// touched here.
        /// </summary>
        protected void GetGainRange()
        {
            _pgrCamAPI.FlycaptureGetCameraAbsPropertyRange(
                         FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN,
                            out _gain.bPresent,
                            out _gain.min, out _gain.max,
                            out IntPtr unitsPointer,
                            out IntPtr unitsAbbrPointer
                        );
            _gain.units = "dB";
            _gain.unitsAbbr = "dB";
            // A minimum below 0.03 becomes 0.03 on FX cameras and 0 otherwise. For example, a
            // reported -2.0 becomes 0 on a non-FX camera, and 0.02 becomes 0.03 on an FX camera.
            if(_gain.min < 0.03) _gain.min = (_isFX? 0.03f : 0);

        }

        /// <summary>
        /// The increment is computed by FindGainIncrement only while it is zero, then reused; the
        /// cached gain value is refreshed from the camera at the end.
        /// </summary>
        public void GetGainRange(out double min, out double max, out double increment, out string units)
        {
            GetGainRange();
            min = _gain.min;
            max = _gain.max;
            units = _gain.unitsAbbr;
            if (_gain.increment == 0)
            {
                _gain.increment = FindGainIncrement();
            }
            increment = _gain.increment;
            _pgrCamAPI.FlycaptureGetCameraAbsProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN, out _gain.value);

        }

        /// <summary>
        /// Sets Gain to 0.5 through the setter, which clamps, writes and notifies listeners. It
        /// reads the raw value there and the raw maximum, then restores the previous gain, which
        /// notifies listeners again. The result is _gain.max divided by (raw max − raw value at
        /// 0.5), rounded the same way as the exposure increment. Example: max 24 dB over 700 raw
        /// steps gives 0.034286, and after adding 0.0005 this rounds to 0.035.
        /// </summary>
        private float FindGainIncrement()
        {
            //this function takes the hit and discovers the gain resolution so it can move in steps.
            //it should be cached (although it can change by firmware updates)
            var oldGain = Gain;
            Gain = 0.5f;
            int gainValue;
            int gainMin;
            int gainMax;
            bool gainTest;
            _pgrCamAPI.FlycaptureGetCameraProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN, out gainValue, out gainMin, out gainTest);

            bool a, b, c, d, e;
            _pgrCamAPI.FlycaptureGetCameraPropertyRangeEx(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN, out gainTest, out a, out b, out c, out d,
                out e, out gainMin, out gainMax);
            Gain = oldGain;
            var range = gainMax - gainValue;
            return (float)Math.Round(_gain.max / range + 0.0005,3);

        }

        /// <summary>
        /// Fills the raw brightness range and the current raw value; the capability flags are read
        /// and discarded.
        /// </summary>
        protected void GetBlacklevelRange()
        {
            bool t1, t2, t3, t4, t5;
            int d1, d2;
            _pgrCamAPI.FlycaptureGetCameraPropertyRangeEx(
                                    FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_BRIGHTNESS,
                                    out _blacklevel.bPresent,
                                    out t1, out t2, out t3, out t4, out t5,
                                    out _blacklevel.min, out _blacklevel.max
                                );
            _pgrCamAPI.FlycaptureGetCameraProperty(FlyCaptureContext, FlyCaptureProperty.FLYCAPTURE_BRIGHTNESS, out _blacklevel.value, out d1,out t5);
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            GetBlacklevelRange();
            min = _blacklevel.min;
            max = _blacklevel.max;
        }

        /// <summary>
        /// A callback that does not implement IEGBChange is passed on as null; the result then
        /// depends on ServerChangeCollection.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            lock (_callbacks)
            {
                return _callbacks.AddCallback(callback as IEGBChange);
            }
        }

        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbacks)
            {
                return _callbacks.RemoveCallback(callback as IEGBChange);
            }
        }

        /// <summary>
        /// Replays all four notifications to a single listener so it can sync with the current
        /// values; listeners that are not IEGBChange are ignored.
        /// </summary>
        public void EventRefresh(IServerChange yourRouter)
        {
            var cb = yourRouter as IEGBChange;

            if (cb == null)
                return;

            cb.BlacklevelChanged(this);
            cb.GainChanged(this);

            cb.ExposureChanged(this);
            cb.ExposureRangeChanged(this);
        }

        /// <summary>
        /// Stores the cached values without querying the camera, so a change made outside the
        /// setters is not reflected.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();

            var exposureStr = PGREGBState.EXPOSURE.ToString();
            state[exposureStr] = _exposure.value;

            var gainStr = PGREGBState.GAIN.ToString();
            state[gainStr] = _gain.value;

            var blacklevelStr = PGREGBState.BLACKLEVEL.ToString();
            state[blacklevelStr] = _blacklevel.value;

            return state;
        }
        /// <summary>
        /// Each property is restored on its own. A missing key or a failed conversion skips only
        /// that property, and every restored value goes through its setter's clamping and
        /// notification.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            try { Exposure = Convert.ToSingle(nodes[PGREGBState.EXPOSURE.ToString()]); }
            catch { }
            try { Gain = Convert.ToSingle(nodes[PGREGBState.GAIN.ToString()]); }
            catch { }
            try { Blacklevel = Convert.ToInt32(nodes[PGREGBState.BLACKLEVEL.ToString()]); }
            catch { }
        }

        #region IPrivilege

        private IPrivilegeDictionary _userPrivilege;
        private IPrivilegeDictionary _appPrivilege;

        /// <summary>
        /// Builds the privilege tables on first use and returns the internal user dictionary
        /// itself.
        /// </summary>
        public IPrivilegeDictionary GetPrivilege()
        {
            MakeUserPrivilege();
            return _userPrivilege;
        }

        public void GetPrivilege(ref IPrivilegeDictionary privilege)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Built once: EGB_PRIVILEGE is granted to Modified and Pro applications and not to Full
        /// ones.
        /// </summary>
        private void MakeAppPrivilege()
        {
            if (_appPrivilege != null)
                return;

            //================= APPLICATION LEVEL PRIVILEGES ==========================
            _appPrivilege = new PrivilegeDictionary
                                {
                                    {
                                        // Camera
                                        PGRPrivileges.EGB_PRIVILEGE.ToString(),
                                        new PrivilegeDictionary
                                            {
                                                {ApplicationTypes.Full.ToString(),        false},
                                                {ApplicationTypes.Modified.ToString(),    true},
                                                {ApplicationTypes.Pro.ToString(),         true}
                                            }
                                    }
                                };
        }

        /// <summary>
        /// Creates one empty sub-dictionary for each application-level key, once.
        /// </summary>
        private void MakeUserPrivilege()
        {
            MakeAppPrivilege();

            if (_userPrivilege == null)
            {
                _userPrivilege = new PrivilegeDictionary();
                foreach (string key in _appPrivilege.Keys)
                    _userPrivilege[key] = new PrivilegeDictionary();
            }
        }

        /// <summary>
        /// Only keys present in the application table are copied from the incoming dictionary;
        /// others are ignored. For each key, the helper's answer for each of the three application
        /// types is published to the trunk under "&lt;type&gt;_&lt;key&gt;", for example
        /// "Pro_EGB_PRIVILEGE". Without a helper, nothing is published.
        /// </summary>
        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            MakeUserPrivilege();
            if (privilege != null)
            {
                foreach (string key in _appPrivilege.Keys)
                    if (privilege.ContainsKey(key))
                    {
                        try{_userPrivilege.Remove(key);}catch{}
                        _userPrivilege[key] = privilege[key];
                        
                    }
            }
            var helper = _pgrCoreLogicTrunk.GetInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString()) as IPrivilegeHelper;
            if (helper != null)
            {
                foreach (string key in _appPrivilege.Keys)
                {
                    var value = helper.IsAuthorized(ApplicationTypes.Full, _appPrivilege[key] as IPrivilegeDictionary, _userPrivilege[key] as IPrivilegeDictionary);
                    (_pgrCoreLogicTrunk as ISupportInterfaceX).AddInterfaceX(ApplicationTypes.Full.ToString() + "_"+ key, value);

                    value = helper.IsAuthorized(ApplicationTypes.Modified, _appPrivilege[key] as IPrivilegeDictionary, _userPrivilege[key] as IPrivilegeDictionary);
                    (_pgrCoreLogicTrunk as ISupportInterfaceX).AddInterfaceX(ApplicationTypes.Modified.ToString() + "_" + key, value);

                    value = helper.IsAuthorized(ApplicationTypes.Pro, _appPrivilege[key] as IPrivilegeDictionary, _userPrivilege[key] as IPrivilegeDictionary);
                    (_pgrCoreLogicTrunk as ISupportInterfaceX).AddInterfaceX(ApplicationTypes.Pro.ToString() + "_" + key, value);
                }
            }

        }

        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            throw new NotImplementedException();
        }

        public bool GetEnabled(string panel)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
