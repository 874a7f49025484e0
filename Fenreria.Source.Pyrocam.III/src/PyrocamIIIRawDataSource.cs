using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.Pyrocam.III;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.Source.Pyrocam.III.API;
using Fenreria.Source.Pyrocam.III.Properties;
using Fenreria.TreePattern.Interfaces;
using Timer = System.Threading.Timer;

namespace Fenreria.Source.Pyrocam.III
{
    public class PyrocamIIIRawDataSource : RawDataSourceBase, IEGB, IPyrocamIIIRawDataSource, IRawCapture, IFrameRate, ISupportGetInterfaceX, IPrivilege, IPersistent
    {
        #region Fields

        private readonly IPyrocamIIIAPI _pyrocamIIIAPI;
        private DeviceChangeRouter _deviceChangeRouter;
        private IPyrocamFactory _factoryStruct = new PyrocamFactory();
        private IPyrocamConsole _consoleStruct = new PyrocamConsole();
        private RawFrame _rawFrameFormat;
        private IPersistentStateDictionary _saveCameraState;
        private bool _running;
        private uint _sequenceId;
        private DateTime _baseTime;

        private PyrocamConsoleStructTriggerMethod _triggerMethod;

        private PyrocamConsoleStructChopRate _chopRate;
        private Timer _chopSyncTimer;
        private double _exposure;

        private bool _pulseLockin;

        private double _gain;

        private bool _badPixCorrection;

        private bool _gainCorrection;

        protected ServerChangeCollection<IEGBChange> _egbCallbacks = new ServerChangeCollection<IEGBChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Source.Pyrocam.III\PyrocamIIIRawDataSource.cs");
        protected ServerChangeCollection<IPyrocamIIICalibrateChange> _calibrateCallbacks = new ServerChangeCollection<IPyrocamIIICalibrateChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Source.Pyrocam.III\PyrocamIIIRawDataSource.cs");
        private readonly ServerChangeCollection<IRawDataSourceChange> _rawDataSourceCallbacks = new ServerChangeCollection<IRawDataSourceChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Source.Pyrocam.III\PyrocamIIIRawDataSource.cs");
        private readonly ServerChangeCollection<ITriggerRateChange> _triggerRateCallbacks = new ServerChangeCollection<ITriggerRateChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Source.Pyrocam.III\PyrocamIIIRawDataSource.cs");
        private readonly ServerChangeCollection<IFrameRateChange> _frameRateCallbacks = new ServerChangeCollection<IFrameRateChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Source.Pyrocam.III\PyrocamIIIRawDataSource.cs");
        private readonly ServerChangeCollection<ITriggerMethodChange> _triggerMethodCallbacks = new ServerChangeCollection<ITriggerMethodChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Source.Pyrocam.III\PyrocamIIIRawDataSource.cs");
        private readonly ServerChangeCollection<IChopperChange> _chopperCallbacks = new ServerChangeCollection<IChopperChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Source.Pyrocam.III\PyrocamIIIRawDataSource.cs");
        private readonly ServerChangeCollection<IPulsedChange> _pulsedCallbackImp = new ServerChangeCollection<IPulsedChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Source.Pyrocam.III\PyrocamIIIRawDataSource.cs");
        private readonly ServerChangeCollection<IBadPixelCorrectionChange> _badPixelCorrectionCallbacks = new ServerChangeCollection<IBadPixelCorrectionChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Source.Pyrocam.III\PyrocamIIIRawDataSource.cs");
        private readonly ServerChangeCollection<IGainCorrectionChange> _gainCorrectionCallbacks = new ServerChangeCollection<IGainCorrectionChange>(@"C:\agentvm\_work\141\s\BeamGage\Source\Fenreria.Source.Pyrocam.III\PyrocamIIIRawDataSource.cs");
        private readonly HiPerfTimer _hiPerfTimerObj = new HiPerfTimer();
        private readonly ManualResetEvent _calibrateEvent = new ManualResetEvent(true);
        private readonly ManualResetEvent _readFromCameraEvent = new ManualResetEvent(true);
        private double _triggerRate;
        private Timer _triggerRateTimer;
        private bool _disposed;
        private bool _disposing;

        #endregion

        public PyrocamIIIRawDataSource(ICoreLogicTrunk trunk)
            : base(trunk)
        {
            Resources.Culture  = SPGlobalization.GetGlobalization().GetCulture;
            _dsTrunk.AddInterfaceX(DataSourceInterfaces.NotUsed.ToString(), this);
            _dsTrunk.AddInterfaceX(RawDataSourceInterfaces.EGB.ToString(), this);
            _dsTrunk.AddInterfaceX(RawDataSourceInterfaces.ICameraSupportsTriggerMethod.ToString(), this);

            _pyrocamIIIAPI = _dsTrunk.GetInterfaceX(PyrocamIIIInterfaces.PYROCAM_III_API.ToString()) as IPyrocamIIIAPI;
            if (_pyrocamIIIAPI == null)
                throw new ArgumentNullException("Pyrocam III API");

            _rawFrameFormat = new RawFrame(124, 124, DataEncoding.L16_14, 1, 1, BinType.None, 1024);
            _isOnline = false;
            trunk.AddInterfaceX(RawDataSourceInterfaces.ICameraSupportsPowerMeter.ToString(), this);
        }

        #region ICamera

