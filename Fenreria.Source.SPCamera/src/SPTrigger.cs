/*
 * Controls a camera's trigger input, trigger output, edge polarity, delays and trigger mode. It
 * keeps them in fields and pushes them to the camera API through SyncToHardware, which writes the
 * settings, reads them back, overwrites the fields with what the camera reports and then notifies
 * registered callbacks. Most property setters change a field and then sync. Choosing the optimized
 * background subtraction mode sets a flag so the next sync runs SetupOBPT, which shows blocking
 * messages, drives custom-image captures and falls back to Off when it fails. Video trigger levels
 * are kept only in memory. GetState and SetState save and restore the settings in a dictionary
 * keyed by SPTriggerState names.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.SP;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Fenreria.Source.SPCamera
{
    public class SPTrigger : SingletonRefObject, ISPTrigger, IPersistent, IHardwareSync, ISupportServerChange
    {
        private readonly ISPAPI _camAPI;
        private readonly ICoreLogicTrunk _spTrunk;
        private readonly IServerMessage _message;
        /// <summary>
        /// Forwards server message changes to MessageChange; it is added to the trunk only while
        /// SetupOBPT waits for a message to close, so signals come only then.
        /// </summary>
        private readonly ServerMessageRouter _messageRouter = new ServerMessageRouter("SPTrigger");
        /// <summary>
        /// Auto-reset, so each WaitOne in SetupOBPT consumes one signal from MessageChange and the
        /// next wait blocks again.
        /// </summary>
        private readonly AutoResetEvent _messageEvent = new AutoResetEvent(false);

        private bool _fallingEdge;
        private bool _delayEnabled;
        private bool _triggerInEnabled;
        /// <summary>
        /// Set when the mode switches to optimized background subtraction; SyncToHardware runs
        /// SetupOBPT once and then clears it.
        /// </summary>
        private bool _runPhotoTriggerSetup;

        /// <summary>
        /// Bounds reported by GetTriggerInDelayRange, held as doubles spanning the full Int32
        /// range.
        /// </summary>
        private const double TRIGGER_IN_DELAY_RANGE_MIN = Int32.MinValue;
        private const double TRIGGER_IN_DELAY_RANGE_MAX = Int32.MaxValue;

        private double _triggerOutDelay;
        private const double TRIGGER_OUT_DELAY_RANGE_MIN = UInt32.MinValue;
        private const double TRIGGER_OUT_DELAY_RANGE_MAX = Int32.MaxValue;
        private const UInt32 V = UInt32.MinValue;

        private string _videoTriggerLevel;
        /// <summary>
        /// The position of an entry in this list is what VideoTriggerLevelIndex reads and writes.
        /// </summary>
        private readonly IList<string> _supportedVideoTriggerLevels;
        /// <summary>
        /// Three callback sets; AddCallback offers a callback to each, cast to that set's
        /// interface.
        /// </summary>
        private readonly ServerChangeCollection<ITriggerChange> _triggerCallbackImp;
        private readonly ServerChangeCollection<ISPTriggerChange> _spTriggerCallbackImp;
        private readonly ServerChangeCollection<IVideoTriggerChange> _videoTriggerCallbacks;

        /// <summary>
        /// Constructor for Trigger class
        /// </summary>
        /// <param name="trunk"></param>
        public SPTrigger(ICoreLogicTrunk trunk)
        {
            // Must run before the resource strings are read below, so that Off and the OBPT
            // messages come from the culture chosen by SPGlobalization.
            Properties.Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            _spTrunk = trunk;
            _supportedVideoTriggerLevels = new List<string>();

            _triggerCallbackImp = new ServerChangeCollection<ITriggerChange>();
            _spTriggerCallbackImp = new ServerChangeCollection<ISPTriggerChange>();
            _videoTriggerCallbacks = new ServerChangeCollection<IVideoTriggerChange>();

            // Both interfaces are looked up by name, and the as cast yields null if the trunk
            // returns another type.
            _camAPI = _spTrunk.GetInterfaceX(SPCameraInterfaces.SP_CAMERA_API.ToString()) as ISPAPI;
            _message = _spTrunk.GetInterfaceX(SPCameraInterfaces.SERVER_MESSAGE.ToString()) as IServerMessage;

            // Subscribed once here; the router only receives messages while SetupOBPT has it
            // registered with the trunk.
            _messageRouter.MessageChange += MessageChange;
            _supportedVideoTriggerLevels = new List<string>()
            { Properties.Resources.Off, "1/16", "1/8", "1/4", "1/2" };
            // Starts at Off, which is index 0 of the list above.
            _videoTriggerLevel = Properties.Resources.Off;
        }

        private void MessageChange(object sender)
        {
            // Signals only once the message is no longer shown, which releases a WaitOne in
            // SetupOBPT after the user closes it.
            if (!_message.ShowMessage)
            {
                _messageEvent.Set();
            }
        }

        #region Trigger Control
        public bool TriggerIn
        {
            //returns whether the is trigger on or off
            get { return _triggerInEnabled; }
            //sets the capture to take a picture after triggered
            set
            {
                _triggerInEnabled = value;
                // Input and output are kept mutually exclusive; the TriggerOut setter syncs as
                // well, so enabling input writes to hardware twice.
                if (value)
                {
                    TriggerOut = false;
                }

                // SyncToHardware recomputes _delayEnabled from the enabled flags and delays, so
                // this value lasts only until that call.
                if (TriggerInDelay != 0)
                {
                    _delayEnabled = true;
                }
                SyncToHardware();
            }
        }

        public double TriggerInDelay
        {
            get { return _triggerInDelay; }
            set
            {
                _triggerInDelay = value;
                // Out-of-range values are clamped by assigning the property again, which re-enters
                // this setter and syncs; for example, 40000 becomes 32767 and is synced twice,
                // once by the inner call and once below.
                if (TriggerInDelay < -32768)
                {
                    TriggerInDelay = -32768;
                }
                if (TriggerInDelay > 32767)
                {
                    TriggerInDelay = 32767;
                }

                //write to hardware
                SyncToHardware();
            }
        }

        public TriggerPolarity TriggerInPolarity
        {
            get
            {
                if (_fallingEdge == true)
                {
                    return TriggerPolarity.EdgeFalling;
                }
                else
                {
                    return TriggerPolarity.EdgeRising;
                }
            }
            set
            {
                // Setting the current polarity returns early, so no hardware write happens.
                if (_fallingEdge && value == TriggerPolarity.EdgeFalling)
                {
                    return;
                }
                if (!_fallingEdge && value == TriggerPolarity.EdgeRising)
                {
                    return;
                }
                _fallingEdge = (value == TriggerPolarity.EdgeFalling);

                //write values to hardware
                SyncToHardware();
            }
        }

        public void GetTriggerInDelayRange(out double min, out double max, out string units)
        {
            min = TRIGGER_IN_DELAY_RANGE_MIN;
            max = TRIGGER_IN_DELAY_RANGE_MAX;
            units = "us";
        }
        #endregion

        #region Trigger Out Members
        /// <summary>
        /// Set only from the read-back in SyncToHardware, so it stays false until the first sync
        /// succeeds.
        /// </summary>
        public bool SupportsTriggerOut { get; private set; }

        public bool TriggerOut
        {
            get { return _triggerOut; }
            set
            {
                _triggerOut = value;
                // Clears the input field directly, not through TriggerIn, so no extra sync happens
                // here.
                if (_triggerOut == true)
                {
                    _triggerInEnabled = false;
                }

                if (_triggerOutDelay != 0f)
                {
                    _delayEnabled = true;
                }

                //write to hardware
                SyncToHardware();
            }
        }

        public double TriggerOutDelay
        {
            get { return _triggerOutDelay; }
            set
            {
                _triggerOutDelay = value;
                // Clamped in the field, with no recursion, to 0..32767; for example, -5 becomes 0
                // and then one sync runs.
                if (_triggerOutDelay < 0)
                {
                    _triggerOutDelay = 0;
                }
                if (_triggerOutDelay > 32767)
                {
                    _triggerOutDelay = 32767;
                }

                //write to hardware
                SyncToHardware();
            }
        }

        public void GetTriggerOutDelayRange(out double min, out double max, out string units)
        {
            min = TRIGGER_OUT_DELAY_RANGE_MIN;
            max = TRIGGER_OUT_DELAY_RANGE_MAX;
            units = "us";
        }

        public int VideoTriggerLevelIndex
        {
            get
            {
                // Counts the entries before the first match: 1/8 gives 2, and a level not in the
                // list gives the list length, 5.
                return _supportedVideoTriggerLevels.TakeWhile(item => item != _videoTriggerLevel).Count();
            }
            set
            {
                // An index outside 0..4 matches no entry, so the level stays as it is and no
                // callback runs; neither level setter writes to hardware.
                int index = 0;
                foreach (string item in _supportedVideoTriggerLevels)
                {
                    if (index == value)
                    {
                        _videoTriggerLevel = item;
                        _videoTriggerCallbacks.CallAll(cb => cb.VideoTriggerChanged(this));
                        return;
                    }
                    index++;
                }
            }
        }

        public string VideoTriggerLevel
        {
            get
            {
                return _videoTriggerLevel;
            }
            set
            {
                // Uses exact, case-sensitive matching; an unknown string is ignored without
                // notifying anyone.
                if (!_supportedVideoTriggerLevels.Contains(value))
                {
                    return;
                }
                _videoTriggerLevel = value;
                _videoTriggerCallbacks.CallAll(cb => cb.VideoTriggerChanged(this));
            }
        }

        public List<string> GetSupportedVideoTriggerLevels()
        {
            // Returns a copy, so callers cannot change the supported list.
            return _supportedVideoTriggerLevels.ToList();
        }

        #endregion //Trigger Out Members

        #region Trigger Mode
        public SPTriggerMode TriggerMode
        {
            get { return _triggerMode; }
            set
            {
                // Choosing the current mode does nothing, which also stops recursion when
                // SyncToHardware's read-back assigns the same mode.
                if (TriggerMode == value)
                {
                    return;
                }
                // The TriggerOut assignment inside ConfigureTriggerMode already syncs once, before
                // the flag below is set, so the OBPT setup runs on the explicit sync that follows.
                ConfigureTriggerMode(value);
                if (TriggerMode == SPTriggerMode.OptimizedBackgroundSubtraction)
                {
                    _runPhotoTriggerSetup = true;
                }
                //write to hardware
                SyncToHardware();

            }
        }

        private SPTriggerMode _triggerMode;
        #endregion

        /// <summary>
        /// Maps a mode to the input and output flags. Each branch assigns TriggerOut through its
        /// property, which runs SyncToHardware at once; field changes made after that take effect
        /// only on a later sync, such as the one in the TriggerMode setter or SetState.
        /// </summary>
        private void ConfigureTriggerMode(SPTriggerMode value)
        {
            _triggerMode = value;

            switch (TriggerMode)
            {
                case SPTriggerMode.Off: // disable everything
                    TriggerOut = false;
                    _triggerInEnabled = false;
                    break;
                case SPTriggerMode.OnDirect: //disable triggering output and enable input
                    TriggerOut = false;
                    _triggerInEnabled = true;
                    break;
                case SPTriggerMode.OnManual: //disable the triggering output and enable input
                    TriggerOut = false;
                    _triggerInEnabled = true;
                    break;
                case SPTriggerMode.OptimizedBackgroundSubtraction:
                    // Optimized background subtraction always uses the falling edge.
                    _fallingEdge = true;
                    TriggerOut = false;
                    _triggerInEnabled = true;
                    break;
                case SPTriggerMode.OnContinuous:
                    _triggerInEnabled = false;
                    TriggerOut = true;
                    break;
                default:
                    _triggerInEnabled = false;
                    TriggerOut = false;
                    break;
            }
        }

        public void SyncToHardware()
        {
            UInt32 supportsTriggerOut = 0;

            //If both trigger in and out are on or _triggerInDelay or _triggerOutDelay != 0 then there is a delay. 
            //This seems to be how it's handled in IMX.
            _delayEnabled = false;
            // When both directions are enabled, the output delay decides because it is assigned
            // last; for example, input on with a delay of 50 and output off gives a delay flag of
            // true, since 50 is more than 0.0001.
            if (_triggerInEnabled == true)
            {
                _delayEnabled = Math.Abs(_triggerInDelay) > 0.0001;
            }
            if (TriggerOut == true)
            {
                _delayEnabled = Math.Abs(_triggerOutDelay) > 0.0001;
            }
    

            UInt32 triggerIn = (UInt32)((_triggerInEnabled == true) ? 1 : 0);
            UInt32 triggerOut = (UInt32)((_triggerOut == true) ? 1 : 0);
            UInt32 fallingEdge = (UInt32)((_fallingEdge == true) ? 1 : 0);
            UInt32 delayEnabled = (UInt32)((_delayEnabled == true) ? 1 : 0);
            // The casts truncate toward zero, so a delay of 12.7 is sent as 12.
            Int32 inDelay = (Int32)TriggerInDelay;
            Int32 outDelay = (Int32)_triggerOutDelay;
            uint triggerMode;

            // Only OnManual and OptimizedBackgroundSubtraction have their own hardware modes; the
            // other modes are told apart on the camera only by the triggerIn and triggerOut flags.
            switch (TriggerMode)
            {
                case SPTriggerMode.Off:
                    triggerMode = (int)SPTriggerModes.OFF;
                    break;
                case SPTriggerMode.OnDirect:
                    triggerMode = (int)SPTriggerModes.OFF;
                    break;
                case SPTriggerMode.OnManual:
                    triggerMode = (int)SPTriggerModes.MANUAL;
                    break;
                case SPTriggerMode.OptimizedBackgroundSubtraction:
                    triggerMode = (int)SPTriggerModes.OBPT;
                    break;
                case SPTriggerMode.OnContinuous:
                    triggerMode = (int)SPTriggerModes.OFF;
                    break;
                default:
                    triggerMode = (int)SPTriggerModes.OFF;
                    break;
            }
            // SetupOBPT may zero triggerIn and change triggerMode to OFF before the write below;
            // clearing the flag stops later syncs from running it again.
            if ((TriggerMode == SPTriggerMode.OptimizedBackgroundSubtraction) && _runPhotoTriggerSetup)
            {
                SetupOBPT(ref triggerIn, ref triggerMode);
                _runPhotoTriggerSetup = false;
            }
            // The result of this write is not checked; the read-back below decides success.
            _camAPI.SPCaptureSetCameraTrigger(triggerIn, triggerOut, fallingEdge, delayEnabled, inDelay, outDelay, triggerMode);
            // The camera's reply overwrites the same locals, and those values then replace the
            // fields.
            SPCaptureError res = _camAPI.SPCaptureGetCameraTrigger(ref supportsTriggerOut, ref triggerIn, ref triggerOut, ref fallingEdge, ref delayEnabled, ref inDelay, ref outDelay, ref triggerMode);

            switch (res)
            {
                case SPCaptureError.SPCAP_ERROR_NONE:
                // An unsupported-option reply is handled like success, so the values read back are
                // still applied.
                case SPCaptureError.SPCAP_ERROR_UNSUPPORTED_OPTION:
                    {
                        if (supportsTriggerOut == 1)
                        {
                            SupportsTriggerOut = true;
                        }
                        else
                        {
                            SupportsTriggerOut = false;
                        }

                        if (triggerIn == 1)
                        {
                            _triggerInEnabled = true;
                        }
                        else
                        {
                            _triggerInEnabled = false;
                        }

                        if (triggerOut == 1)
                        {
                            _triggerOut = true;
                        }
                        else
                        {
                            _triggerOut = false;
                        }

                        if (fallingEdge == 1)
                        {
                            _fallingEdge = true;
                        }
                        else
                        {
                            _fallingEdge = false;
                        }

                        if (delayEnabled == 1)
                        {
                            _delayEnabled = true;
                        }
                        else
                        {
                            _delayEnabled = false;
                        }

                        _triggerInDelay = inDelay;
                        _triggerOutDelay = outDelay;

                        // Hardware OFF leaves TriggerMode unchanged because several software modes
                        // map to it; the other two go through the property setter, which returns
                        // early when the mode already matches and otherwise reconfigures and syncs
                        // again.
                        switch (triggerMode)
                        {
                            case (int)SPTriggerModes.OFF:
                                break;
                            case (int)SPTriggerModes.MANUAL:
                                TriggerMode = SPTriggerMode.OnManual;
                                break;
                            case (int)SPTriggerModes.OBPT:
                                TriggerMode = SPTriggerMode.OptimizedBackgroundSubtraction;
                                break;
                        }
                        //Invoke delegates for connected callback functions, each will run on
                        //a managed thread
                        _triggerCallbackImp.CallAll(cb => cb.TriggerInChanged(this));
                        _triggerCallbackImp.CallAll(cb => cb.TriggerOutChanged(this));
                        _spTriggerCallbackImp.CallAll(cb => cb.TriggerChanged(this));
                        break;
                    }
                default:
                    // Any other reply throws after _delayEnabled has been recomputed; the other
                    // fields keep their earlier values and no callbacks run.
                    throw new SPAPIException("Failed call to \"SPCaptureGetCameraTrigger()\" returned " + res.ToString());
            }
        }

        /// <summary>
        /// Performs a capture to set up the hardware PhotoTrigger for the photodiode technique
        /// </summary>
        private void SetupOBPT(ref UInt32 trigIn, ref uint triggerMode)
        {
            // errorOccured or chameleon forces the mode back to Off; all four flags choose the
            // closing message.
            bool errorOccured = false;
            bool unknownError = false;
            bool autoLevelFailed = false;
            bool chameleon = false;

            // Shows the preparation message and blocks the calling thread until it is closed. The
            // lock on the shared message object is held for the whole wait.
            lock (_message)
            {
 
                _message.MsToAutoClose = 0;
                _message.Message = Properties.Resources.PrepOBPTEnviro;
                _message.Caption = Properties.Resources.OBPTHeader;
                _message.MessageSender = this;
                _spTrunk.AddCallback(_messageRouter);
                _message.ShowMessage = true;
                _messageEvent.WaitOne();
                _spTrunk.RemoveCallback(_messageRouter);
            }

            // Its result picks the path: an unsupported-option reply leads to the retry loop, and
            // any other reply, including success, sets chameleon.
            SPCaptureError result = _camAPI.SPCaptureStartCustomImage(0x8, 0x1, 0x0, 0x0, 0x0, 0);
            if (result == SPCaptureError.SPCAP_ERROR_UNSUPPORTED_OPTION)
            {
                const int noOfAttempts = 30; // filovers and autolevels will take some time. Try 30 times.

                // i runs from 0 to 30, so there are up to 31 attempts with 200 ms between them.
                for (int i = 0; i <= noOfAttempts; ++i)
                {
                    //For some reason setting trigger to OBPT causes captures to fail while the PhotoTrigger configures
                    //so try Autolevel without it
                    result = _camAPI.SPCaptureStartCustomImage(0x9, 0x0, 0x0, 0x0, 0x0, 0);
                    if (result == SPCaptureError.SPCAP_ERROR_NO_SENSOR)
                    {
                        chameleon = true;
                        break;
                    }

                    if (result == SPCaptureError.SPCAP_ERROR_AUTOWHITE_AWBError)
                    {
                        autoLevelFailed = true;
                        break;
                    }
                    if (result == SPCaptureError.SPCAP_ERROR_NONE)
                    {
                        // Success counts as an error when it comes too early: success at i = 3
                        // sets errorOccured, while success at i = 7 clears any error set by
                        // earlier attempts.
                        errorOccured = (i < 5);
                        break;
                    }
                    else
                        if (result != SPCaptureError.SPCAP_ERROR_PROCESS_INTERRUPTED)
                    {
                        errorOccured = true;
                    }
                    Thread.Sleep(200);
                }
                // Runs after the loop however it ended.
                _camAPI.SPCaptureStartCustomImage(0x8, 0x0, 0x0, 0x0, 0x0, 0);
            }
            else
            {
                chameleon = true;
            }

            // Changing the ref parameters makes the write still pending in SyncToHardware use OFF.
            // Assigning TriggerMode runs ConfigureTriggerMode and a nested sync. autoLevelFailed
            // alone leaves the mode as it is and only changes the message.
            if (errorOccured | chameleon)
            {
                trigIn = (uint)0;
                _triggerInEnabled = false;
                triggerMode = (uint)SPTriggerModes.OFF;
                TriggerMode = SPTriggerMode.Off;
            }

            // Later checks override earlier ones, so chameleon wins over autoLevelFailed, which
            // wins over errorOccured. Success and auto-level failure keep the value of 10; the
            // other two set it to 0.
            lock (_message)
            {
                _message.Message = Properties.Resources.OBPTSuccessful;
                _message.Caption = Properties.Resources.OBPTHeader;
                _message.MsToAutoClose = 10;
                _message.MessageSender = this;
                if (errorOccured)
                {
                    _message.Message = Properties.Resources.OBPTUnknownError;
                    _message.Caption = Properties.Resources.TrigCalError;
                    _message.MsToAutoClose = 0;
                }
                if (autoLevelFailed)
                {
                    _message.Message = Properties.Resources.OBPTAutoLevelFailed;
                    _message.Caption = Properties.Resources.TrigCalError;
                }
                if (chameleon)
                {
                    _message.Message = Properties.Resources.OBPTNoSupport;
                    _message.Caption = Properties.Resources.TrigCalError;
                    _message.MsToAutoClose = 0;
                }
                _spTrunk.AddCallback(_messageRouter);
                _message.ShowMessage = true;
                _messageEvent.WaitOne();
                _spTrunk.RemoveCallback(_messageRouter);
            }
        }

        #region IServerChange Interface
        /// <summary>
        /// Returns true if any of the three sets reports a change; the as casts pass null for
        /// interfaces the callback does not implement.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new ArgumentException("Null callback type was passed in to SPTrigger.AddCallback()");
            }

            bool changed = _spTriggerCallbackImp.AddCallback(callback as ISPTriggerChange);
            changed |= _triggerCallbackImp.AddCallback(callback as ITriggerChange);
            changed |= _videoTriggerCallbacks.AddCallback(callback as IVideoTriggerChange);

            return changed;
        }

        public bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new Exception("Null callback type was passed in to SPTrigger.RemoveCallback()");
            }

            bool changed = _spTriggerCallbackImp.RemoveCallback(callback as ISPTriggerChange);
            changed |= _triggerCallbackImp.RemoveCallback(callback as ITriggerChange);
            changed |= _videoTriggerCallbacks.RemoveCallback(callback as IVideoTriggerChange);

            return changed;
        }
        /// <summary>
        /// Sends the current trigger state to one callback at once; IVideoTriggerChange callbacks
        /// receive nothing here.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            if (callback == null)
            {
                throw new Exception("Null callback type was passed in to SPTrigger.EventRefresh()");
            }

            if (callback is ITriggerChange)
            {
                (callback as ITriggerChange).TriggerInChanged(this);
                (callback as ITriggerChange).TriggerOutChanged(this);
            }

            if (callback is ISPTriggerChange)
            {
                (callback as ISPTriggerChange).TriggerChanged(this);
            }
        }
        #endregion IServerChange Interface

        #region IPersistent Members

        /// <summary>
        /// Values are stored with mixed types: enabled flags as strings, delays as doubles,
        /// polarity as a bool and mode as the enum. SetState parses each entry to match these
        /// types.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            PersistentStateDictionary state = new PersistentStateDictionary();

            string stateVar = SPTriggerState.TRIGGER_IN_ENABLED.ToString();
            state[stateVar] = (_triggerInEnabled).ToString();

            stateVar = SPTriggerState.TRIGGER_IN_DELAY.ToString();
            state[stateVar] = TriggerInDelay;

            stateVar = SPTriggerState.TRIGGER_OUT_ENABLED.ToString();
            state[stateVar] = TriggerOut.ToString();

            stateVar = SPTriggerState.TRIGGER_OUT_DELAY.ToString();
            state[stateVar] = _triggerOutDelay;

            stateVar = SPTriggerState.TRIGGER_POLARITY.ToString();
            state[stateVar] = (_fallingEdge);

            stateVar = SPTriggerState.TRIGGER_MODE.ToString();
            state[stateVar] = TriggerMode;

            return state;
        }

        /// <summary>
        /// Each entry is restored in its own try, so a missing or malformed entry skips only that
        /// setting. Each setter syncs, so a restore writes to hardware several times. TriggerOut is
        /// applied after TriggerIn, so if both were saved as true, input ends up disabled.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            try
            {
                // The as string cast gives null for an entry that is not a string, so bool.Parse
                // throws and the entry is skipped.
                TriggerIn = bool.Parse(nodes[SPTriggerState.TRIGGER_IN_ENABLED.ToString()] as string);
            }
            catch { }

            try
            {
                // Parsed with en-US number formatting.
                TriggerInDelay = double.Parse(nodes[SPTriggerState.TRIGGER_IN_DELAY.ToString()].ToString(), new CultureInfo("en-US"));
            }
            catch { }

            try
            {
                TriggerOut = bool.Parse(nodes[SPTriggerState.TRIGGER_OUT_ENABLED.ToString()] as string);
            }
            catch { }

            try
            {
                TriggerOutDelay = double.Parse(nodes[SPTriggerState.TRIGGER_OUT_DELAY.ToString()].ToString(), new CultureInfo("en-US"));
            }
            catch { }

            try
            {
                // The saved bool is true for falling edge, matching GetState.
                TriggerInPolarity = (bool.Parse(nodes[SPTriggerState.TRIGGER_POLARITY.ToString()].ToString())) ? TriggerPolarity.EdgeFalling : TriggerPolarity.EdgeRising;
            }
            catch (Exception) { }

            try
            {
                // A failed cast is swallowed by the catch. This path calls ConfigureTriggerMode
                // directly instead of the TriggerMode setter, so it does not set
                // _runPhotoTriggerSetup and restoring OBPT does not run the setup messages.
                SPTriggerMode triggerMode = (SPTriggerMode)nodes[SPTriggerState.TRIGGER_MODE.ToString()];
                if (TriggerMode == triggerMode)
                {
                    return;
                }
                ConfigureTriggerMode(triggerMode);
                SyncToHardware();
            }
            catch { }
        }
        #endregion IPersistent Members

        private double _triggerInDelay;
        private bool _triggerOut;
    }

    /// <summary>
    /// GetState and SetState use these member names, through ToString, as keys, so renaming a
    /// member breaks loading of saved state.
    /// </summary>
    public enum SPTriggerState { TRIGGER_IN_ENABLED = 0, TRIGGER_IN_DELAY, TRIGGER_OUT_ENABLED, TRIGGER_OUT_DELAY, TRIGGER_POLARITY, TRIGGER_MODE };
}
