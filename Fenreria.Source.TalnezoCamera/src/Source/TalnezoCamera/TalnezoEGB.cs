/*
 * Exposes exposure, gain and black level of a Talnezo camera through IEGB. It combines the camera
 * API, the extra-control object and the frame-rate interface, each looked up by name on the trunk.
 * Exposure is clamped to a separate range for low-gain and high-gain mode, and those ranges are
 * set only in SyncToHardware from the camera interface. Gain and black level are read back from
 * the extra-control object. Its low-gain and ADC Vin changes arrive through _exRouter and become
 * IEGBChange notifications. Registered callbacks hear of each exposure, gain, range and
 * black-level change made here.
 */
using System;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Talnezo;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Source.TalnezoCamera.Properties;

namespace Fenreria.Source.TalnezoCamera
{
    /// <summary>
    /// Egb for Talnezo uses TalnezoExControl class to control the variables not understood by the
    /// Talnezo API.  Primarily this class uses TalnezoAPI directly.
    /// </summary>
    public class TalnezoEGB : SingletonRefObject, IEGB, IHardwareSync, ISupportServerChange, IPersistent
    {
        private readonly ICoreLogicTrunk _xenTrunk;
        private readonly ITalnezoAPI _talnezoAPI;
        private ITalnezoCam _talnezoCam;
        private readonly IFrameRate _frameRate;
        private readonly ITalnezoExControl _talnezoExControl;
        /// <summary>
        /// Receives extra-control change events once it is registered on the trunk in the
        /// constructor; its two events drive LowGainChange and _exRouter_ADCVinChange.
        /// </summary>
        private readonly TalnezoExControlRouter _exRouter = new TalnezoExControlRouter("TalnezoEGB");

        private readonly ServerChangeCollection<IEGBChange> _callbacks;

        /// <summary>
        /// Exposure limits for high-gain mode and, on the next line, low-gain mode; min and max are
        /// set in SyncToHardware, increment and units in the constructor.
        /// </summary>
        private readonly PropertyDoubleStruct _exposureHG = new PropertyDoubleStruct();
        private readonly PropertyDoubleStruct _exposureLG = new PropertyDoubleStruct();
        private readonly PropertyUintStruct _gain = new PropertyUintStruct();
        /// <summary>
        /// Last integration time sent to or read from the camera: the public Exposure value times
        /// 1000, rounded to a whole number.
        /// </summary>
        private double _exposure;

        /// <summary>
        /// Collaborators are cast with as, so a missing or mismatched interface on the trunk leaves
        /// that field null.
        /// </summary>
        public TalnezoEGB(ICoreLogicTrunk trunk)
        {
            Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            _xenTrunk = trunk;
            _talnezoAPI = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_API.ToString()) as ITalnezoAPI;
            _talnezoExControl = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_EXCONTROL.ToString()) as ITalnezoExControl;
            _frameRate = _xenTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as IFrameRate;

            _exRouter.ADCVinChange += _exRouter_ADCVinChange;
            _exRouter.LowGainChange += LowGainChange;