        public override bool Connect(string serialNumber)
        {
            IList<IPyrocamFactory> devices = _pyrocamIIIAPI.EnumerateCameras();

            foreach (IPyrocamFactory factribe in devices)
            {
                // The camera is opened only when its serial number matches. The first matching
                // device that opens successfully wins.
                if (factribe.SerialNumber == serialNumber && _pyrocamIIIAPI.OpenCamera(factribe.Index))
                {
                    _isOnline = true;
                    _factoryStruct = factribe;

                    _consoleStruct = _pyrocamIIIAPI.ConsoleStruct;
                    _triggerMethod = _consoleStruct.TriggerMethod;
                    // This goes through the property, so the device is written to and chopper
                    // listeners are notified during connect.
                    ChopRate = _consoleStruct.ChopRate;
                    _exposure = _consoleStruct.ExposureTime;
                    _pulseLockin = _consoleStruct.PulseLockin;
                    // Video trigger level 0 means off. Otherwise the stored level is the device
                    // threshold plus one.
                    _videoTriggerLevel = _consoleStruct.VideoTrigger ? _consoleStruct.VideoTriggerThreshold + 1 : 0;
                    _gain = _pyrocamIIIAPI.Gain;

                    _rawFrameFormat = new RawFrame(124, 124, DataEncoding.L16_14, 1, 1, BinType.None, 1024);
                    // Both correction settings are turned on exactly when the device reports a
                    // valid calibration frame of that kind, in non-chopper mode.
                    SetBadPixCorrection((_consoleStruct.Status & PyrocamConsoleStructStatusFlags.BAD_PIX_VALID) != 0);
                    SetGainCorrection((_consoleStruct.Status & PyrocamConsoleStructStatusFlags.GAIN_VALID) != 0);
                    SetFrameFormatByName("124x124x14");
                    TimerCallback triggerRateCallback = TriggerRateTimerCallback;
                    // Polls the pulse period every 200 ms, starting 1 s after connect. Disconnect
                    // and Dispose dispose this timer.
                    _triggerRateTimer = new Timer(triggerRateCallback, null, 1000, 200);
                    _deviceChangeRouter = new DeviceChangeRouter("PyrocamIIIRawDataSource"); 
                    _deviceChangeRouter.DeviceArrive += OnDeviceArrived;
                    _deviceChangeRouter.DeviceRemove += OnDeviceRemoved;
                    // If listener registration fails, an exception is thrown even though the
                    // camera is already open and _isOnline is true.
                    if (!_pyrocamIIIAPI.AddCallback(_deviceChangeRouter))
                    {
                        throw new InvalidOperationException("PyrocamIIIRawDataSource is unable to register for DeviceChange events");
                    }
                    return true;
                }
            }
            return false;
        }

        public override void Disconnect()
        {
            _isOnline = false;
            _running = false;
             // Throws a NullReferenceException if Connect never succeeded, because the timer is
             // only created there.
             _triggerRateTimer.Dispose();
            try
            {
                _pyrocamIIIAPI.Stop();
            }
            catch{}

            try
            {
                _pyrocamIIIAPI.CloseCamera();
            }
            catch { }

         }


        public override IList<string> GetSupportedFrameFormats()
        {
            return new List<string> { _rawFrameFormat.ToString() };
        }


        public override bool SetFrameFormatByName(string strFormatName)
        {
            _rawDataSourceCallbacks.CallAll(delegate(IRawDataSourceChange cb) { cb.FrameFormatPreChanged(this); });
            _rawDataSourceCallbacks.CallAll(delegate(IRawDataSourceChange cb) { cb.FrameFormatChanged(this); });
            _rawDataSourceCallbacks.CallAll(delegate(IRawDataSourceChange cb) { cb.FrameFormatPostChanged(this); });
            return true;
        }

        public override IRawFrameFormat CurrentFrameFormat
        {
            get { return (_rawFrameFormat); }
        }

        public override string CurrentFrameFormatName
        {
            get { return (_rawFrameFormat.ToString()); }
        }

        public override IDSInfo DataSourceInfo
        {
            get { return new DataSourceInfo(Environment.MachineName, Fenreria.Shared.ReservedDataSourceNames.PYROCAM_IIIHR_MODEL_NAME, _factoryStruct.SerialNumber.ToString(), "Fenreria.Source.Pyrocam.III.dll", Fenreria.Shared.ReservedDataSourceNames.PYROCAM_IIIHR_MODEL_NAME); }
        }

        public override int VideoTriggerLevel
        {
            set
            {
                base.VideoTriggerLevel = value;
                if (_videoTriggerLevel == 0)
                    _pyrocamIIIAPI.VideoTrigger = false;
                else
                {
                    // In CW Chop mode, you can have a threshold of 1, 2 or 4.  So a user selection of 1, 2, or 3 maps to 4, 3 and 2.
                    // In non-CW Chop modes, you can have a threshold of 1,2,3, or 4.  So a user selection of 1, 2, 3, or 4 maps to 5, 4, 3, and 2.
                    _pyrocamIIIAPI.VideoTriggerThreshold = _consoleStruct.TriggerMethod == PyrocamConsoleStructTriggerMethod.CHOPPER ? 4 - _videoTriggerLevel : 5 - _videoTriggerLevel;
                    _pyrocamIIIAPI.VideoTrigger = true;
                }
            }
        }

        /// <summary>
        /// A device has arrived, see if it is the camera we are connected to and we are not already connected, and if so, re-connect.
        /// </summary>
        /// <param name="serialNumber"></param>
        void OnDeviceArrived(string serialNumber)
        {
            if (_isOnline)
                return;

            // The flag is set before Connect, so a second arrival event during reconnect returns
            // early, and then takes Connect's result, so after a failed reconnect the next arrival
            // tries again.
            _isOnline = true;
            _isOnline = Connect(_factoryStruct.SerialNumber);
            // Settings saved at removal are reapplied after reconnecting. SetState tolerates
            // missing or mistyped entries.
            SetState(_saveCameraState);

            _rawDataSourceCallbacks.CallAll(delegate(IRawDataSourceChange cb) { cb.CameraOnlineChanged(this); });
        }

        /// <summary>
        /// A device has been removed, see if it's the one we are connected to, and if so, disconnect.
        /// </summary>
        /// <param name="serialNumber"></param>
        void OnDeviceRemoved(string serialNumber)
        {
            if (!_isOnline)
                return;

            Disconnect();
            // State is captured after Disconnect. It is read from the cached fields, not from the
            // device.
            _saveCameraState = GetState();
            _rawDataSourceCallbacks.CallAll(delegate(IRawDataSourceChange cb) { cb.CameraOnlineChanged(this); });
        }
        #endregion

