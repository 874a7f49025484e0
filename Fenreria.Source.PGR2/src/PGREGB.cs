/*
 * Keeps a cached copy of a camera's exposure, gain and black level values and their ranges, backed
 * by the PGR2 camera API taken from the core logic trunk. Setters write to the API, read the
 * applied value back into the cache and then notify registered IEGBChange callbacks. Trigger and
 * frame format events from the trunk lead to UpdateRanges. Exposure, gain and black level change
 * events from the API itself refresh the cached values. Settings persist through GetState and
 * SetState, while the privilege and enabled queries are not supported.
 */
using System;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Source.PGR2.API;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.Events;

namespace Fenreria.Source.PGR2
{
    public class PGREGB : SingletonRefObject, IPGREGB
                         
	{
	    #region Private member variables
        private readonly IPGR2API _pgr2API;
        /// <summary>
        /// Callbacks are stored as IEGBChange, so AddCallback and RemoveCallback cast whatever they
        /// are given to that interface.
        /// </summary>
        private readonly ServerChangeCollection<IEGBChange> _callbacks = new ServerChangeCollection<IEGBChange>();
        private readonly RawDataSourceRouter _formatRouter = new RawDataSourceRouter(nameof(PGREGB));
        private readonly TriggerRouter _triggerRouter = new TriggerRouter(nameof(PGREGB)); 
        /// <summary>
        /// Cached exposure state: min, max and increment come from UpdateRanges, and value from
        /// UpdateRanges, the setter or the API change handler.
        /// </summary>
        private readonly PropertyFloatStruct _exposure = new PropertyFloatStruct();
        private readonly PropertyFloatStruct _gain = new PropertyFloatStruct();
        private readonly PropertyIntStruct _blackLevel = new PropertyIntStruct();

        #endregion

	    /// <summary>
		/// Creates the exposure, gain and black level control object.
		/// </summary>
		/// <param name="coreLogicTrunk">The PGR Core Logic trunk</param>
		public PGREGB(ICoreLogicTrunk coreLogicTrunk)
		{
            // The API is looked up by the PGR_CAMERA_API name; a missing or wrongly typed
            // interface yields null and construction stops with ArgumentNullException.
            _pgr2API = coreLogicTrunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGR2API;
            if (_pgr2API == null)
            {
                throw new ArgumentNullException(nameof(IPGR2API));
            }

            // Trigger and frame format changes can alter the allowed exposure range, so each one
            // reruns UpdateRanges through ChangeRouter.
            _formatRouter.FrameFormatChange += ChangeRouter;
            _triggerRouter.TriggerInChange += ChangeRouter;
            _triggerRouter.TriggerOutChange += ChangeRouter;
            // Ranges are filled in before the routers are registered, so the cache holds real
            // limits from the start.
            UpdateRanges();

            if (!coreLogicTrunk.AddCallback(_triggerRouter))
            {
                throw new InvalidOperationException("EGB control object is unable to register for events affecting exposure range changes");
            }

            if (!coreLogicTrunk.AddCallback(_formatRouter))
            {
                throw new InvalidOperationException("EGB control object is unable to register for events affecting exposure range changes");
            }

            // These three models get a fixed starting exposure written straight to the API; the
            // cache picks it up in the final UpdateRanges call.
            if (_pgr2API.IsSP300 || _pgr2API.IsSP920 || _pgr2API.IsSP920s)
            {
                _pgr2API.Exposure = 133.33;
            }

            // Each handler on this router re-reads the matching value from the API before
            // notifying subscribers.
            var ourRouter = new EGBRouter(nameof(PGREGB));
            //Wire up the EGB interface so external changes are handled
            ourRouter.ExposureRangeChange += _ =>
            {
                UpdateRanges();
                _callbacks.CallAll(cb => cb.ExposureRangeChanged(this));
            };
            ourRouter.ExposureChange += _ =>
            {
                // Going through the setter writes the same value back to the API and raises
                // ExposureChanged itself, before the explicit call below raises it again.
                Exposure = _pgr2API.Exposure; 
                _callbacks.CallAll(cb => cb.ExposureChanged(this));
            };
            ourRouter.GainChange += _ =>
            {
                Gain = _pgr2API.Gain;
                _callbacks.CallAll(cb => cb.GainChanged(this));
            };
            ourRouter.BlacklevelChange += _ =>
            {
                Blacklevel = _pgr2API.Blacklevel;
                _callbacks.CallAll(cb => cb.BlacklevelChanged(this));
            };

            // After registration the API is asked to refresh both routers, and the ranges are read
            // again so the cache matches the camera once all wiring is in place.
            _pgr2API.AddCallback(ourRouter);
            _pgr2API.EventRefresh(ourRouter);
            _pgr2API.EventRefresh(_triggerRouter);
            UpdateRanges();
		}

        /// <summary>
        /// Shared handler for the trigger and format events; the sender is not used.
        /// </summary>
        private void ChangeRouter(object sender)
        {
            UpdateRanges();
        }

        /// <summary>
        /// Static, so one lock is shared by every PGREGB instance; it guards only the write to the
        /// API, not the read-back or the notification that follow.
        /// </summary>
        private static readonly System.Threading.Mutex ExposureMutex = new System.Threading.Mutex();
        public double Exposure
        {
            get { return _exposure.value; }
            set
            {
                ExposureMutex.WaitOne();
                try
                {
                    _pgr2API.Exposure = value;
                }
                finally
                {
                    ExposureMutex.ReleaseMutex();
                }
                // The cache takes what the API reports after the write rather than the requested
                // value, narrowed to float.
                _exposure.value = (float) _pgr2API.Exposure; 
                _callbacks.CallAll(cb => cb.ExposureChanged(this));
            }
        }

