/*
 * Controls camera settings outside the IEGB set: low gain, ADC Vin and Vref, VDETCOM, cooling
 * temperature, a temperature offset, continuous integration, and correction through NUC
 * calibration pack files. Most setters clamp to a fixed range, write through the camera API and
 * raise the matching ITalnezoExControlChange notification. SyncToHardware broadcasts the current
 * state, may load the selected NUC file, and starts a one-second timer that polls the sensor
 * temperature. Loading a NUC file stops and restarts capture around the load, then resyncs the EGB
 * looked up on the trunk. SetState applies persisted values and finishes with SyncToHardware.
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
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Fenreria.Source.TalnezoCamera.Properties;

namespace Fenreria.Source.TalnezoCamera
{
    /// <summary>
    /// Class to manage the properties of and setting properties of the Talnezo's Camera's API that
    /// are not supported by the talnezo class
    /// </summary>
    public class TalnezoExControl :
        SingletonRefObject, ITalnezoExControl, IHardwareSync, ISupportServerChange, IPersistent
    {
        /// <summary>
        /// Listeners notified after each change; filled through AddCallback.
        /// </summary>
        private readonly ServerChangeCollection<ITalnezoExControlChange> _callbackImp;
        private readonly ITalnezoAPI _camAPI;

        /// <summary>
        /// Clamping ranges for the settings, set in the constructor; of these structs only
        /// _tempOffset also holds a current value.
        /// </summary>
        private readonly PropertyIntStruct _adcvin = new PropertyIntStruct();
        private readonly PropertyIntStruct _adcvref = new PropertyIntStruct();
        private readonly PropertyIntStruct _coolingTemp = new PropertyIntStruct();
        private readonly PropertyIntStruct _tempOffset = new PropertyIntStruct();
        private readonly PropertyIntStruct _vdetcom = new PropertyIntStruct();

        /// <summary>
        /// Polling interval for the sensor temperature once SyncToHardware starts the timer.
        /// </summary>
        private static readonly TimeSpan TemperatureTickTime = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Created stopped; started in SyncToHardware and re-armed by UpdateTemperature after each
        /// successful read.
        /// </summary>
        private readonly Timer _temperatureTimer;

        private CorrectionType _correction;
        /// <summary>
        /// True while LoadNUCFile runs the EGB's SyncToHardware, so a nested call back into this
        /// SyncToHardware does not load the file again.
        /// </summary>
        private bool _egbHardSyncCalled;
        /// <summary>
        /// Up to five file names, with the most recently added first.
        /// </summary>
        private IList<string> _nucFileRecentList;
        /// <summary>
        /// Name held when LoadNUCFile last finished; SyncToHardware compares against it to avoid
        /// loading the same file twice.
        /// </summary>
        private string _nucFileLoaded = string.Empty;
        private readonly ICoreLogicTrunk _xenTrunk;

        /// <summary>
        /// Last sensor temperature read, in degrees Celsius, without the user offset.
        /// </summary>
        private int _temperature;

        /// <summary>
        /// When true, LoadNUCFile restores the low-gain flag and cooling temperature that were read
        /// before the load.
        /// </summary>
        public bool KeepSettingsOnNUCLoad { get; set; } = true;
        public string NUCFileName { get; private set; } = "";
        /// <summary>
        /// Offset between Kelvin and Celsius used by ToKelvin and ToCelsius; it is added or
        /// subtracted, not multiplied.
        /// </summary>
        private const int KELVIN_MULTIPLIER = 273;

        public TalnezoExControl(ICoreLogicTrunk trunk)
        {
            Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            _xenTrunk = trunk;
            _camAPI = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_API.ToString()) as ITalnezoAPI;

            _callbackImp = new ServerChangeCollection<ITalnezoExControlChange>();
            _nucFileRecentList = new List<string>();

            _adcvin.min = 0;
            _adcvin.max = 4095;
            _adcvref.min = 0;
            _adcvref.max = 4095;
            _vdetcom.min = 3400;
            _vdetcom.max = 4095;
            // The cooling target range is given in Kelvin and kept in Celsius: 200 K becomes -73
            // and 330 K becomes 57.
            _coolingTemp.min = ToCelsius(200);
            _coolingTemp.max = ToCelsius(330);
            _tempOffset.min = -250;
            _tempOffset.max = 250;
            // Infinite due time and period keep the timer idle until SyncToHardware calls Change.
            _temperatureTimer = new Timer(UpdateTemperature, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        #region IHardwareSync Members

        /// <summary>
        /// Broadcasts the settings read from the camera first, then loads the NUC file if needed,
        /// and finally starts temperature polling.
        /// </summary>
        public void SyncToHardware()
        {
            _callbackImp.CallAll(cb => cb.LowGainChanged(this));
            _callbackImp.CallAll(cb => cb.CoolingTempChanged(this));
            _callbackImp.CallAll(cb => cb.VDETCOMChanged(this));
            _callbackImp.CallAll(cb => cb.ADCVrefChanged(this));
            _callbackImp.CallAll(cb => cb.ADCVinChanged(this));
            _callbackImp.CallAll(cb => cb.ContinuousIntegrationChanged(this));

            // The file is loaded only if it exists, this call is not nested inside LoadNUCFile's
            // EGB sync, and the name differs from the last file loaded.
            if (File.Exists(NUCFileName) && !_egbHardSyncCalled && _nucFileLoaded != NUCFileName)
            {
                LoadNUCFile();
            }

            _callbackImp.CallAll(cb => cb.NUCFileNameChanged(this));
            // A due time of zero makes the first temperature read happen at once, then once per
            // second.
            _temperatureTimer.Change(TimeSpan.Zero, TemperatureTickTime);
        }

        /// <summary>
        /// Timer callback; it stops the timer first so that no further tick runs while the camera
        /// is being read.
        /// </summary>
        private void UpdateTemperature(object state)
        {
            _temperatureTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            // If the API is not initialized the method returns with the timer stopped, so polling
            // stays off until SyncToHardware starts it again.
            if (!_camAPI.IsInitialized) return;
            var oldTemperature = _temperature;
            try
            {
                // The camera reports Kelvin, so 300 is stored as 27; only a successful read
                // re-arms the timer, so after an exception polling also stops.
                _temperature = ToCelsius((int)_camAPI.GetTemperature());
                _temperatureTimer.Change(TemperatureTickTime, TemperatureTickTime);
            }
            catch
            {
                _temperature = oldTemperature;
            }

            // Listeners hear only of real changes, not of every poll.
            if (_temperature != oldTemperature)
                _callbackImp.CallAll(cb => cb.TemperatureChanged(this));
        }

        #endregion IHardwareSync Members

        #region LowGain

        /// <summary>
        /// Read from the camera on every access, not cached.
        /// </summary>
        public bool LowGain { get { return _camAPI.GetLowGain(); } }

        public void SetLowGain(bool onOff)
        {
            _camAPI.SetLowGain(onOff);
            _callbackImp.CallAll(cb => cb.LowGainChanged(this));
        }

        #endregion LowGain

        #region ADCVIN

        public int ADCVin
        {
            get { return _camAPI.GetADCVIN(); }
            set { }
        }

        /// <summary>
        /// Out-of-range values are clamped before the ushort cast: 5000 becomes 4095 and -3 becomes
        /// 0.
        /// </summary>
        public void SetADCVin(int val)
        {
            if (val < _adcvin.min) val = _adcvin.min;
            else if (val > _adcvin.max) val = _adcvin.max;
            _camAPI.SetADCVIN((ushort)val);
            _callbackImp.CallAll(cb => cb.ADCVinChanged(this));
        }

        #endregion ADCVIN

        #region ADCVREF

        public int ADCVref { get { return _camAPI.GetADCVREF(); } }

        /// <summary>
        /// Same clamping as SetADCVin over the same 0 to 4095 range.
        /// </summary>
        public void SetADCVref(int val)
        {
            if (val < _adcvref.min) val = _adcvref.min;
            else if (val > _adcvref.max) val = _adcvref.max;
            _camAPI.SetADCVREF((ushort)val);
            _callbackImp.CallAll(cb => cb.ADCVrefChanged(this));
        }

        #endregion ADCVREF

        #region VDETCOM

        public int VDETCOM
        {
            get { return _camAPI.GetVDETCOM(); }
            // Clamped to 3400 to 4095, so a request of 3000 is sent as 3400.
            set
            {
                if (value < _vdetcom.min) value = _vdetcom.min;
                else if (value > _vdetcom.max) value = _vdetcom.max;
                _camAPI.SetVDETCOM((ushort)value);
                _callbackImp.CallAll(cb => cb.VDETCOMChanged(this));
            }
        }

        #endregion VDETCOM

        #region CoolingTemp

        /// <summary>
        /// The camera holds the set point in Kelvin; it is returned in Celsius.
        /// </summary>
        public int CoolingTemp
        {
            get
            {
                return ToCelsius(_camAPI.GetCoolingTemperature());
            }
        }

        private static int ToKelvin(int celsius)
        {
            return celsius + KELVIN_MULTIPLIER;
        }

        private static int ToCelsius(int kelvin)
        {
            return kelvin - KELVIN_MULTIPLIER;
        }

        /// <summary>
        /// Returns at once; clamping, the Kelvin conversion and the write run on a new thread, so
        /// CoolingTempChanged can arrive after the caller has moved on. A request of 80 is clamped
        /// to 57 and sent as 330.
        /// </summary>
        public void SetCoolingTemp(int temp)
        {
            new Thread(() =>
                       {
                           if (temp < _coolingTemp.min) temp = _coolingTemp.min;
                           else if (temp > _coolingTemp.max) temp = _coolingTemp.max;
                           _camAPI.SetCoolingTemperature((ushort)ToKelvin(temp));
                           _callbackImp.CallAll(cb => cb.CoolingTempChanged(this));
                       }).Start();
        }

        #endregion CoolingTemp

        #region TempOffset

        public int TempOffset
        {
            get { return _tempOffset.value; }
            // The value lives only in this object and is never sent to the camera; it only shifts
            // Temperature. The equality test comes before clamping, so 300 is stored as 250 and
            // notified.
            set
            {
                if (value == _tempOffset.value) return;
                if (value < _tempOffset.min) value = _tempOffset.min;
                if (value > _tempOffset.max) value = _tempOffset.max;
                _tempOffset.value = value;
                _callbackImp.CallAll(cb => cb.TempOffsetChanged(this));
            }
        }

        #endregion TempOffset

        #region Temperature

        public int Temperature
        {
            // Adds the user offset to the last polled reading: a reading of 25 with an offset of
            // -3 gives 22.
            get { return _temperature + _tempOffset.value; }
        }

        #endregion Temperature

        #region Continuous Integration

        /// <summary>
        /// Backed by the API's multiple-readouts setting.
        /// </summary>
        public bool ContinuousIntegration
        {
            get { return _camAPI.GetMultipleReadouts(); }
            set
            {
                _camAPI.SetMultipleReadouts(value);
                _callbackImp.CallAll(cb => cb.ContinuousIntegrationChanged(this));
            }
        }

        #endregion Continuous Integration

        #region Correction

        public CorrectionType Correction
        {
            get { return _correction; }
            // Private so that Correction changes only through SetCorrection or LoadNUCFile;
            // listeners are told only when the value differs.
            private set
            {
                if (_correction == value) return;
                _correction = value;
                _callbackImp.CallAll(cb => cb.CorrectionChanged(this));
            }
        }

        /// <summary>
        /// A request equal to the current mode is ignored. None disables calibration in the camera,
        /// NUCPack needs a file name and loads it, and any other value throws.
        /// </summary>
        public void SetCorrection(CorrectionType correctionType)
        {
            if (correctionType == Correction) return;
            switch (correctionType)
            {
                //none
                case CorrectionType.None:
                    _camAPI.DisableCalibration();
                    break;

                case CorrectionType.NUCPack:
                    if (string.IsNullOrEmpty(NUCFileName)) throw new InvalidOperationException("Two point correction can only be enabled if a NUC file was previously selected.");
                    // LoadNUCFile already sets Correction to NUCPack, so the assignment after the
                    // switch then finds no change.
                    LoadNUCFile();
                    break;

                default:
                    throw new ArgumentOutOfRangeException("correctionType", correctionType, null);
            }
            Correction = correctionType;
        }

        #endregion Correction

        #region calFile

        /// <summary>
        /// Reloads the calibration pack named by NUCFileName: capture is stopped around the load,
        /// the EGB is resynced, and low gain and cooling temperature are optionally restored.
        /// </summary>
        public void LoadNUCFile()
        {
            // An empty name does nothing, not even a change to Correction.
            if (NUCFileName == "" || NUCFileName == string.Empty) return;

            var cam = _xenTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString()) as ITalnezoRawCapture;
            var egb = _xenTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
            // Capture state, low gain and cooling temperature are read before the load so they can
            // be applied again afterwards.
            var capturing = _camAPI.IsCapturing;
            var lowGain = LowGain;
            var temp = CoolingTemp;
            if (capturing) cam.SynchronousStop();
            Thread.Sleep(30);

            try
            {
                _camAPI.LoadCalibrationPack(NUCFileName);
            }
            catch
            {
                // On failure the file name is replaced by a localized resource string and
                // listeners are told; the method then carries on with the restart and resync.
                NUCFileName = Resources.invalidCal;
                _callbackImp.CallAll(cb => cb.NUCFileNameChanged(this));
            }

            if (capturing) cam.SynchronousStart();
            Thread.Sleep(30);
            // The flag is set only for the duration of the EGB sync; see _egbHardSyncCalled.
            _egbHardSyncCalled = true;
            (egb as IHardwareSync).SyncToHardware();
            _egbHardSyncCalled = false;
            if (KeepSettingsOnNUCLoad)
            {
                SetLowGain(lowGain);
                // SetCoolingTemp runs on its own thread, so this restore may finish after the
                // method returns.
                SetCoolingTemp(temp);
            }

            // This is a hack
            // Something was wrong with capture data after a two pt correction image 
            // load.  After looking with a debugger, this seemed to trigger the
            // driver back into the proper state.  If this hack is not in information
            // will not be properly calculated in the talnezo's callback thread.
            var currentExposure = egb.Exposure;
            // With an exposure of 5 the sequence sets 6, then 4, then 5 again, with 20 ms between
            // steps.
            Thread.Sleep(20);
            egb.Exposure = currentExposure + 1;
            Thread.Sleep(20);
            egb.Exposure = currentExposure - 1;
            Thread.Sleep(20);
            egb.Exposure = currentExposure;

            // Recording the loaded name stops SyncToHardware from loading the same file again.
            Correction = CorrectionType.NUCPack;
            _nucFileLoaded = NUCFileName;
            _callbackImp.CallAll(cb => cb.NUCFileLoaded(this));
        }

        /// <summary>
        /// Checks and records a new file name without loading it; loading happens in SyncToHardware
        /// or SetCorrection.
        /// </summary>
        public void SetNUCFileName(string name)
        {
            var serverInterface = _xenTrunk.GetInterfaceX(TalnezoCameraInterfaces.TALNEZO_SERVER_MESSAGE.ToString()) as IServerMessage;
            // A non-empty missing name is rejected only when the server message interface is
            // available; without that interface the name is accepted even though the file does not
            // exist.
            if (!File.Exists(name) && serverInterface != null && name != "" && name != string.Empty)
            {
                // Locking the shared message object keeps another writer that locks it from mixing
                // its fields into this message.
                lock (serverInterface)
                {
                    serverInterface.Caption = "Talnezo Camera Error";
                    serverInterface.Message = "Talnezo camera could not find or access the file: " + name;
                    serverInterface.MessageSender = this;
                    serverInterface.ShowMessage = true;
                }
                // Listeners are notified although the name is unchanged, so they reread the
                // current name.
                _callbackImp.CallAll(cb => cb.NUCFileNameChanged(this));
                return;
            }

            NUCFileName = name;
            // An empty name clears the selection and leaves the recent list alone.
            if (NUCFileName == "" || NUCFileName == string.Empty) return;
            // New names go to the front, and once there are more than five the last one is
            // dropped; a name already in the list keeps its place.
            if (!_nucFileRecentList.Contains(NUCFileName))
            {
                _nucFileRecentList.Insert(0, NUCFileName);
                if (_nucFileRecentList.Count > 5) _nucFileRecentList.RemoveAt(_nucFileRecentList.Count - 1);
                _callbackImp.CallAll(cb => cb.NUCFileRecentListChanged(this));
            }
            _callbackImp.CallAll(cb => cb.NUCFileNameChanged(this));
        }

        /// <summary>
        /// The setter puts the given list object in place and notifies listeners; later
        /// SetNUCFileName calls then edit that list.
        /// </summary>
        public IList<string> NUCFileRecentList { get { return _nucFileRecentList; } set { _nucFileRecentList = value; _callbackImp.CallAll(cb => cb.NUCFileRecentListChanged(this)); } }

        #endregion calFile

        #region Range Accessors

        /// <summary>
        /// The range accessors return the fixed bounds set in the constructor; the cooling
        /// temperature bounds are in Celsius.
        /// </summary>
        public void GetADCVinRange(out int min, out int max)
        {
            min = _adcvin.min;
            max = _adcvin.max;
        }

        public void GetADCVrefRange(out int min, out int max)
        {
            min = _adcvref.min;
            max = _adcvref.max;
        }

        public void GetVDETCOMRange(out int min, out int max)
        {
            min = _vdetcom.min;
            max = _vdetcom.max;
        }

        public void GetCoolingTempRange(out int min, out int max)
        {
            min = _coolingTemp.min;
            max = _coolingTemp.max;
        }

        public void GetTempOffsetRange(out int min, out int max)
        {
            min = _tempOffset.min;
            max = _tempOffset.max;
        }

        #endregion Range Accessors

        #region ISupportServerChange Members

        public bool AddCallback(IServerChange callback)
        {
            // A callback that is not ITalnezoExControlChange is passed on as null.
            return _callbackImp.AddCallback(callback as ITalnezoExControlChange);
        }

        /// <summary>
        /// A callback of another type is passed on as null, as in AddCallback.
        /// </summary>
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as ITalnezoExControlChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Replays every notification to this one callback only, including HorzInvertChanged,
            // which no other method here raises.
            if (!(callback is ITalnezoExControlChange xC)) return;
            xC.LowGainChanged(this);
            xC.ADCVinChanged(this);
            xC.ADCVrefChanged(this);
            xC.VDETCOMChanged(this);
            xC.CoolingTempChanged(this);
            xC.TempOffsetChanged(this);
            xC.TemperatureChanged(this);
            xC.HorzInvertChanged(this);
            xC.ContinuousIntegrationChanged(this);
            xC.CorrectionChanged(this);
            xC.NUCFileNameChanged(this);
            xC.NUCFileRecentListChanged(this);
        }

        #endregion ISupportServerChange Members

        #region IPersistentNode

        /// <summary>
        /// The boolean settings are saved as strings because SetState reads them back with
        /// bool.Parse.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            return new PersistentStateDictionary
                {
                    {TalnezoExControlState.LOW_GAIN.ToString(), LowGain.ToString() },
                    {TalnezoExControlState.ADC_VREF.ToString(), ADCVref },
                    {TalnezoExControlState.COOLING_TEMP.ToString(), CoolingTemp },
                    {TalnezoExControlState.CONT_INTEGRATION.ToString(), ContinuousIntegration.ToString() },
                    {TalnezoExControlState.CORRECTION.ToString(), Correction},
                    {TalnezoExControlState.CAL_FILE_NAME.ToString(), NUCFileName }
                };
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // A null dictionary leaves every setting and the temperature timer unchanged, since
            // SyncToHardware is not reached.
            if (nodes == null)
                return;

            #region Set LG

            // Each entry has its own try block, so a missing key, a wrong type or a failed parse
            // skips only that setting.
            try
            {
                SetLowGain(bool.Parse(nodes[TalnezoExControlState.LOW_GAIN.ToString()] as string));
            }
            catch
            {
            }

            #endregion

            #region Set ADC VREF

            try
            {
                SetADCVref(Convert.ToInt32(nodes[TalnezoExControlState.ADC_VREF.ToString()]));
            }
            catch
            {
            }

            #endregion

            #region Cooling Temperature

            try
            {
                // Runs on another thread, so the cooling write may still be pending when
                // SyncToHardware runs at the end.
                SetCoolingTemp(Convert.ToInt32(nodes[TalnezoExControlState.COOLING_TEMP.ToString()]));
            }
            catch
            {
            }

            #endregion

            #region CONT_INTEGRATION

            try
            {
                ContinuousIntegration =
                    bool.Parse(nodes[TalnezoExControlState.CONT_INTEGRATION.ToString()] as string);
            }
            catch
            {
            }

            #endregion

            #region Two Point Correction

            try
            {
                // Unboxing needs the stored object to be a CorrectionType or its underlying type.
                // NUCPack is applied with the file name held before this call, because the saved
                // name is restored only in the next step; an empty name throws, and that entry is
                // skipped.
                SetCorrection((CorrectionType)nodes[TalnezoExControlState.CORRECTION.ToString()]);
            }
            catch
            {
            }

            #endregion

            #region NUC Pack File Name and Loading

            try
            {
                // SetNUCFileName does not load the file; the SyncToHardware call below loads it if
                // it exists and differs from the last file loaded.
                SetNUCFileName(nodes[TalnezoExControlState.CAL_FILE_NAME.ToString()] as string);
            }
            catch
            {
            }
            #endregion
            SyncToHardware();
        }

        #endregion IPersistentNode
    }
}