        #region IEGB

        /// <summary>
        /// Calibrate Camera 
        /// </summary>
        /// <returns>True if success</returns>
        public override bool CalibrateCamera()
        {
            // Order matters. New reads are blocked first, then the method waits for any read
            // already running to finish. Swapping these two steps lets a read slip in between.
            _calibrateEvent.Reset();   
            _readFromCameraEvent.WaitOne();

            bool wasRunning = _running;
            uint sequenceId = 0;
            if (wasRunning)
            {
                Stop();
                // A short pause after Stop lets the device settle before calibration begins.
                Thread.Sleep(10);
                // The sequence ID is kept because Start resets it to zero. Putting it back
                // afterwards keeps frame numbering continuous across calibration.
                sequenceId = _sequenceId;
            }

            _pyrocamIIIAPI.Calibrate = true;
            // Polls every 100 ms until the device clears its immediate-calibration flag. There is
            // no timeout, so this waits for as long as the flag stays set.
            do
            {
                Thread.Sleep(100);
            } while (((_pyrocamIIIAPI.Status & PyrocamConsoleStructStatusFlags.IMMEDIATE_CAL_ON) != 0));

            _calibrateCallbacks.CallAll(delegate(IPyrocamIIICalibrateChange cb) { cb.CalibrateChanged(this); });
            // The lock-in period is refreshed only in continuous trigger mode.
            if (_triggerMethod == PyrocamConsoleStructTriggerMethod.CONTINUOUS)
            {
                _consoleStruct.PulseLockinPeriod = _pyrocamIIIAPI.PulseLockinPeriod;
                _pulsedCallbackImp.CallAll(delegate(IPulsedChange cb) { cb.LockinPeriodChanged(this); });
            }
            if (wasRunning)
            {
                Start();
                // Must come after Start, which zeroes _sequenceId.
                _sequenceId = sequenceId;
            }

            // Releases any Read calls that are blocked waiting for calibration to end.
            _calibrateEvent.Set();
            return true;
        }

        /// <summary>
        /// See if we are licensed
        /// </summary>
        /// <param name="applicationType"></param>
        /// <returns>True if we are allowed to run at the app version indicated</returns>
        public override bool IsLicensed(EvsaLix.Application.ApplicationTypes applicationType)
        {
            // If this string is present we are in demo mode.
            bool demoCheck = _factoryStruct.Licenses.BeamGageLicense == 'D';
            // When an expired demo is found, the demo flag is cleared and written back to the
            // device before access is refused.
            if (demoCheck && !ValidateDemoDate)
            {
                // The demo timer has timed out. We need to make sure that cameras with
                // licenses installed do not say they are in demo, so this forces that.
                _factoryStruct.Demo = false;
                _pyrocamIIIAPI.WriteFactoryStruct(_factoryStruct.FactoryStruct);
                return false;
            }

            // Only the first licence character is tested here. A 'D' is handled separately above
            // as demo mode.
            bool studio = LicenseChars[0] == 'M';
            bool portable = LicenseChars[0] == 'S';
            bool personal = LicenseChars[0] == 'P';
            bool enterprise = LicenseChars[0] == 'E';


            // For the Studio application, every licence except 'M' is accepted. For Portable, only
            // demo, 'P' or 'E' are accepted. Any other application type is refused.
            switch (applicationType)
            {
                case EvsaLix.Application.ApplicationTypes.Studio:
                    return ((demoCheck || portable || personal || enterprise));
                case EvsaLix.Application.ApplicationTypes.Portable:
                    return (demoCheck || personal || enterprise);
                default:
                    return false; 
            }
        }

        /// <summary>
        /// The license string that we use for testing
        /// </summary>
        /// <returns></returns>
        public override string LicenseString
        {
            get 
            {
                var mycode = "PyrocamIII" + _factoryStruct.SerialNumber;
                return mycode;
            }
        }

        /// <summary>
        /// Give the camera N months demo.
        /// </summary>
        /// <param name="endDate">Date demo license Expires</param>
        /// <param name="userMessage">Output string to indicate status</param>
        /// <returns>True if OK</returns>
        public override bool LicenseThisDataSource(DateTime endDate, out string userMessage)
        {
            PyrocamIIILicenses licences = _factoryStruct.Licenses;
            // The demo license.
            licences.BeamGageLicense = 'D';
            DateTime date = DateTime.Now;
            // Months are encoded as a single character. Months 1 to 9 map to '1' to '9', and
            // months 10 to 12 map to 'B' to 'D' (65 + month - 9). Example: October, month 10,
            // gives 'B'.
            if (date.Month > 9)
                licences.DemoStartMonth = (char)(65 + date.Month - 9);
            else
                licences.DemoStartMonth = (char)(48 + date.Month);
            // The year is stored as an offset from 2010, using the same digit-then-letter scheme.
            // Example: 2023 is offset 13, which gives 'E'.
            if ((date.Year - 2010) > 9)
                licences.DemoStartYear = (char)(65 + ((date.Year - 2010) - 9));
            else
                licences.DemoStartYear = (char)(48 + (date.Year - 2010));
            // The demo length is the whole-month difference between the end date and now, ignoring
            // days. Example: from March 2024 to June 2024 gives 3, which is stored as '3'.
            int months = ((endDate.Year * 12) + endDate.Month) - ((date.Year * 12) + date.Month);
            if (months > 9)
                licences.DemoMonths = (char)(65 + (months - 9));
            else
                licences.DemoMonths = (char)(48 + months);
            _factoryStruct.Licenses = licences;
            if (_pyrocamIIIAPI.WriteFactoryStruct(_factoryStruct.FactoryStruct))
            {
                userMessage = Resources.licenseLicensedSuccessA + "  " + Resources.licenseLicensedSuccessB;
                return true;
            }
            userMessage = Resources.licenseWriteError;
            return false;
        }

