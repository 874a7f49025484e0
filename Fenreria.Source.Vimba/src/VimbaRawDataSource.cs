/*
 * Drives one Vimba camera as a raw data source. Connect gets the API and frame setter from the
 * core logic trunk, fills a name-keyed table of preset frame formats, picks a default and starts a
 * watcher thread. Each frame-format change goes through SetCurrentFrameFormat, which wraps the
 * frame setter call in pre, changed and post notifications to registered callbacks. License
 * characters are packed into a 32-bit value, XORed with a key that ComputeLicense derives from
 * model and serial, and stored as hex in the camera's DeviceUserID. When the camera drops, the
 * watcher waits until its serial is enumerated again, reconnects, and restores the saved format,
 * lens, gamma, trigger level and EGB state. Dispose sets a flag and signals the watcher so it can
 * exit.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.Vimba;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;

namespace Fenreria.Source.Vimba
{
    public class VimbaRawDataSource : RawDataSourceBase, IVimbaRawDataSource
    {
        /// <summary>
        /// Receives frame-format and CameraOnlineChanged notifications; every callback added here
        /// is also passed to base.AddCallback.
        /// </summary>
        private readonly ServerChangeCollection<IRawDataSourceChange> _rawDataSourceChangeCallbacks;
        private readonly ServerChangeCollection<IRawDataSourceLicenseChange> _licenseCallbacks;

        private ICoreLogicTrunk _vimbaTrunk;
        private IVimbaAPI _vimbaAPI;
        /// <summary>
        /// Assigned in Connect, so CurrentFrameFormat, CurrentFrameFormatName and any format change
        /// need a prior Connect; GetState checks it for null.
        /// </summary>
        private IVimbaFrameSetter _frameSetter;

        /// <summary>
        /// Presets are keyed by VimbaFormat.ToString() and the single custom format by the fixed
        /// key CustomROI; presets are added on connect and never removed.
        /// </summary>
        private readonly IDictionary<string, VimbaFormat> _supportedFormats;

        private string _firmwareVersion;
        /// <summary>
        /// Created anew by each StartCameraOfflineNotifier and set when the camera goes offline or
        /// on Dispose, which wakes the watcher thread.
        /// </summary>
        private AutoResetEvent _cameraReconnectResetEvent;

        public VimbaRawDataSource(ICoreLogicTrunk trunk) :
            base(trunk)
        {
            _vimbaTrunk = trunk;
            // The API is required, so construction fails with ArgumentException instead of keeping
            // a null that would fault later.
            _vimbaAPI = _vimbaTrunk.GetInterfaceX(VimbaInterfaces.API.ToString()) as IVimbaAPI;
            if (_vimbaAPI == null)
                throw new ArgumentException("VimbaRawDataSource cannnot get VIMBA_API from core logic trunk");

            _rawDataSourceChangeCallbacks = new ServerChangeCollection<IRawDataSourceChange>();
            _licenseCallbacks = new ServerChangeCollection<IRawDataSourceLicenseChange>();
            _supportedFormats = new Dictionary<string, VimbaFormat>();
            // Assigns the field rather than IsOnline, so no CameraOnlineChanged fires during
            // construction.
            _isOnline = false;
        }


        public override bool Connect(IDSInfo dsInfo)
        {
            try
            {
                // A repeated request for the serial number that is already connected and online
                // returns true without reconnecting or starting another watcher thread.
                if (_currentDSInfo?.SerialNumber == dsInfo.SerialNumber && IsOnline == true)
                    return true;

                // Going through the setter lets callbacks see the camera go offline, and the later
                // assignment from the API notifies them again if it comes online.
                IsOnline = false;

                _vimbaAPI.VimbaConnect(dsInfo.MachineName);
                // Fetched on each connect; every later frame-format call uses it.
                _frameSetter = _vimbaTrunk.GetInterfaceX(VimbaInterfaces.FRAMESETTER.ToString()) as IVimbaFrameSetter;

                _currentDSInfo = dsInfo;
                IsOnline = _vimbaAPI.VimbaCameraIsOnline;
                _firmwareVersion = _vimbaAPI.GetVimbaString(VimbaFeature.DeviceFirmwareVersion);
                _vimbaAPI.EnableCorrectionMode();

                // Presets must be loaded before SetCameraDefaults, because it picks its default
                // from the supported list.
                LoadPresetFrameFormats(dsInfo);
                SetCameraDefaults(dsInfo);

                StartCameraOfflineNotifier();
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false; IsOnline keeps whatever value was
                // assigned before the throw.
                _logger?.Error(ex, $"Connection to Vimba camera with serial number {dsInfo.SerialNumber} failed");
                return false;
            }

            // Reads the API flag again rather than IsOnline.
            return _vimbaAPI.VimbaCameraIsOnline;
        }

        /// <summary>
        /// Acts only when two or more formats are listed. For a source that IsSP504S matches, it
        /// applies the second listed name and sets 10 bits per pixel; for any other source it
        /// applies the first. With zero or one format the camera keeps its current format.
        /// </summary>
        private void SetCameraDefaults(IDSInfo dsInfo)
        {
            if (GetSupportedFrameFormats().Count > 1)
            {
                if (dsInfo.IsSP504S())
                {
                    SetFrameFormatByName(GetSupportedFrameFormats()[1]);
                    (_vimbaTrunk.GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as IVimbaBitsPerPixel).BitsPerPixel = 10;
                }
                else
                {
                    SetFrameFormatByName(GetSupportedFrameFormats()[0]);
                }
            }
        }

        /// <summary>
        /// Only sources matched by IsSP504S get presets; the others get an empty list, so only a
        /// custom format can be added for them. Keys already present are skipped, so reconnecting
        /// does not throw on Add.
        /// </summary>
        private void LoadPresetFrameFormats(IDSInfo dsInfo)
        {
            List<VimbaFormat> list = new List<VimbaFormat>();

            if (dsInfo.IsSP504S())
            {
                list = PresetVimbaFormats.SP504S;
            }

            foreach (VimbaFormat format in list)
            {
                if (!_supportedFormats.ContainsKey(format.ToString()))
                {
                    _supportedFormats.Add(new KeyValuePair<string, VimbaFormat>(format.ToString(), format));
                }
            }
        }

        /// <summary>
        /// Each stored format is listed by its own ToString, not by its key, so the CustomROI entry
        /// appears as its dimensions, and a custom format equal to a preset appears only once.
        /// </summary>
        public override IList<string> GetSupportedFrameFormats()
        {
            IList<string> formats = new List<string>();

            foreach (var vf in _supportedFormats.Values)
            {
                if (!formats.Contains(vf.ToString()))
                {
                    formats.Add(vf.ToString());
                }
            }

            return formats;
        }

        /// <summary>
        /// An exact key match is applied first. Any other name falls back to a stored CustomROI
        /// format, so an unknown name still returns true and applies the custom format whenever one
        /// exists; the result is false only when neither is found.
        /// </summary>
        public override bool SetFrameFormatByName(string strFormatName)
        {
            foreach (KeyValuePair<string, VimbaFormat> pair in _supportedFormats)
            {
                if (pair.Key == strFormatName)
                {
                    SetCurrentFrameFormat(pair.Value);
                    return true;
                }
            }

            const string customName = "CustomROI";
            if (_supportedFormats.ContainsKey(customName))
            {
                SetCurrentFrameFormat(_supportedFormats[customName]);
                return true;
            }

            return false;
        }

        private void SetCurrentFrameFormat(VimbaFormat item)
        {
            // Callbacks are told before the change; the changed and post-changed notifications
            // follow in that order after the frame setter call.
            _rawDataSourceChangeCallbacks.CallAll(cb => cb.FrameFormatPreChanged(this));

            _frameSetter.SetFrameFormat(item.Width, item.Height, item.OffsetX, item.OffsetY,
                                       item.BinningX, item.BinningY);

            _rawDataSourceChangeCallbacks.CallAll(cb => cb.FrameFormatChanged(this));
            _rawDataSourceChangeCallbacks.CallAll(cb => cb.FrameFormatPostChanged(this));
        }

        public override IDSInfo DataSourceInfo => _currentDSInfo;

        public override string CurrentFrameFormatName => _frameSetter.FrameFormat.ToString();

        public override IRawFrameFormat CurrentFrameFormat => _frameSetter.FrameFormat;

        public override bool SupportsAutoExposure => true;

        public override bool SupportsCustomFrameFormat => true;

        public void CheckVideoTrigger(ref IRawFrame rawFrame)
        {
            base.CheckVideoTrigger(ref rawFrame);
        }

        public void CheckPowerMeter(ref IRawFrame frame)
        {
            base.CheckPowerMeter(ref frame);
        }

        /// <summary>
        /// Rejects anything that is not a VimbaFormat. Only one custom format is kept: any earlier
        /// CustomROI entry is replaced, and the new one is applied through SetFrameFormatByName's
        /// exact key match.
        /// </summary>
        public override bool AddCustomFrameFormat(object frameFormatMetric)
        {
            if (!(frameFormatMetric is VimbaFormat v))
                return false;

            const string customName = "CustomROI";
            if (_supportedFormats.ContainsKey(customName))
                _supportedFormats.Remove(customName);

            _supportedFormats.Add(new KeyValuePair<string, VimbaFormat>(customName, v));

            return SetFrameFormatByName(customName);
        }

        public override bool BinningAffectsROIOffsets => true;

        /// <summary>
        /// Converts full-sensor values to binned units by integer division. Example: width 2000, x
        /// offset 101 and binning 2 give width 1000, offset 50 and binning 2 on both axes; a
        /// binning of 0 throws DivideByZeroException.
        /// </summary>
        public override bool SetROIFormat(IROIFormat format)
        {
            VimbaFormat v = new VimbaFormat(format.Width / format.Binning, format.Height / format.Binning,
                                                format.XOffset / format.Binning, format.YOffset / format.Binning,
                                                format.Binning, format.Binning);

            // A matching preset is applied, but the format is then stored and applied again as
            // CustomROI below, so the change callbacks fire twice and the return value comes from
            // the custom path.
            if (_supportedFormats.ContainsKey(v.ToString()))
            {
                SetFrameFormatByName(v.ToString());
            }

            return AddCustomFrameFormat(v);
        }

        /// <summary>
        /// Empty until a Connect has read the firmware string.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                if (_firmwareVersion == null)
                    return string.Empty;

                return _firmwareVersion;
            }
        }

        /// <summary>
        /// Holds eight license characters; index 7 must equal index 0 for a decoded value to be
        /// accepted. The getter replaces this array on every read.
        /// </summary>
        private char[] _licenses = { 'P', '?', '?', '?', '?', '?', '?', '?' };
        /// <summary>
        /// Has sixteen entries indexed by a 4-bit nibble: decoding picks _xcode[nibble], and
        /// encoding uses IndexOf, which returns the first match for a repeated character.
        /// </summary>
        private readonly List<char> _xcode = new List<char>()
                                                 {
                                                     '?', 'S', 'P', 'B', 'L', 'M', 'x', 'x',
                                                     'x', 'x', 'x', 'x', 'N', 'W', '2', 'D'
                                                 };

        /// <summary>
        /// Each read queries the camera. It falls back to all '?' when DeviceUserID cannot be read,
        /// has fewer than eight characters, or does not parse as hex.
        /// </summary>
        protected override char[] LicenseChars
        {
            get
            {
                const char WATCHMETER = 'W';
                var empty_license = "";

                _licenses = new char[] { '?', '?', '?', '?', '?', '?', '?', '?' };
                try
                {
                    empty_license = _vimbaAPI.GetVimbaString(VimbaFeature.DeviceUserID);
                    empty_license = empty_license.Substring(0, 8).ToUpper(); // expecting 8 hex chars
                }
                catch
                {
                    return _licenses;
                }

                // A DeviceUserID that contains this computed string sets only index 2 and skips
                // the XOR decoding.
                string BWCheck = Cryptography.ComputeLicense(_currentDSInfo.ModelNumber + _currentDSInfo.SerialNumber + "BEAMWATCH");
                if (empty_license.Contains(BWCheck))
                {
                    _licenses[2] = WATCHMETER;
                    return _licenses;
                }

                UInt32 licenseValue;
                try
                {
                    var fromCamera = Convert.ToUInt32(empty_license, 16);
                    var sn = Cryptography.ComputeLicense(_currentDSInfo.ModelNumber + _currentDSInfo.SerialNumber + "Fenreria");
                    var forCamera = Convert.ToUInt32(sn, 16);
                    // XOR with the key built from model and serial undoes the same XOR applied in
                    // the setter.
                    licenseValue = fromCamera ^ forCamera;
                }
                catch
                {
                    return _licenses;
                }

                if ((licenseValue & 0xFF000000) == 0x64000000)  // 64 is 'd'
                {
                    // This form carries three characters in the low three bytes; indices 4 to 7
                    // stay '?'.
                    _licenses[0] = 'D';
                    _licenses[1] = (char)((licenseValue >> 0x10) & 0xFF);
                    _licenses[2] = (char)((licenseValue >> 0x08) & 0xFF);
                    _licenses[3] = (char)((licenseValue >> 0x00) & 0xFF);
                }
                else
                {
                    // Each of the eight nibbles, most significant first, picks one character; for
                    // example, 0x10000001 gives _xcode[1], then six times _xcode[0], then
                    // _xcode[1].
                    var licenses = new char[8];
                    for (int i = 0; i < 8; i++)
                    {
                        int nibble = (int)((licenseValue >> ((7 - i) * 4)) & 0xF);
                        licenses[i] = _xcode[nibble];
                    }
                    // The first and last characters must match; on a mismatch the decoded
                    // characters are discarded and all '?' is returned.
                    if (licenses[0] != licenses[7])
                        return _licenses;

                    _licenses = licenses;
                }

                return _licenses;
            }
            set
            {
                // Writes while offline are dropped and only the message is set; this is the only
                // assignment of _licensingMsg.
                if (_vimbaAPI.VimbaCameraIsOnline == false)
                {
                    _licensingMsg = "No camera is connected";
                    return;
                }
                // The caller's array becomes the field, and its index 7 is overwritten with index
                // 0 so the getter's check passes; value needs at least eight characters.
                _licenses = value;
                _licenses[7] = _licenses[0];
                UInt32 licenseValue = 0;
                if (_licenses[0] == 'D')
                {
                    // Puts 0x64 in the top byte and characters 1 to 3 in the lower three bytes,
                    // matching the getter's layout.
                    licenseValue = 0x64000000 |
                                       (((UInt32)_licenses[1]) << 0x10) |
                                       (((UInt32)_licenses[2]) << 0x08) |
                                       ((UInt32)_licenses[3]);
                }
                else
                {
                    // Each character's IndexOf in _xcode becomes one nibble, most significant
                    // first. The mask keeps just that nibble, so a character missing from the
                    // table (IndexOf returns -1) becomes 0xF there.
                    UInt32 nibble_mask = 0xF0000000;
                    for (int i = 0; i < 8; i++)
                    {
                        var nibble = _xcode.IndexOf(_licenses[i]);
                        licenseValue |= (UInt32)(nibble << ((7 - i) * 4)) & nibble_mask;
                        nibble_mask >>= 4;
                    }
                }

                var sn = Cryptography.ComputeLicense(_currentDSInfo.ModelNumber + _currentDSInfo.SerialNumber +
                                                                       "Fenreria");
                var forCamera = Convert.ToUInt32(sn, 16);
                // XOR with the model-and-serial key, then formatted as eight uppercase hex digits.
                UInt32 sendToCamera = licenseValue ^ forCamera;
                string sendString = sendToCamera.ToString("X8");
                string preserveNonLicense = "";
                // For a 16-character value, the characters from index 8 on are appended after the
                // license hex, so that part of DeviceUserID is kept.
                if (value.Length == 16)
                {
                    preserveNonLicense = new String(value.SubArray(8, value.Length - 8));
                }
                _vimbaAPI.SetVimbaString(VimbaFeature.DeviceUserID, sendString + preserveNonLicense);
            }
        }

        private string _licensingMsg;
        protected override string LicensingResultString => _licensingMsg;

        /// <summary>
        /// The non-short-circuit | makes base.AddCallback run even when the local add succeeds; the
        /// result is true if either one accepted the callback.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            bool retVal = false;

            if (callback is IRawDataSourceChange)
                retVal = _rawDataSourceChangeCallbacks.AddCallback(callback as IRawDataSourceChange);
            return retVal | base.AddCallback(callback);
        }

        /// <summary>
        /// Sends the current online state, frame format and supported format list to this one
        /// callback, then runs the base refresh.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
            (callback as IRawDataSourceChange)?.CameraOnlineChanged(this);
            (callback as IRawDataSourceChange)?.FrameFormatChanged(this);
            (callback as IRawDataSourceChange)?.SupportedFrameFormatsChanged(this);

            base.EventRefresh(callback);
        }

        /// <summary>
        /// Mirrors AddCallback: both the local collection and the base are asked to remove the
        /// callback.
        /// </summary>
        public override bool RemoveCallback(IServerChange callback)
        {
            bool retVal = false;
            if (callback is IRawDataSourceChange)
                retVal = _rawDataSourceChangeCallbacks.RemoveCallback(callback as IRawDataSourceChange);
            return retVal | base.RemoveCallback(callback);
        }

        /// <summary>
        /// The frame format is copied into a VimbaFormat only once connected; gamma, lens and video
        /// trigger level are always stored.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();
            if (_frameSetter is not null)
            {
                state[VimbaRawDataSourceState.CURRENT_FRAME_FORMAT.ToString()] = new VimbaFormat(CurrentFrameFormat.Width, CurrentFrameFormat.Height, CurrentFrameFormat.OffsetX, CurrentFrameFormat.OffsetY, CurrentFrameFormat.BinningX, CurrentFrameFormat.BinningY);
            }
            state[VimbaRawDataSourceState.GAMMA.ToString()] = Gamma;
            state[VimbaRawDataSourceState.LENS.ToString()] = Lens;
            state[VimbaRawDataSourceState.VIDEOTRIGGERLEVEL.ToString()] = VideoTriggerLevel;
            return state;
        }

        /// <summary>
        /// Each key is optional. A matching preset is applied, and the format is then stored and
        /// applied as CustomROI in every case. A failed cast or call silently stops the remaining
        /// restores, so a bad frame format skips lens, gamma and trigger level.
        /// </summary>
        public void SetState(IPersistentStateDictionary state)
        {
            try
            {
                if (state.ContainsKey(VimbaRawDataSourceState.CURRENT_FRAME_FORMAT.ToString()))
                {
                    VimbaFormat vf = (VimbaFormat)state[VimbaRawDataSourceState.CURRENT_FRAME_FORMAT.ToString()];
                    if (_supportedFormats.ContainsKey(vf.ToString()))
                    {
                        SetFrameFormatByName(vf.ToString());
                    }
                    AddCustomFrameFormat(vf);
                }
                if(state.ContainsKey(VimbaRawDataSourceState.LENS.ToString()))
                {
                    Lens = (bool)state[VimbaRawDataSourceState.LENS.ToString()];
                }
                if(state.ContainsKey(VimbaRawDataSourceState.GAMMA.ToString()))
                {
                    Gamma = (double)state[VimbaRawDataSourceState.GAMMA.ToString()];
                }
                if(state.ContainsKey(VimbaRawDataSourceState.VIDEOTRIGGERLEVEL.ToString()))
                {
                    VideoTriggerLevel = (int)state[VimbaRawDataSourceState.VIDEOTRIGGERLEVEL.ToString()];
                }
            }
            catch
            {
            }
        }

        #region Surprise camera removal

        /// <summary>
        /// Callbacks fire only on an actual change; assigning the same value does nothing.
        /// </summary>
        public bool IsOnline 
        {
            get => _isOnline;
            set
            {
                if (_isOnline == value)
                    return;

                _isOnline = value;
                _rawDataSourceChangeCallbacks.CallAll(cb => cb.CameraOnlineChanged(this));
            }
        }

        /// <summary>
        /// Starts a thread that subscribes to the API's connection-change event and blocks on the
        /// reset event. When woken, the thread either marks the source offline during Dispose or
        /// waits for the camera to return. WaitForReturnOfCamera calls this method again after
        /// reconnecting, so each outage ends one thread and starts the next.
        /// </summary>
        private void StartCameraOfflineNotifier()
        {
            _cameraReconnectResetEvent = new AutoResetEvent(false);
            GetState(); // just to grab the current setup

            new Thread(() => 
            {
                _vimbaAPI.CameraConnectionChanged += CameraConnectionChanged;

                try
                {
                    // Blocks until CameraConnectionChanged reports offline or Dispose sets the
                    // event.
                    _cameraReconnectResetEvent.WaitOne();

                    if (_vimbaDisposing) 
                    {
                        // Dispose waits until IsOnline is false, so this assignment lets it
                        // finish.
                        IsOnline = false;
                        return;
                    }

                    WaitForReturnOfCamera();
                }
                catch (Exception ex)
                {
                    // Failures here, such as a missing enumerator or EGB interface, are logged and
                    // end the thread without reconnecting.
                    _logger?.Error(ex, "Failed to handle a surprise removal");
                }
            }) { Name = "StartCameraOfflineNotifier" }.Start();
        }

        /// <summary>
        /// Runs on whatever thread raises the event. Only an offline report wakes the watcher; a
        /// return to online only updates IsOnline.
        /// </summary>
        private void CameraConnectionChanged(object sender, EventArgs e)
        {
            if (!(sender is IVimbaAPI))
                throw new InvalidOperationException("Expected IVimbaAPI this fire this event");

            IsOnline = _vimbaAPI.VimbaCameraIsOnline;

            if (!IsOnline)
                _cameraReconnectResetEvent.Set();
        }

        /// <summary>
        /// Polls the enumerator once a second until the connected serial number is listed, checking
        /// the dispose flag after each pass. It then saves this source's state and the EGB state,
        /// tries VimbaConnect up to 10 times 100 ms apart, and restores both states. Returns false
        /// on dispose or when all 10 attempts fail; the caller ignores the result.
        /// </summary>
        private bool WaitForReturnOfCamera()
        {
            bool foundCamera = false;
            const int retryCount = 10;

            while (!foundCamera)
            {
                Thread.Sleep(1000); // yes, this takes a while to fully recover.

                var enumerator = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.ENUMERATOR.ToString()) as IRawDataSourceEnumerator;
                var dataSourceList = enumerator.EnumerateDataSources();
                foreach (var ds in dataSourceList)
                {
                    if (ds.SerialNumber == _currentDSInfo.SerialNumber)
                    {
                        foundCamera = true;
                        Thread.Sleep(1000); // yes, this takes a while to fully recover.
                        break;
                    }
                }

                // app shutdown while we are waiting for a reconnection
                if (_vimbaDisposing)
                    return false;
            }

            var thisState = GetState();
            var egb = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IVimbaEGB;
            var egbState = egb.GetState();
            int i;
            for (i = 0; i < retryCount; i++)
            {
                _vimbaAPI.VimbaConnect(_currentDSInfo.MachineName);
                if (_vimbaAPI.VimbaCameraIsOnline)
                {
                    // A new watcher is started for the next outage before state is restored.
                    StartCameraOfflineNotifier();
                    break;
                }
                Thread.Sleep(100);
            }

            // i reaches retryCount only when no attempt broke out of the loop.
            if (i == retryCount)
                return false;

            SetState(thisState);
            egb.SetState(egbState);

            return true;
        }

        /// <summary>
        /// Set by Dispose and read by the watcher thread to stop waiting.
        /// </summary>
        bool _vimbaDisposing;

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // when the camera is REALLY disconnected from the computer, this thread will refuse to 
            // shutdown without a little help. This code sets state to not waiting for camera, and waits for the thread 
            // to terminate.
            try
            {
                // The flag is set before the event is signalled, so the woken thread sees it and
                // exits.
                _vimbaDisposing = true;
                _vimbaAPI.CameraConnectionChanged -= CameraConnectionChanged;
                _cameraReconnectResetEvent?.Set();

                // Waits until the watcher thread sets IsOnline to false.
                while (IsOnline)
                    Thread.Sleep(10);
            }
            catch { }

            // Errors in the shutdown step above are swallowed, so base.Dispose still runs.
            base.Dispose(disposing);
        }
        #endregion
    }
}