        public void UpdateRanges()
        {
            // Units are written straight into the exposure cache; min, max and increment go to
            // locals first so they can be compared with the old cached values.
            _pgr2API.GetExposureRange(out var iMin, out var iMax, out var iIncrement, out _exposure.units);
            const double tolerance = 0.001;
            // A range counts as changed only when a bound or the increment moves by more than
            // 0.001, e.g. a cached max of 100.0 against a new 100.0005 differs by 0.0005 and
            // raises no event.
            var changeRange = Math.Abs(iMax - _exposure.max) > tolerance || Math.Abs(iMin - _exposure.min) > tolerance || Math.Abs(iIncrement - _exposure.increment) > tolerance;
            _exposure.min = (float)iMin;
            _exposure.max = (float)iMax;
            _exposure.increment = (float)iIncrement;
            // The current exposure is refreshed on every call, even when the range is unchanged.
            _exposure.value = (float) _pgr2API.Exposure;

            // Only the exposure range raises a range event; gain and black level ranges are
            // updated silently.
            if (changeRange)
                _callbacks.CallAll(cb => cb.ExposureRangeChanged(this));

            _pgr2API.GetGainRange(out iMin, out iMax, out iIncrement, out _gain.units);
            // Negative gain minimums are clamped to zero, e.g. a reported -3 becomes 0, while the
            // maximum is kept as reported.
            iMin = Math.Max(iMin, 0);
            _gain.min = (float)iMin;
            _gain.max = (float)iMax;
            _gain.increment = (float)iIncrement;

            // Black level limits are written directly into the cache; the current black level
            // value is not refreshed here.
            _pgr2API.GetBlacklevelRange(out _blackLevel.min, out _blackLevel.max);
        }

        /// <summary>
        /// Returns the values cached by the last UpdateRanges without calling the API.
        /// </summary>
        public void GetExposureRange(out double min, out double max, out double incr, out string units)
        {
            min = _exposure.min;
            max = _exposure.max;
            incr = _exposure.increment;
            units = _exposure.units;
        }

	    /// <summary>
	    /// Same pattern as ExposureMutex: static and held only around the API write.
	    /// </summary>
	    private static readonly System.Threading.Mutex gainMutex = new System.Threading.Mutex();
        public double Gain
        {
            get { return _gain.value; }
            set
            {
                gainMutex.WaitOne();
                try
                {
                    _pgr2API.Gain = value;
                }
                finally
                {
                    gainMutex.ReleaseMutex();
                }
                _gain.value = (float)_pgr2API.Gain;
                _callbacks.CallAll(cb => cb.GainChanged(this));
            }
        }

        public void GetGainRange(out double min, out double max, out double incr, out string units)
        {
            min = _gain.min;
            max = _gain.max;
            incr = _gain.increment;
            units = _gain.units;
        }

	    private static readonly System.Threading.Mutex blacklevelMutex = new System.Threading.Mutex();
        public int Blacklevel
        {
            get { return _blackLevel.value; }
            set
            {
                blacklevelMutex.WaitOne();
                try
                {
                    _pgr2API.Blacklevel = value;
                }
                finally
                {
                    blacklevelMutex.ReleaseMutex();
                }
                // Black level is an integer, so the read-back needs no narrowing.
                _blackLevel.value = _pgr2API.Blacklevel;
                _callbacks.CallAll(cb => cb.BlacklevelChanged(this));
            }
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            min = _blackLevel.min;
            max = _blackLevel.max;
        }

        /// <summary>
        /// A callback that is not an IEGBChange reaches the collection as null.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IEGBChange);
        }
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IEGBChange);
        }
        /// <summary>
        /// Replays the current state to one callback in the order black level, gain, exposure,
        /// range; any other callback type is ignored.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as IEGBChange)?.BlacklevelChanged(this);
            (callback as IEGBChange)?.GainChanged(this);
            (callback as IEGBChange)?.ExposureChanged(this);
            (callback as IEGBChange)?.ExposureRangeChanged(this);
        }

        /// <summary>
        /// Exposure and gain come from the cache, while black level is read live from the API.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var persistent = new PersistentStateDictionary();

            persistent[PGREGBState.EXPOSURE.ToString()] = Exposure;
            persistent[PGREGBState.GAIN.ToString()] = Gain;
            persistent[PGREGBState.BLACKLEVEL.ToString()] = _pgr2API.Blacklevel;
            return persistent;
        }

        /// <summary>
        /// Each setting is restored independently: if reading or converting one value throws, that
        /// setting is left as it was and the others still apply. Exposure and gain pass through
        /// float before reaching the double setters, and each setter updates the camera and
        /// notifies subscribers.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                Exposure = Convert.ToSingle(nodes[PGREGBState.EXPOSURE.ToString()]);
            }
            catch
            {
                //ignored
            }

            try
            {
                Gain = Convert.ToSingle(nodes[PGREGBState.GAIN.ToString()]);
            }
            catch
            {
                //ignored
            }

            try
            {
                Blacklevel = Convert.ToInt32(nodes[PGREGBState.BLACKLEVEL.ToString()]);
            }
            catch
            {
                //ignored
            }
        }

        /// <summary>
        /// This and the other privilege and enabled queries below always throw
        /// NotSupportedException.
        /// </summary>
        public IPrivilegeDictionary GetPrivilege()
        {
            throw new NotSupportedException();
        }

        public void GetPrivilege(ref IPrivilegeDictionary privileges)
        {
            throw new NotSupportedException();
        }

        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            throw new NotSupportedException();
        }

        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            throw new NotSupportedException();
        }

        public bool GetEnabled(string panel)
        {
            throw new NotSupportedException();
        }
    }
}