        /// <summary>
        /// Give it what it needs to run the named BeamGage app
        /// </summary>
        /// <param name="applicationTypes"></param>
        /// <param name="userMessage">Check this for success or fail</param>
        /// <returns></returns>
        public override bool LicenseThisDataSource(List<EvsaLix.Application.ApplicationTypes> applicationTypes, out string userMessage)
        {

            PyrocamIIILicenses licences = _factoryStruct.Licenses;

            // Only the first requested application type is used. An empty list throws. Any type
            // other than Studio or Portable leaves the licence character unchanged but still
            // writes it.
            switch (applicationTypes[0])
            {
                case EvsaLix.Application.ApplicationTypes.Studio:
                    licences.BeamGageLicense = 'S';
                break;
                case EvsaLix.Application.ApplicationTypes.Portable:
                    licences.BeamGageLicense = 'P';
                break;
            }
            _factoryStruct.Licenses = licences;
            // The success message is set before the write and replaced only if the write fails.
            userMessage = Resources.licenseLicensedSuccessA + "  " + Resources.licenseLicensedSuccessB;
            if (_pyrocamIIIAPI.WriteFactoryStruct(_factoryStruct.FactoryStruct))
                return true;
            userMessage = Resources.licenseWriteError;
            return false;
        }
        #endregion

        #region IPyrocamIIIRawDataSource2
        /// <summary>
        /// Returns the firmware version for this data source.
        /// </summary>
        public string FirmwareVersion
        {
            get { return _consoleStruct.FirmwareRevision; }
        }

        /// <summary>
        /// Returns the current console status excluding the freeze, tec_pwr, on_video_trigger_wait and cal_done
        /// flags.
        /// </summary>
        public PyrocamConsoleStructStatusFlags Status
        {
            get
            {
                // While streaming, the cached status is refreshed from each frame by Read.
                // Otherwise it is queried directly from the device.
                if (!_running)
                    _consoleStruct.Status = _pyrocamIIIAPI.Status;
                return _consoleStruct.Status;
            }
        }

        /// <summary>
        /// Returns the console's current capture mode.
        /// </summary>
        public PyrocamConsoleStructCaptureMode Mode
        {
            get
            {
                if (!_running)
                    _consoleStruct.Mode = _pyrocamIIIAPI.Mode;
                return _consoleStruct.Mode;
            }
        }

        /// <summary>
        /// Call it every second or so.
        /// </summary>
        /// <param name="state"></param>
        public void ChopSyncTimerCallback(object state) //Interoperability rules limit the type of the delegate which is executed by the timer helper thread so the compiler knows it takes (object state).
        {
            // Like the trigger rate timer's, a callback that fires once Dispose has started leaves
            // the closed device alone.
            if (_disposing)
                return;

            // Chop sync counts as achieved once none of the freeze, TEC power or
            // external-trigger-wait flags are set. The timer then stops itself after one
            // notification.
            if ((_pyrocamIIIAPI.Status & (PyrocamConsoleStructStatusFlags.FREEZE | PyrocamConsoleStructStatusFlags.TEC_POWER | PyrocamConsoleStructStatusFlags.EXTERN_TRIG_WAIT)) == 0)
            {
                _chopSyncTimer.Dispose();
                _chopperCallbacks.CallAll(delegate(IChopperChange cb) { cb.ChopSyncChanged(this); });
            }
        }

        /// <summary>
        /// Sets/Gets the console trigger method.
        /// </summary>
        public PyrocamConsoleStructTriggerMethod TriggerMethod
        {
            get { return _triggerMethod; }
            set
            {
                if (value == _triggerMethod)
                    return;
                // Changing the trigger method requires capture to be stopped and then restarted,
                // keeping the sequence ID, as in CalibrateCamera.
                bool wasRunning = _running;
                uint sequenceId = 0;
                if (wasRunning)
                {
                    Stop();
                    Thread.Sleep(10);
                    sequenceId = _sequenceId;
                }

                _triggerMethod = value;
                _rawFrameFormat = new RawFrame(124, 124, DataEncoding.L16_14, 1, 1, BinType.None, 1024);
                // Calibration frames are broken out by trigger mode.  Just sending the frame format changed event will cause the save/calibrate menu items
                // to regenerate themselves.
                _rawDataSourceCallbacks.CallAll(delegate(IRawDataSourceChange cb) { cb.FrameFormatChanged(this); });
                _pyrocamIIIAPI.TriggerMethod = _triggerMethod;
                if (_triggerMethod == PyrocamConsoleStructTriggerMethod.CHOPPER)
                {
                    TimerCallback chopSyncTimerCallback = ChopSyncTimerCallback;
                    // Polls every second until ChopSyncTimerCallback sees chop sync and disposes
                    // the timer, or the source is disposed.
                    _chopSyncTimer = new Timer(chopSyncTimerCallback, null, 1000, 1000);
                }

                _triggerMethodCallbacks.CallAll(delegate(ITriggerMethodChange cb) { cb.TriggerMethodChanged(this); });
                if (!wasRunning)
                    return;

                Start();
                _sequenceId = sequenceId;
            }
        }

        /// <summary>
        /// Sets/Gets the mechanical chopper wheel trigger frame rate.
        /// </summary>
        public PyrocamConsoleStructChopRate ChopRate
        {
            get { return _chopRate; }
            set
            {
                _chopRate = value;
                _pyrocamIIIAPI.ChopRate = ChopRate;
                _chopperCallbacks.CallAll(delegate(IChopperChange cb) { cb.ChopRateChanged(this); });
            }
        }

        #endregion

        #region IPyrocamIIIRawDataSource2