            _callbacks = new ServerChangeCollection<IEGBChange>();
            _exposureHG.increment = .001;
            _exposureHG.units = "ms";
            _exposureHG.unitsAbbr = "ms";
            _exposureLG.increment = .001;
            _exposureLG.units = "ms";
            _exposureLG.unitsAbbr = "ms";
            _gain.units = "dB";
            _gain.unitsAbbr = "dB";
            // Registering _exRouter with the trunk is what lets the events subscribed above reach
            // this object.
            _xenTrunk.AddCallback(_exRouter);
        }

        void LowGainChange(object sender)
        {
            // To set exposure within new range set to current value.
            Exposure = _exposure / 1000;
            // Both gain and the exposure range follow the low-gain flag, so both notifications are
            // raised after the exposure has been re-clamped.
            _callbacks.CallAll(cb => cb.GainChanged(this));
            _callbacks.CallAll(cb => cb.ExposureRangeChanged(this));
        }

        void _exRouter_ADCVinChange(object sender)
        {
            _callbacks.CallAll(cb => cb.BlacklevelChanged(this));
        }

        #region IEGB Members

        public int Blacklevel
        {
            get { return _talnezoExControl.ADCVin; }
            set { }
        }

        /// <summary>
        /// Exposure is stored as the value times 1000, rounded: setting 2.5 sends 2500 to
        /// SetIntegrationTime and the getter then returns 2.5, and 2.5004 also becomes 2500.
        /// </summary>
        public double Exposure
        {
            get { return _exposure / 1000; }
            set
            {
                // The active range is picked from the current low-gain flag; a value outside it is
                // clamped, so with a max of 10 a request of 12 becomes 10.
                var hgLgStruct = _talnezoExControl.LowGain ? _exposureLG : _exposureHG;
                if (value < hgLgStruct.min) value = hgLgStruct.min;
                if (value > hgLgStruct.max) value = hgLgStruct.max;

                // The frame rate is read before the integration time changes and assigned back
                // afterwards, so the rate in effect before the call is applied again after it.
                var oldFrameRate = _frameRate.FrameRate;
                var milliSeconds = (uint)Math.Round(value * 1000);
                _talnezoAPI.SetIntegrationTime(milliSeconds);
                _exposure = milliSeconds;
                _frameRate.FrameRate = oldFrameRate;

                _callbacks.CallAll(cb => cb.ExposureChanged(this));
            }
        }

        public double Gain
        {
            // Reported as 0 in low-gain mode and 1 otherwise; GetGainRange returns the same number
            // as both min and max.
            get { return _talnezoExControl.LowGain ? 0 : 1; }
            set { }
        }

        public void GetExposureRange(out double min, out double max, out double increment, out string units)
        {
            if (_talnezoExControl.LowGain)
            {
                min = _exposureLG.min;
                max = _exposureLG.max;
                increment = _exposureLG.increment;
                units = _exposureLG.units;
            }
            else
            {
                min = _exposureHG.min;
                max = _exposureHG.max;
                increment = _exposureHG.increment;
                units = _exposureHG.units;
            }
        }

        /// <summary>
        /// Min and max are the same single value, so the range holds only the current gain level.
        /// </summary>
        public void GetGainRange(out double min, out double max, out double increment, out string units)
        {
            min = _talnezoExControl.LowGain ? 0 : 1;
            max = min;
            increment = _gain.increment;
            units = _gain.units;
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            _talnezoExControl.GetADCVinRange(out min, out max);
        }

        #endregion

        #region IHardwareSync Members

        /// <summary>
        /// Reads the current integration time, refreshes both exposure ranges from the camera
        /// interface, notifies range listeners, then lets the extra-control object sync itself.
        /// </summary>
        public void SyncToHardware()
        {
            uint integrationTime = _talnezoAPI.GetIntegrationTime();
   
            // The camera interface is looked up on the first sync only and then reused.
            _talnezoCam ??= _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.XENETH_INTERFACE.ToString()) as ITalnezoCam;
            _exposureLG.min = _talnezoCam.LowGainMin;
            _exposureLG.max = _talnezoCam.LowGainMax;
            _exposureHG.min = _talnezoCam.HighGainMin;
            _exposureHG.max = _talnezoCam.HighGainMax;

            // _exposure takes the raw integration time, so Exposure afterwards returns it divided
            // by 1000.
            _exposure = integrationTime;
            _callbacks.CallAll(cb => cb.ExposureRangeChanged(this));
            (_talnezoExControl as IHardwareSync).SyncToHardware();
        }

        #endregion

        #region ISupportServerChange Members

        /// <summary>
        /// Add the callback to the collection
        /// </summary>
        /// <param name="callback">The callback object</param>
        /// <returns>True if the callback was added, false otherwise</returns>
        public bool AddCallback(IServerChange callback)
        {
            // Adding and removing both lock on the collection; a callback that is not an
            // IEGBChange is rejected with false.
            lock (_callbacks)
            {
                if (!(callback is IEGBChange cb)) return false;
                return _callbacks.AddCallback(cb);
            }
        }

        /// <summary>
        /// Remove the callback to the collection
        /// </summary>
        /// <param name="callback">The callback object</param>
        /// <returns>True if the callback was removed, false otherwise</returns>
        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbacks)
            {
                if (!(callback is IEGBChange cb)) return false;
                return _callbacks.RemoveCallback(cb);
            }
        }

        /// <summary>
        /// Raise all change notifications on the callback
        /// </summary>
        /// <param name="callback">The callback object</param>
        public void EventRefresh(IServerChange callback)
        {
            // Replays all four notifications to just this callback, so it can read every value
            // once without the other listeners being notified.
            if (!(callback is IEGBChange cb)) return;
            cb.BlacklevelChanged(this);
            cb.GainChanged(this);
            cb.ExposureChanged(this);
            cb.ExposureRangeChanged(this);
        }

        #endregion

        #region IPersistent Members / IPersistentNode Members

        /// <summary>
        /// Saves the values as the public getters return them, so the saved exposure uses the same
        /// scale the setter takes.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            return new PersistentStateDictionary
                {
                    {TalnezoEGBState.EXPOSURE.ToString(), Exposure },
                    {TalnezoEGBState.GAIN.ToString(), Gain },
                    {TalnezoEGBState.BLACKLEVEL.ToString(), Blacklevel }
                };
        }

        /// <summary>
        /// Each entry is applied in its own try block, so a missing or unconvertible entry skips
        /// only that setting.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {

            #region Set Gain
            try
            {
                Gain = Convert.ToDouble(nodes[TalnezoEGBState.GAIN.ToString()]);
            }
            catch
            {
            }
            #endregion

            #region Set Exposure
            try
            {
                // Exposure goes through the setter, so the restored value is clamped to the
                // current gain mode's range and sent to the camera.
                Exposure = Convert.ToDouble(nodes[TalnezoEGBState.EXPOSURE.ToString()]);
            }
            catch
            {
            }
            #endregion

            #region Set Blacklevel
            try
            {
                Blacklevel = Convert.ToInt32(nodes[TalnezoEGBState.BLACKLEVEL.ToString()]);
            }
            catch
            {
            }
            #endregion
        }

        #endregion
    }
}