        /// <summary>
        /// Gets/Sets the frame rate when in Continuous Trigger mode, otherwise this value is 0.
        /// </summary>
        public double FrameRate
        {
            get
            {
                double rate = 0;
                // The pulse period is in microseconds. Example: 40000 µs gives 25 Hz. A period of
                // zero or less reports 0.
                if (_consoleStruct.PulsePeriod > 0)
                    rate = 1000000.0 / _consoleStruct.PulsePeriod;
                return rate;
            }
            set
            {
                throw new NotImplementedException("FrameRate::set");
            }
        }

        /// <summary>
        /// Gets the number of trigger events that the console could not respond to since the
        /// last time this metric was read or the console was power cycled.  In Chop mode
        /// a trigger is skipped if a trigger event occurs before a new frame has reconstructred
        /// from the chopper.  In continuous mode, if a trigger occurs before a valid frame has been
        /// contructed from the CMOS chip, the trigger is skipped.
        /// </summary>
        public int SkippedTriggers
        {
            get { return _consoleStruct.SkippedTriggers; }
        }

        /// <summary>
        /// Sets/Gets the exposure time in microseconds
        /// </summary>
        public double Exposure
        {
            get { return _exposure; }
            set
            {
                // Values outside 50 to 12800 µs are ignored silently, with no notification. Values
                // inside the range are rounded to the nearest 50 µs step. Example: 1234 becomes
                // 1250.
                if (!(value >= 50.0 && value <= 12800.0))
                    return;
                _exposure = Math.Round(value / 50.0) * 50.0;
                _pyrocamIIIAPI.Exposure = (int)_exposure;
                _egbCallbacks.CallAll(delegate(IEGBChange cb) { cb.ExposureChanged(this); });
            }
        }

        /// <summary>
        /// Returns whether pulse lockin is active of not -- valid only when trigger mode == chopper.
        /// </summary>
        public bool PulseLockin
        {
            get { return _pulseLockin; }
        }

        /// <summary>
        /// Sets Lockin on/off.
        /// </summary>
        /// <param name="onOff">Turns Lockin mode on/off</param>
        public void SetPulseLockin(bool onOff)
        {
            _pulseLockin = onOff;
            _pyrocamIIIAPI.PulseLockin = _pulseLockin;
            _pulsedCallbackImp.CallAll(delegate(IPulsedChange cb) { cb.LockinChanged(this); });
        }

        /// <summary>
        /// Returns the trigger lockin time in micro seconds - only valid for mechanical chopper timing.
        /// </summary>
        public int PulseLockinPeriod
        {
            get { return _consoleStruct.PulseLockinPeriod; }
        }

        /// <summary>
        /// Sets/Gets the camera gain.
        /// </summary>
        public double Gain
        {
            get { return _gain; }
            set
            {
                // Accepts 1 to 10 regardless of mode, although GetGainRange reports a maximum of 6
                // outside chopper mode.
                if (!(value >= 1.0 && value <= 10.0))
                    return;
                _gain = value;
                _pyrocamIIIAPI.Gain = _gain;
                _egbCallbacks.CallAll(delegate(IEGBChange cb) { cb.GainChanged(this); });
            }
        }

        /// <summary>
        /// Returns whether bad pixel correction is enabled/disabled.
        /// </summary>
        public bool BadPixCorrection
        {
            get { return _badPixCorrection; }
        }

        /// <summary>
        /// Sets the bad pixel correction to the value indicated by onOff.
        /// </summary>
        /// <param name="onOff">Indicates the new bad pixel correction state.</param>
        public void SetBadPixCorrection(bool onOff)
        {
            _badPixCorrection = onOff;
            _pyrocamIIIAPI.BadPixCorrection = _badPixCorrection;
            _badPixelCorrectionCallbacks.CallAll(delegate(IBadPixelCorrectionChange cb) { cb.OnOffChanged(this); });
        }

        /// <summary>
        /// Indicates whether or not there is a valid calibration frame in memory.
        /// </summary>
        public bool BadPixValid
        {
            get
            {
                // Validity is read from the chopper-specific flag when in chopper mode, and from
                // the general flag otherwise.
                PyrocamConsoleStructStatusFlags flags = _triggerMethod == PyrocamConsoleStructTriggerMethod.CHOPPER ? PyrocamConsoleStructStatusFlags.CHOP_BAD_PIX_VALID : PyrocamConsoleStructStatusFlags.BAD_PIX_VALID;
                return ((_consoleStruct.Status & flags) != 0);
            }
        }

        /// <summary>
        /// Returns whether or not gain correction is on/off.
        /// </summary>
        public bool GainCorrection
        {
            get { return _gainCorrection; }
        }

        /// <summary>
        /// Sets the gain correction to the value indicated by onOff.
        /// </summary>
        /// <param name="onOff">Indicates the new gain correction state.</param>
        public void SetGainCorrection(bool onOff)
        {
            _gainCorrection = onOff;
            _pyrocamIIIAPI.GainCorrection = _gainCorrection;
            _gainCorrectionCallbacks.CallAll(delegate(IGainCorrectionChange cb) { cb.OnOffChanged(this); });
        }

        /// <summary>
        /// Indicates whether or not there is a valid gain correction in memory.
        /// </summary>
        public bool GainCorrectionValid
        {
            get
            {
                PyrocamConsoleStructStatusFlags flags = _triggerMethod == PyrocamConsoleStructTriggerMethod.CHOPPER ? PyrocamConsoleStructStatusFlags.CHOP_GAIN_VALID : PyrocamConsoleStructStatusFlags.GAIN_VALID;
                return ((_consoleStruct.Status & flags) != 0);
            }
        }

        /// <summary>
        /// Timer callback to call in order to keep our current console pulse period up to date.
        /// </summary>
        /// <param name="state"></param>
        public void TriggerRateTimerCallback(object state) //Interoperability rules limit the type of the delegate which is executed by the timer helper thread so the compiler knows it takes (object state).
        {
            // Timer callbacks can still fire after Dispose starts. This flag stops them from
            // touching the device.
            if (_disposing)
                return;

            try
            {
                _consoleStruct.PulsePeriod = _pyrocamIIIAPI.PulsePeriod;
                _triggerRateCallbacks.CallAll(delegate(ITriggerRateChange cb) { cb.TriggerRateChanged(this); });
            }
            catch
            {
                // Device Disconnected
            }
        }

        /// <summary>
        /// Returns the trigger rate.
        /// </summary>
        public double TriggerRate
        {
            get
            {
                // When the period is zero, the last computed rate is returned instead of 0.
                if (_consoleStruct.PulsePeriod > 0)
                    _triggerRate = 1000000.0 / _consoleStruct.PulsePeriod;
                return _triggerRate;
            }
        }

        /// <summary>
        /// Gets the number of valid frames transmitted from CMOS to the Console since the last
        /// time this metric was read or the console was power cycled.
        /// </summary>
        public int SkippedFrames
        {
            get { return _consoleStruct.SkippedFrames; }
        }

        /// <summary>
        /// Gets the number of frames that the calibration frame is composed of.
        /// </summary>
        public int CalibrateAverage
        {
            get { return _consoleStruct.CalibrateAverage; }
        }

        #endregion

        #region IPixelData

        public double PixelScaleXum
        {
            get { return 100.0; }
        }

        public double PixelScaleYum
        {
            get { return 100.0; }
        }

        #endregion

        #region IRawCapture

        public void SetSharedBuffers(IRawFrame[] sharedBuffers)
        {
        }

        public uint MinBuffersRequired
        {
            get { return 1; }
        }

        public void UnlockBuffer(uint bufferIndex)
        {
        }

        public bool Read(ref IRawFrame rawFrame)
        {
            // The short sleep keeps a polling caller from spinning while capture is stopped.
            if (!_running)
            {
                Thread.Sleep(10);
                return false;
            }

            // Copy our buffer of data from the Pyrocam to the user supplied buffer
            IntPtr pFrame = MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.Write);
            rawFrame.ExposureStamp = _exposure;
            rawFrame.GainStamp = _gain;
            rawFrame.BlacklevelStamp = 0;

            // Blocks here while CalibrateCamera has reset this event, so no frame is read during
            // calibration.
            _calibrateEvent.WaitOne();


            bool success = false;
            // Held reset for the length of the hardware read, so CalibrateCamera can wait until an
            // in-flight read has finished before it starts.
            _readFromCameraEvent.Reset();
            try
            {
                success = _pyrocamIIIAPI.ReadFromCamera(pFrame);
            }
            catch{}
            _readFromCameraEvent.Set();
            // A failed read returns before the sequence ID advances, so IDs count only frames that
            // were delivered.
            if (!success)
                return success;


            // Frame time is the wall-clock base taken at Start plus the high-resolution elapsed
            // seconds, rounded to whole milliseconds. Example: 2.0004 s elapsed adds 2000 ms.
            rawFrame.TimeStamp = _baseTime.Add(new TimeSpan(0, 0, 0, 0, (int)((_hiPerfTimerObj.Elapsed * 1000.0) + 0.5)));
            // The stamp is moved back by one trigger period, so it marks the start of the frame
            // rather than its arrival. Example: at 25 Hz, 1000/25 = 40 ms is subtracted. While no
            // pulse period is known yet, TriggerRate is 0 and the stamp keeps the arrival time.
            if (TriggerRate > 0)
                rawFrame.TimeStamp = rawFrame.TimeStamp.Subtract(new TimeSpan(0, 0, 0, 0, (int)Math.Round(1000.0 / TriggerRate)));
            rawFrame.SequenceID = _sequenceId++;

            // Let's create a console structure View of the block coming in from the Pyrocam

            PyrocamConsoleStruct consoleStruct = default(PyrocamConsoleStruct);
            // The console status block sits at a fixed byte offset of 30752 inside the frame
            // buffer, after the pixel data. The pointer arithmetic assumes the frame layout never
            // changes size.
            consoleStruct = (PyrocamConsoleStruct)Marshal.PtrToStructure(new IntPtr(pFrame.ToInt64() + 30752),typeof(PyrocamConsoleStruct));
            // The cached console state is replaced on every frame, which is why the Status and
            // Mode getters skip the device while running.
            _consoleStruct = new PyrocamConsole(consoleStruct);

            // If this is a calibrated frame, update the subtraction offset, ultracaled state appropriately.
            if ((_consoleStruct.Status & PyrocamConsoleStructStatusFlags.BAD_PIX_CORRECT) != 0 || (_consoleStruct.Status & PyrocamConsoleStructStatusFlags.GAIN_CORRECT) != 0)
            {
                // While bad-pixel correction is on, the frame is marked as still in progress. With
                // only gain correction on, it is marked complete.
                rawFrame.Ultracaled = ((_consoleStruct.Status & PyrocamConsoleStructStatusFlags.BAD_PIX_CORRECT) != 0 ? ProcessingStatus.NotDone : ProcessingStatus.Done);

                // The offset is the calibration average count shifted left by 17, i.e. multiplied
                // by 131072. Example: an average of 4 gives 524288.
                rawFrame.SubtractionOffset = _consoleStruct.CalibrateAverage << 17;
            }

            rawFrame.Lens = Lens;
            rawFrame.Gamma = Gamma;
            rawFrame.PixelScaleXum = 100.0;
            rawFrame.PixelScaleYum = 100.0;

            rawFrame.FrameRate = TriggerRate;

            CheckPowerMeter(ref rawFrame);

            IFrameMetadata metadataFrame = rawFrame as IFrameMetadata;
            if(metadataFrame != null && DataSourceInfo != null)
            {
                metadataFrame.SetMetadata<string>(FrameMetadataKeys.DataSource, DataSourceInfo.ModelNumber);
                metadataFrame.SetMetadata<string>(FrameMetadataKeys.DataSourceSerialNumber, DataSourceInfo.SerialNumber);
            }

            return success;
        }

        public void Start()
        {
            if (_running)
                return;

            _pyrocamIIIAPI.Start();
            // The base time and the high-resolution timer are started together. Frame time stamps
            // are measured from this pair.
            _baseTime = DateTime.Now;
            _hiPerfTimerObj.Start();
            _sequenceId = 0;
            _running = true;
        }

        public void Stop()
        {
            if (!_running)
                return;
            // The flag is cleared before stopping the device, so a concurrent Read returns false
            // instead of reading.
            _running = false;
            try
            {
                _pyrocamIIIAPI.Stop();
            }
            catch { }

            _hiPerfTimerObj.Stop();
        }

        #region IGetInterfaceX

        public object GetInterfaceX(string interfaceX)
        {
            return _dsTrunk.GetInterfaceX(interfaceX);
        }

        #endregion

        #region IPrivilege

        public IPrivilegeDictionary GetPrivilege()
        {
            throw new NotImplementedException();
        }

        public void GetPrivilege(ref IPrivilegeDictionary privileges)
        {
            throw new NotImplementedException();
        }

        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            throw new NotImplementedException();
        }

        public bool GetEnabled(EvsaLix.Application.ApplicationTypes applicationType, string panel)
        {
            throw new NotImplementedException();
        }

        public bool GetEnabled(string panel )
        {
            throw new NotImplementedException();
        }
        #endregion

        public int Blacklevel
        {
            get { return 0; }
            set { }
        }

        public void GetExposureRange(out double min, out double max, out double increment, out string units)
        {
            min = 50.0;
            max = 12800.0;
            increment = 50.0;
            units = "µs";
        }

        public void GetGainRange(out double min, out double max, out double increment, out string units)
        {
            min = 1.0;
            // The gain maximum depends on mode: 10 in chopper mode, 6 otherwise.
            max = _triggerMethod == PyrocamConsoleStructTriggerMethod.CHOPPER ? 10.0 : 6.0;
            increment = 0.1;
            units = "";
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            throw new NotImplementedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed && disposing)
            {
                // Setting _disposing first makes any trigger-rate callback already queued return
                // without calling the API.
                _disposing = true;
                _disposed = true;
                if(_triggerRateTimer != null)
                    _triggerRateTimer.Dispose();
                if(_chopSyncTimer != null)
                    _chopSyncTimer.Dispose();
                if(_pyrocamIIIAPI as IDisposable != null)
                    ((IDisposable)_pyrocamIIIAPI).Dispose();
            }
        }
        #endregion

        #region IPersistent

        /// <summary>
        /// Return our state for persistence
        /// </summary>
        /// <returns></returns>
        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary nodes = new PersistentStateDictionary();

            nodes[PyrocamIIIIRawDataSourceState.TRIGGER_METHOD.ToString()] = (int)_triggerMethod;
            nodes[PyrocamIIIIRawDataSourceState.CHOP_RATE.ToString()] = (int)ChopRate;
            nodes[PyrocamIIIIRawDataSourceState.EXPOSURE.ToString()] = _exposure;
            nodes[PyrocamIIIIRawDataSourceState.PULSE_LOCKIN.ToString()] = _pulseLockin;
            nodes[PyrocamIIIIRawDataSourceState.GAIN.ToString()] = _gain;
            nodes[PyrocamIIIIRawDataSourceState.BADPIX_CORRECTION.ToString()] = _badPixCorrection;
            nodes[PyrocamIIIIRawDataSourceState.GAIN_CORRECTION.ToString()] = _gainCorrection;
            nodes[PyrocamIIIIRawDataSourceState.LENS.ToString()] = _lens;
            nodes[PyrocamIIIIRawDataSourceState.GAMMA.ToString()] = _gamma;
            return nodes;
        }

        /// <summary>
        /// Pass back our state.
        /// </summary>
        /// <param name="nodes"></param>
        public void SetState(IPersistentStateDictionary nodes)
        {
            // Each setting is restored on its own. A missing key or wrong type skips only that
            // setting. The trigger method is applied first because gain range and validity depend
            // on it.
            try { TriggerMethod = (PyrocamConsoleStructTriggerMethod)nodes[PyrocamIIIIRawDataSourceState.TRIGGER_METHOD.ToString()]; }catch{}

            try { ChopRate = (PyrocamConsoleStructChopRate)nodes[PyrocamIIIIRawDataSourceState.CHOP_RATE.ToString()]; }catch{}

            try { Exposure = (double)nodes[PyrocamIIIIRawDataSourceState.EXPOSURE.ToString()]; }catch{}

            try { SetPulseLockin((bool)nodes[PyrocamIIIIRawDataSourceState.PULSE_LOCKIN.ToString()]); }catch{}

            try { Gain = (double)nodes[PyrocamIIIIRawDataSourceState.GAIN.ToString()]; }catch{}
            
            try { SetBadPixCorrection((bool)nodes[PyrocamIIIIRawDataSourceState.BADPIX_CORRECTION.ToString()]); }catch{}

            try { SetGainCorrection((bool)nodes[PyrocamIIIIRawDataSourceState.GAIN_CORRECTION.ToString()]); }catch{}

            try { Lens = (bool)nodes[PyrocamIIIIRawDataSourceState.LENS.ToString()]; }catch{}

            try { Gamma = (double)nodes[PyrocamIIIIRawDataSourceState.GAMMA.ToString()]; }catch{}
        }
        #endregion

        #region IServerChange
        public override bool AddCallback(IServerChange callback)
        {
            if (callback == null)
                throw new Exception("Null reference was passed in to Pyrocam.III.AddCallback() ");

            bool success = false;
            // A callback is added to every collection whose interface it implements. The result is
            // true if any add, including the base class add, succeeded.
            lock(_rawDataSourceCallbacks)
                success |= _rawDataSourceCallbacks.AddCallback(callback as IRawDataSourceChange);
            lock(_triggerRateCallbacks)
                success |= _triggerRateCallbacks.AddCallback(callback as ITriggerRateChange);
            lock (_frameRateCallbacks)
                success |= _frameRateCallbacks.AddCallback(callback as IFrameRateChange);
            lock (_triggerMethodCallbacks)
                success |= _triggerMethodCallbacks.AddCallback(callback as ITriggerMethodChange);
            lock (_chopperCallbacks)
                success |= _chopperCallbacks.AddCallback(callback as IChopperChange);
            lock (_pulsedCallbackImp)
                success |= _pulsedCallbackImp.AddCallback(callback as IPulsedChange);
            lock (_badPixelCorrectionCallbacks)
                success |= _badPixelCorrectionCallbacks.AddCallback(callback as IBadPixelCorrectionChange);
            lock (_gainCorrectionCallbacks)
                success |= _gainCorrectionCallbacks.AddCallback(callback as IGainCorrectionChange);
            lock (_egbCallbacks)
                success |= _egbCallbacks.AddCallback(callback as IEGBChange);
            lock (_calibrateCallbacks)
                success |= _calibrateCallbacks.AddCallback(callback as IPyrocamIIICalibrateChange);

            success |= base.AddCallback(callback);
            return success;
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
                throw new NullReferenceException("Null reference was passed to Pyrocam.III.RemoveCallback() ");

            bool success = false;

            IRawDataSourceChange rcb = callback as IRawDataSourceChange;
            if (rcb != null)
                lock (_rawDataSourceCallbacks)
                    success |= _rawDataSourceCallbacks.RemoveCallback(rcb);
            if (callback is ITriggerRateChange)
                lock (_triggerRateCallbacks)
                    success |= _triggerRateCallbacks.RemoveCallback(callback as ITriggerRateChange);
            if (callback is IFrameRateChange)
                lock (_frameRateCallbacks)
                    success |= _frameRateCallbacks.RemoveCallback(callback as IFrameRateChange);
            if (callback is ITriggerMethodChange)
                lock (_triggerMethodCallbacks)
                    success |= _triggerMethodCallbacks.RemoveCallback(callback as ITriggerMethodChange);
            if (callback is IChopperChange)
                lock (_chopperCallbacks)
                    success |= _chopperCallbacks.RemoveCallback(callback as IChopperChange);
            if (callback is IPulsedChange)
                lock (_pulsedCallbackImp)
                    success |= _pulsedCallbackImp.RemoveCallback(callback as IPulsedChange);
            if (callback is IBadPixelCorrectionChange)
                lock (_badPixelCorrectionCallbacks)
                    success |= _badPixelCorrectionCallbacks.RemoveCallback(callback as IBadPixelCorrectionChange);
            if (callback is IGainCorrectionChange)
                lock (_gainCorrectionCallbacks)
                    success |= _gainCorrectionCallbacks.RemoveCallback(callback as IGainCorrectionChange);
            if (callback is IEGBChange)
                lock (_egbCallbacks)
                    success |= _egbCallbacks.RemoveCallback(callback as IEGBChange);
            if (callback is IPyrocamIIICalibrateChange)
                lock (_calibrateCallbacks)
                    success |= _calibrateCallbacks.RemoveCallback(callback as IPyrocamIIICalibrateChange);

            success |= base.RemoveCallback(callback);

            return success;
        }

        public override void EventRefresh(IServerChange callback)
        {
            // Pushes the current state to a newly attached listener by replaying each change
            // notification it can receive.
            IRawDataSourceChange rcb = callback as IRawDataSourceChange;
            if (rcb != null)
            {
                rcb.CameraOnlineChanged(this);
                rcb.FrameFormatChanged(this);
                rcb.SupportedFrameFormatsChanged(this);
                    }
            if (callback as IFrameRateChange != null)
                (callback as IFrameRateChange).FrameRateChanged(this);
            if (callback as IEGBChange != null)
            {
                (callback as IEGBChange).ExposureChanged(this);
                (callback as IEGBChange).GainChanged(this);
            }
            if(callback as ITriggerMethodChange != null)
                (callback as ITriggerMethodChange).TriggerMethodChanged(this);
            if(callback as IChopperChange != null)
                (callback as IChopperChange).ChopRateChanged(this);
            if (callback as IPulsedChange != null)
            {
                (callback as IPulsedChange).LockinChanged(this);
                (callback as IPulsedChange).LockinPeriodChanged(this);
            }
            if (callback as IBadPixelCorrectionChange != null)
                (callback as IBadPixelCorrectionChange).OnOffChanged(this);
            if (callback as IGainCorrectionChange != null)
                (callback as IGainCorrectionChange).OnOffChanged(this);
            if(callback as IPyrocamIIICalibrateChange != null)
                (callback as IPyrocamIIICalibrateChange).CalibrateChanged(this);
            base.EventRefresh(callback);
        }

        public List<double> GetSupportedFrameRates()
        {
            throw new NotImplementedException();            
        }

        public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Overrides of RawDataSourceBase

        protected override char[] LicenseChars
        {
            get
            {
                // The array is eight characters long, but only the first two are filled. The rest
                // stay '\0'.
                char[] licenses = new char[8];
                licenses[0] = _factoryStruct.Licenses.BeamGageLicense;
                licenses[1] = _factoryStruct.Licenses.M2License;
                return licenses;
            }
        }

        protected override IDemoPeriod DemoLicensePeriod
        {
            get
            {
                IDemoPeriod period =
                    new DemoPeriod(_factoryStruct.Licenses.DemoStartMonth, _factoryStruct.Licenses.DemoStartYear,
                                   _factoryStruct.Licenses.DemoMonths);
                return period;
            }
        }
        #endregion
    }
}
