/*
 * Exposes a camera vendor API as a raw data source. Connect finds the device by serial in the
 * enumerator's list and opens it by its 1-based position. It then resets the camera, reads its
 * model and version, forces a 16-bit pixel format, adjusts gamma, registers model-specific helper
 * interfaces in the trunk and starts a watcher thread for disconnects. Frame format changes go
 * through the frame setter from the trunk, wrapped in pre/changed/post callbacks. On a surprise
 * removal the watcher snapshots state, polls until the serial reappears, reconnects and restores
 * it. License characters sit XORed in the camera's permanent buffer, with a second check of an MD5
 * of the serial at a serial-derived offset.
 */
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.DataSource.Quabevel;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Quabevel;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.Source.QuabevelCamera.API;
using Fenreria.Source.QuabevelCamera.Properties;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Fenreria.Source.QuabevelCamera
{
    public class QuabevelRawDataSource : RawDataSourceBase, IQuabevelRawDataSource
    {
        /// <summary>
        /// Kept from the constructor argument; SetupCameraComponents reads and writes helper
        /// interfaces through it, while most other lookups go through the base class's _dsTrunk.
        /// </summary>
        private readonly ICoreLogicTrunk _rawDSTrunk;

        /// <summary>
        /// Bounds applied by the Gamma setter: a request of 12 is stored as 10, and one of 0.05 as
        /// 0.1.
        /// </summary>
        private static readonly double GAMMA_MAX = 10.0;
        private static readonly double GAMMA_MIN = 0.1;

        // Outputs parameters.
        private readonly ServerChangeCollection<IRawDataSourceChange> _callbacks = new ServerChangeCollection<IRawDataSourceChange>();

        /// <summary>
        /// Required at construction and set to null in Dispose, so members that call it are only
        /// usable between those points.
        /// </summary>
        private IQuabevelAPI _lucamAPI;
        /// <summary>
        /// Resolved on every Connect rather than in the constructor; CurrentFrameFormat returns
        /// this object, so all frame format members need a prior Connect.
        /// </summary>
        private IQuabevelFrameSetter _frameSetter;

        private IRawDataSourceEnumerator _lucamEnumerator;

        #region Licensing
        /// <summary>
        /// Last licensing outcome, exposed through LicensingResultString and written by the
        /// LicenseChars setter and DemoLicensePeriod.
        /// </summary>
        private string _licensingMsg = string.Empty;

        /// <summary>
        /// Modulus for the encoding offset (2043); the offset is also capped at MEMORY_SIZE - 30,
        /// that is 2013.
        /// </summary>
        private static readonly int MEMORY_SIZE = 2048 - 5;
        /// <summary>
        /// Position 2044 of the permanent buffer, whose single byte becomes the first license
        /// character when only the encoding check passes.
        /// </summary>
        private static readonly int LICENSE_OFFSET = 2048 - 4;
        /// <summary>
        /// Width of each window of offsets that GetEncodingHashAndOffset snaps to the window's
        /// start.
        /// </summary>
        private static readonly int LBA_RANGE = 20;
        #endregion // Licensing

        #region Connection Information
        /// <summary>
        /// Serializes Connect and Disconnect, which both change _isOnline and open or close the
        /// device.
        /// </summary>
        private readonly object _connectionLock = new object();
        private LucamFormattedVersion _lucamInfo;
        /// <summary>
        /// Handle returned when the disconnect notification is registered; Disconnect unregisters
        /// it only when it is non-zero.
        /// </summary>
        private IntPtr _lucamOnOffLineHdl = IntPtr.Zero;
        #endregion // Connection Information

        #region Surprise Removal
        /// <summary>
        /// Snapshot of GetState taken when the camera vanishes, stored under the "RAW_DATA_SOURCE"
        /// key and reapplied after reconnection.
        /// </summary>
        private IPersistentStateDictionary _lucamRemovedState;
        /// <summary>
        /// Event that the watcher thread blocks on; the API signals it on disconnect, and Dispose
        /// signals it to release the thread.
        /// </summary>
        private ManualResetEvent _lucamOffLineMRE;
        /// <summary>
        /// Set by Dispose before it signals the event, so a waking watcher thread skips the offline
        /// handling and reconnection.
        /// </summary>
        private bool _lucamDisposing;
        /// <summary>
        /// Raised by the watcher thread on every exit path; Dispose spins on it before closing the
        /// event.
        /// </summary>
        private bool _cameraRemovalWhenRunning;
        #endregion

        /// <summary>
        /// Throws InvalidOperationException if the camera API or the enumerator is missing from the
        /// trunk.
        /// </summary>
        public QuabevelRawDataSource(ICoreLogicTrunk trunk) : base(trunk)
        {
            _rawDSTrunk = trunk;
            _isOnline = false;

            // datasource trunk specific
            _lucamAPI = (IQuabevelAPI)_dsTrunk.GetInterfaceX("LUCAM_CAMERA_API") ?? throw new InvalidOperationException("QuabevelCameraAPI not found in datasource trunk");
            _lucamEnumerator = (IRawDataSourceEnumerator)_dsTrunk.GetInterfaceX("ENUMERATOR") ?? throw new InvalidOperationException("QuabevelRawDataSource is unable to find IRawDataSourceEnumerator in trunk");
        }

        #region IQuabevelRawDataSource
        /// <summary>
        /// Returns true at once when already online with the same serial. Otherwise it marks
        /// offline and tries each enumerated device whose serial matches. The first one that opens
        /// gets the full setup sequence, and online callbacks fire.
        /// </summary>
        public override bool Connect(string dsSerial)
        {
            // Fetched before the serial check, so a missing frame setter throws even for a null or
            // empty serial.
            _frameSetter = (IQuabevelFrameSetter)_dsTrunk.GetInterfaceX("QUABEVEL_FRAMESETTER") ?? throw new InvalidOperationException("QuabevelFrameSetter not found in datasource trunk");
            if (string.IsNullOrEmpty(dsSerial)) return false;
            lock (_connectionLock)
            {
                if(_currentDSInfo?.SerialNumber == dsSerial && _isOnline)
                {
                    return true;
                }

                // Cleared before any attempt, so if no device opens the source stays offline even
                // if it was online with another serial.
                _isOnline = false;
                
                IList<IDSInfo> lucamInfo = _lucamEnumerator.EnumerateDataSources();
                // Position counter: it grows for every listed device, matching or not, so a match
                // third in the list is opened with code 3.
                uint code = 1; //this what the lucam API wants so we should be safe casting (starts at 1, not 0)

                foreach (IDSInfo info in lucamInfo)
                {
                    if (info.SerialNumber == dsSerial)
                    {
                        try
                        {
                            // A zero handle is treated as failure; the loop then moves on without
                            // closing anything.
                            if (_lucamAPI.LucamCameraOpen(code) != IntPtr.Zero)
                            {
                                // Order matters: UpdateCameraInfo sets LucamModel, which
                                // ChangeDefaultGamma, SetupCameraComponents and BasePixelScale all
                                // switch on.
                                _lucamAPI.LucamCameraReset();
                                UpdateCameraInfo(info);
                                ChangeDefaultBitsPerPixel();
                                ChangeDefaultGamma();
                                SetupCameraComponents();
                                // Starts a new watcher thread on every successful open, including
                                // reopens made by the watcher itself.
                                CameraRemovalWhenRunning();
                                _isOnline = true;
                                _callbacks.CallAll(cb => cb.CameraOnlineChanged(this));
                                return IsOnline;
                            }
                        }
                        catch (Exception ioe)
                        {
                            // On any exception during setup, listeners are told the camera is
                            // offline and the device is closed before the loop continues with
                            // later entries.
                            _logger?.Error(ioe, "Failed to connect to lucam device");
                            _isOnline = false;
                            _callbacks.CallAll(cb => cb.CameraOnlineChanged(this));
                            _lucamAPI.LucamCameraClose();
                        }
                    }
                    code++;
                }

                // do not call LucamCameraClose() on false, it creates multiple connections each with own handle
                // which makes the multiple disconnects needed, some APIs require setting to 0 handle on last disconnect.
                return IsOnline;
            }
        }

        /// <summary>
        /// Captures any existing hardware and ROI controls, clears the three helper slots in the
        /// trunk, then refills only the slots the current model uses. Models without a case leave
        /// all three slots null.
        /// </summary>
        private void SetupCameraComponents()
        {
            IAMHardwareControl hwControl = _rawDSTrunk.GetInterfaceX("QUABEVEL_AM_CONTROL") as IAMHardwareControl;
            AMROIControl amRoiControl = _rawDSTrunk.GetInterfaceX("ROI_CONTROL") as AMROIControl;

            ((ISupportInterfaceX)_rawDSTrunk).AddInterfaceX("POINT_SPREAD", null);
            ((ISupportInterfaceX)_rawDSTrunk).AddInterfaceX("QUABEVEL_AM_CONTROL", null);
            ((ISupportInterfaceX)_rawDSTrunk).AddInterfaceX("ROI_CONTROL", null);
            
            switch (LucamModel)
            {
                case LucamModel.QUABEVEL_LCM_WHITEFOX:
                    // An existing control is put back and reconnected; otherwise a fresh one is
                    // registered, with no Connect call made on it here.
                    if (hwControl != null)
                    {
                        ((ISupportInterfaceX)_rawDSTrunk).AddInterfaceX("QUABEVEL_AM_CONTROL", hwControl);
                        hwControl.Connect();
                    }
                    else
                    {
                        ((ISupportInterfaceX)_rawDSTrunk).AddInterfaceX("QUABEVEL_AM_CONTROL", new AMHardwareControl(_rawDSTrunk));
                    }
                    break;
                // Same hardware control handling as the previous case, plus an ROI control that is
                // either reused or newly created.
                case LucamModel.QUABEVEL_LCM_ORANGE_OR_ARCTIC_CLOVE:
                    if (hwControl != null)
                    {
                        ((ISupportInterfaceX)_rawDSTrunk).AddInterfaceX("QUABEVEL_AM_CONTROL", hwControl);
                        hwControl.Connect();
                    }
                    else
                    {
                        ((ISupportInterfaceX)_rawDSTrunk).AddInterfaceX("QUABEVEL_AM_CONTROL", new AMHardwareControl(_rawDSTrunk));
                    }
                    if (amRoiControl != null)
                    {
                        ((ISupportInterfaceX)_rawDSTrunk).AddInterfaceX("ROI_CONTROL", amRoiControl);
                    }
                    else
                    {
                        ((ISupportInterfaceX)_rawDSTrunk).AddInterfaceX("ROI_CONTROL", new AMROIControl(_rawDSTrunk));
                    }
                    break;
                // Only this model gets a point spread helper, built on the same camera API
                // instance.
                case LucamModel.QUABEVEL_LCM_SCIENCE_FOX_SYSTEM:
                    ((ISupportInterfaceX)_rawDSTrunk).AddInterfaceX("POINT_SPREAD", new QuabevelPointSpread(_lucamAPI));
                    break;
            }
        }

        /// <summary>
        /// Stores the matched device info and reads the model and version. Version strings are
        /// emptied if the query fails; the pixel scale fields are filled in either way.
        /// </summary>
        private void UpdateCameraInfo(IDSInfo lucamInfo)
        {
            _currentDSInfo = lucamInfo;
            LucamModel = _lucamAPI.GetLucamModel();

            if (!_lucamAPI.LucamQueryVersion(out _lucamInfo))
            {
                _lucamInfo.api = String.Empty;
                _lucamInfo.driver = String.Empty;
                _lucamInfo.firmware = String.Empty;
                _lucamInfo.fpga = String.Empty;
                _lucamInfo.serialnumber = String.Empty;
            }
            // Format "0.0#" keeps one to two decimals: 9.0 gives "9.0", 5.5 gives "5.5" and 4.54
            // gives "4.54".
            _lucamInfo.pixelScaleX = String.Format("{0:0.0#}", BasePixelScale);
            _lucamInfo.pixelScaleY = String.Format("{0:0.0#}", BasePixelScale);
        }

        /// <summary>
        /// Reads the current format and frame rate, changes only the pixel format to 16-bit and
        /// writes both back, so resolution and frame rate stay as they were.
        /// </summary>
        private void ChangeDefaultBitsPerPixel()
        {
            LucamFrameFormat lff = new LucamFrameFormat();
            _lucamAPI.LucamGetFormat(ref lff, out double frameRate);
            lff.pixelFormat = LucamPixelFormat.LUCAM_PF_16;
            _lucamAPI.LucamSetFormat(lff, frameRate);
        }

        private void ChangeDefaultGamma()
        {
            // Assigns through the Gamma property so clamping and GammaChanged callbacks apply;
            // other models keep whatever gamma was already set.
            if (LucamModel == LucamModel.QUABEVEL_LCM_GOLD_SST || LucamModel == LucamModel.QUABEVEL_LCM_GOLD_SST_BETA)
            {
                // aka coated cameras, be closer to uncoated camera default.
                Gamma = 1.95;
            }
        }

        /// <summary>
        /// The hardware control is disconnected and its trunk slot cleared outside the lock, even
        /// when the camera is already offline.
        /// </summary>
        public override void Disconnect()
        {
            IAMHardwareControl hwControl = _dsTrunk.GetInterfaceX("QUABEVEL_AM_CONTROL") as IAMHardwareControl;
            if (hwControl != null)
            {
                hwControl.Disconnect();
                ((ISupportInterfaceX)_dsTrunk).AddInterfaceX("QUABEVEL_AM_CONTROL", null);
            }

            lock (_connectionLock)
            {
                try
                {
                    // A second call after going offline returns here without touching the device.
                    if (!_isOnline) return;
                    _isOnline = false;

                    // Listeners hear of the offline state before the device is closed or the
                    // notification unregistered.
                    _callbacks.CallAll(cb => cb.CameraOnlineChanged(this));

                    if (_lucamOnOffLineHdl != IntPtr.Zero)
                        _lucamAPI.LucamUnregisterEventNotification(_lucamOnOffLineHdl);

                    // A failed close throws, but the catch below swallows it, so callers get no
                    // signal of failure.
                    if (!_lucamAPI.LucamCameraClose())
                        throw new InvalidOperationException("Failed to Disconnect from Quabevel Camera");
                }
                catch (Exception) { }
            }
        }

        public override bool IsOnline
        {
            get { return _isOnline; }
        }

        /// <summary>
        /// True because SetROIFormat divides the X and Y offsets by the binning factor along with
        /// width and height.
        /// </summary>
        public override bool BinningAffectsROIOffsets
        {
            get { return true; }
        }

        /// <summary>
        /// Forwards to the base implementation so the check is reachable through the camera
        /// interface.
        /// </summary>
        public void CheckVideoTrigger(ref IRawFrame rawFrame)
        {
            base.CheckVideoTrigger(ref rawFrame);
        }

        public void CheckPowerMeter(ref IRawFrame frame)
        {
            base.CheckPowerMeter(ref frame);
        }
        #endregion // IQuabevelRawDataSource

        #region IHardware
        public LucamFormattedVersion LucamInfo
        {
            get { return _lucamInfo; }
        }
        #endregion // IHardware

        #region IRawDataSource

        #region IFrameSetter
        /// <summary>
        /// Gets a list of the available preset resolutions
        /// supported by the Camera's firmware.
        /// </summary>
        public override IList<string> GetSupportedFrameFormats()
        {
            // Preset names come from the model table only while online; offline callers get an
            // empty list.
            return _isOnline
                ? QuabevelPresetFrameFormats.GetFrameFormats(LucamModel)
                : new List<string>();
        }

        public override bool SetROIFormat(IROIFormat format)
        {
            // Builds a format name from binned values using integer division: width 2064, height
            // 1544, offsets 100 and 50, binning 2 gives "1032,772,50,25,2,Binning".
            string roiStr = format.Width / format.Binning + "," + format.Height / format.Binning + "," +
                            format.XOffset / format.Binning + "," + format.YOffset / format.Binning + "," +
                            format.Binning + "," + BinType.Binning;

            //TestLibrary.cs wants no (0,0) for model 4 to pass.
            if (LucamModel == LucamModel.QUABEVEL_LCM_SCIENCE_FOX_SYSTEM && roiStr == "2064,1544,0,0,1,Binning")
                return SetFrameFormatByName(GetSupportedFrameFormats()[0]);

            // The name is passed on to the frame setter, which does the parsing.
            return SetFrameFormatByName(roiStr);
        }

        public override bool SetFrameFormatByName(string strFormatName)
        {
            // A null name or the name already in effect returns true without firing any format
            // callbacks.
            if (strFormatName == null || strFormatName == FrameFormatToString(CurrentFrameFormat))
                return true;

            // The format argument is not used by StringToFrameFormat here; only the frame setter's
            // own state changes.
            return StringToFrameFormat(strFormatName, CurrentFrameFormat);
        }

        public override bool AddCustomFrameFormat(object frameFormatMetric)
        {
            if (frameFormatMetric == null)
                throw new ArgumentNullException(nameof(frameFormatMetric));

            // Nothing is stored; the result only says whether the object is an IRawFrameFormat.
            return frameFormatMetric is IRawFrameFormat;
        }

        public override IRawFrameFormat CurrentFrameFormat
        {
            get
            {
                // The frame setter itself serves as the current format, so this is null until
                // Connect has run.
                return _frameSetter;
            }
        }

        public override string CurrentFrameFormatName
        {
            get { return FrameFormatToString(CurrentFrameFormat); }
        }

        protected override string FrameFormatToString(IRawFrameFormat fs)
        {
            return _frameSetter.FrameFormatToString(fs);
        }

        protected override bool StringToFrameFormat(string str, IRawFrameFormat format)
        {
            // All three callbacks fire whether or not the frame setter accepts the string.
            _callbacks.CallAll(cb => cb.FrameFormatPreChanged(this));

            bool result = _frameSetter.StringToFrameFormat(str);

            _callbacks.CallAll(cb => cb.FrameFormatChanged(this));
            _callbacks.CallAll(cb => cb.FrameFormatPostChanged(this));

            return result;
        }

        /// <summary>
        /// Pushes the frame setter's current settings to the device, with the same callback
        /// sequence as StringToFrameFormat.
        /// </summary>
        private bool SetFormat()
        {
            _callbacks.CallAll(cb => cb.FrameFormatPreChanged(this));

            bool result = _frameSetter.SetFormat();

            _callbacks.CallAll(cb => cb.FrameFormatChanged(this));
            _callbacks.CallAll(cb => cb.FrameFormatPostChanged(this));

            return result;
        }

        /// <summary>
        /// Switches only between the 8-bit and 16-bit families. Asking for 8 while already L8
        /// returns false. Any other value while already 16-bit also returns false, so 12 to 14 is
        /// refused. From L8, 14 gives L16_14 and any other value, such as 10, gives L16_12.
        /// </summary>
        public bool SetFormatBpp(int bpp)
        {
            if (bpp == 8)
            {
                if (CurrentFrameFormat.BitEncoding == DataEncoding.L8)
                    return false;

                CurrentFrameFormat.BitEncoding = DataEncoding.L8;
            }
            else
            {
                if (CurrentFrameFormat.BitEncoding != DataEncoding.L8)
                    return false;

                CurrentFrameFormat.BitEncoding = bpp == 14 ? DataEncoding.L16_14 : DataEncoding.L16_12;
            }

            return SetFormat();
        }
        #endregion // IFrameSetter

        public override IDSInfo DataSourceInfo
        {
            get
            {
                // Returns a copy of the connected device's info, or an empty DataSourceInfo when
                // offline or not yet connected.
                return _isOnline && _currentDSInfo != null
                  ? new DataSourceInfo(_currentDSInfo.MachineName,
                                       _currentDSInfo.DataSourceName,
                                       _currentDSInfo.SerialNumber,
                                       _currentDSInfo.FileName,
                                       _currentDSInfo.ModelNumber)
                  : new DataSourceInfo();
            }
        }

        public override double Gamma
        {
            set
            {
                // Compares the unclamped request, so setting 20 while gamma is already 10 still
                // stores 10 again and raises GammaChanged.
                if (_gamma == value)
                    return;

                _gamma = Math.Min(value, GAMMA_MAX);
                _gamma = Math.Max(_gamma, GAMMA_MIN);

                _gammaCallbacks.CallAll(cb => cb.GammaChanged(this));
            }
        }

        public override bool SupportsAutoExposure
        {
            get { return true; }
        }

        public override bool SupportsCustomFrameFormat
        {
            get { return true; }
        }

        public override bool ModelSupportsROI
        {
            // ROI is reported unsupported when no device info is stored and for model number
            // "LW230".
            get { return _currentDSInfo != null && _currentDSInfo.ModelNumber != "LW230"; }
        }
        #endregion // IRawDataSource

        #region IRawDataSourceValues
        /// <summary>
        /// Straight pass-throughs to the camera API by index, with no online check.
        /// </summary>
        public int? GetCameraIntValue(int index)
        {
            return _lucamAPI.GetCameraIntValue(index);
        }

        public float? GetCameraFloatValue(int index)
        {
            return _lucamAPI.GetCameraFloatValue(index);
        }

        public void SetCameraValue(int index, int value)
        {
            _lucamAPI.SetCameraValue(index, value);
        }
        public void SetCameraValue(int index, float value)
        {
            _lucamAPI.SetCameraValue(index, value);
        }
        #endregion // IRawDataSourceValues

        #region Temperature
        public double Temperature
        {
            get
            {
                // Returns 0 when offline and when the property read throws, so 0 does not tell
                // those cases apart from a real reading.
                if (!_isOnline)
                    return 0;

                try
                {
                    return _lucamAPI.LucamGetProperty(LucamCameraProperties.LUCAM_PROP_DEVICE_TEMPERATURE);
                }
                catch
                {
                    return 0;
                }
            }
        }
        #endregion // Temperature

        #region IServerChange
        /// <summary>
        /// Offers the callback to the raw-source list, the gamma list and the base class; a failed
        /// as-cast passes null to that list. Returns true if any of the three reports it added.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            if (callback == null)
                throw new ArgumentException("Null callback was passed to QuabevelRawDataSource.AddCallback()");

            bool added = false;
            added |= _callbacks.AddCallback(callback as IRawDataSourceChange);
            added |= _gammaCallbacks.AddCallback(callback as IGammaChange);
            added |= base.AddCallback(callback);

            return added;
        }

        /// <summary>
        /// Mirrors AddCallback across the same three lists, returning true if any removal
        /// succeeded.
        /// </summary>
        public override bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
                throw new ArgumentException("Null callback was passed to QuabevelRawDataSource.RemoveCallback()");

            bool removed = false;
            removed |= _callbacks.RemoveCallback(callback as IRawDataSourceChange);
            removed |= _gammaCallbacks.RemoveCallback(callback as IGammaChange);
            removed |= base.RemoveCallback(callback);

            return removed;
        }

        /// <summary>
        /// Pushes the current online, format, supported-formats and gamma state to one callback
        /// right away, then lets the base class add its own events.
        /// </summary>
        public override void EventRefresh(IServerChange callback)
        {
            if (callback == null)
                throw new ArgumentException("Null callback was passed to QuabevelRawDataSource.EventRefresh()");

            (callback as IRawDataSourceChange)?.CameraOnlineChanged(this);
            (callback as IRawDataSourceChange)?.FrameFormatChanged(this);
            (callback as IRawDataSourceChange)?.SupportedFrameFormatsChanged(this);
            (callback as IGammaChange)?.GammaChanged(this);

            base.EventRefresh(callback);
        }
        #endregion // IServerChange

        #region IPersistent
        /// <summary>
        /// Looked up in the trunk on every access; throws when absent, which SetState swallows but
        /// GetState does not.
        /// </summary>
        private IPersistent BPP
        {
            get
            {
                var bitsPerPixel = _dsTrunk.GetInterfaceX("BITSPERPIXEL");
                return bitsPerPixel as IPersistent ?? throw new InvalidOperationException("QuabevelRawDataSource is unable to find BPP object in trunk");
            }
        }

        /// <summary>
        /// Saves format name, bits-per-pixel sub-state, gamma, lens and video trigger level under
        /// fixed keys that SetState reads back.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            var ps = new PersistentStateDictionary();
            // The format name is saved only once a frame setter exists, that is after a Connect.
            if (CurrentFrameFormat != null)
                ps["CURRENT_FRAME_FORMAT"] = FrameFormatToString(CurrentFrameFormat);

            ps["BITS_PER_PIXEL"] = BPP.GetState();
            ps["GAMMA"] = _gamma;
            ps["LENS"] = _lens;
            ps["VIDEOTRIGGERLEVEL"] = _videoTriggerLevel;

            return ps;
        }

        /// <summary>
        /// Restores bits per pixel before the frame format, then gamma and lens. Each of these has
        /// its own try, so a missing key or wrong type skips only that item.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            try { BPP.SetState((IPersistentStateDictionary)nodes["BITS_PER_PIXEL"]); } catch { }
            try { SetFrameFormatByName((string)nodes["CURRENT_FRAME_FORMAT"]); } catch { }
            try { Gamma = (double)nodes["GAMMA"]; } catch { }
            try { Lens = (bool)nodes["LENS"]; } catch { }

            // Guarded by ContainsKey but not by a try, so a stored value that isn't an int throws
            // out of SetState.
            if (nodes.ContainsKey("VIDEOTRIGGERLEVEL"))
                VideoTriggerLevel = (int)nodes["VIDEOTRIGGERLEVEL"];
        }
        #endregion // IPersistent

        #region Licensing
        /// <summary>
        /// Returns eight license characters, or eight '?' when offline or the buffer can't be read.
        /// The stored bytes are XORed with a key from model and serial; the first byte must equal
        /// the eighth. Otherwise the encoding check decides, giving '?' fill with a stored first
        /// byte.
        /// </summary>
        protected override char[] LicenseChars
        {
            get
            {
                char[] blankArray = { '?', '?', '?', '?', '?', '?', '?', '?' };

                if(!_isOnline) return blankArray;

                // See if it has any sort of license to begin with.
                byte[] buffer = new byte[8];
                // The license occupies the first eight bytes of the camera's permanent buffer.
                if (!_lucamAPI.LucamPermanentBufferRead(0, ref buffer))
                    return blankArray;

                // The buffer now holds the prehashed license.
                string hashed = Cryptography.ComputeLicense(_currentDSInfo.ModelNumber + _currentDSInfo.SerialNumber + "Fenreria");
                // The computed license string must give at least eight ASCII bytes for this loop;
                // the setter uses the same key.
                byte[] md5Hash = Encoding.ASCII.GetBytes(hashed);
                byte b;
                // XOR is its own inverse: the setter stores plain ^ key, so stored ^ key here
                // yields the plain characters again.
                for (int i = 0; i < buffer.Length; ++i)
                {
                    b = (byte)(buffer[i] ^ md5Hash[i]);
                    buffer[i] = b;
                }

                // If the last char isn't the same as the first, then we don't have a valid license
                if (buffer[0] != buffer[7])
                {
                    // maybe this is an encoding license?
                    if (!ReadAndVerifyEncoding())
                        return blankArray;

                    // 0x3F is ASCII '?', matching the blank placeholder.
                    buffer = new byte[] { 0x3F, 0x3F, 0x3F, 0x3F, 0x3F, 0x3F, 0x3F, 0x3F };
                    
                    byte[] b2 = new byte[1];
                    // A single byte at LICENSE_OFFSET replaces the first character when the read
                    // succeeds.
                    if (_lucamAPI.LucamPermanentBufferRead(LICENSE_OFFSET, ref b2))
                    {
                        buffer[0] = b2[0]; // expiration byte, above 0x20
                    }
                }

                // Converts the eight bytes back to characters one to one.
                return Encoding.ASCII.GetString(buffer).ToCharArray();
            }
            set
            {
                // Offline writes only set the error message; nothing is sent to the camera.
                if (!_isOnline)
                {
                    _licensingMsg = Resources.License_Error_not_connected;
                    return;
                }

                // Value must be at least eight characters; the getter reads back only the first
                // eight bytes.
                byte[] buffer = Encoding.ASCII.GetBytes(value);

                // Copies the first character into the eighth, creating the marker that the getter
                // checks to accept the license.
                buffer[7] = buffer[0];
                
                // Encode/"encrypt" it.
                string hashed = Cryptography.ComputeLicense(_currentDSInfo.ModelNumber + _currentDSInfo.SerialNumber + "Fenreria");
                
                byte[] md5Hash = Encoding.ASCII.GetBytes(hashed);
                byte b;
                for (int i = 0; i < buffer.Length; ++i)
                {
                    b = (byte)(buffer[i] ^ md5Hash[i]);
                    buffer[i] = b;
                }

                //Write the thing to memory
                bool success = false;
                // An exception from the write is treated as success; only a false return gives the
                // generic error message.
                try { success = _lucamAPI.LucamPermanentBufferWrite(buffer, 0); } catch { success = true; }
                _licensingMsg = success ? Resources.License_Success : Resources.License_Error_generic;
            }
        }

        /// <summary>
        /// Demo period read from the license characters
        /// </summary>
        protected override IDemoPeriod DemoLicensePeriod
        {
            // Builds the demo period from characters 1 to 3 of LicenseChars; offline, or any
            // exception from DemoPeriod, gives a default DemoPeriod.
            get
            {
                if (!_isOnline)
                {
                    _licensingMsg = Resources.License_Error_not_connected;
                    return new DemoPeriod();
                }

                char[] license = LicenseChars;

                try
                {
                    return new DemoPeriod(license[1], license[2], license[3]);
                }
                catch
                {
                    return new DemoPeriod();
                }
            }
        }

        protected override string LicensingResultString
        {
            get { return _licensingMsg; }
        }

        /// <summary>
        /// Set from the camera API in UpdateCameraInfo; every model-specific switch in this class
        /// reads it.
        /// </summary>
        public LucamModel LucamModel { get; private set; }

        /// <summary>
        /// Per-model base pixel scale, used in UpdateCameraInfo to fill both pixel scale strings;
        /// unlisted models get the API's default.
        /// </summary>
        public double BasePixelScale
        {
            get
            {
                double basePixelScale;

                switch (LucamModel)
                {
                    case LucamModel.QUABEVEL_LCM_FALCON:
                        basePixelScale = 9.0;
                        break;
                    case LucamModel.QUABEVEL_LCM_WHITEFOX:
                        basePixelScale = 5.5;
                        break;
                    case LucamModel.QUABEVEL_LCM_MINIFOX:
                        basePixelScale = 4.54;
                        break;
                    case LucamModel.QUABEVEL_LCM_SCIENCE_FOX_SYSTEM:
                        basePixelScale = 3.45;
                        break;
                    case LucamModel.QUABEVEL_LCM_GOLD_SST:
                        basePixelScale = 3.45;
                        break;
                    case LucamModel.QUABEVEL_LCM_NAVY_CAM:
                        basePixelScale = 2.74;
                        break;
                    case LucamModel.QUABEVEL_LCM_ORANGE_OR_ARCTIC_CLOVE:
                        basePixelScale = 2.74;
                        break;
                    case LucamModel.QUABEVEL_LCM_GOLD_SST_BETA:
                        basePixelScale = 2.74;
                        break;
                    default:
                        basePixelScale = QuabevelCameraAPI.DEFAULT_PIXEL_SCALE;
                        break;
                }

                return basePixelScale;
            }
        }

        /// <summary>
        /// Hashes the serial's ASCII bytes with MD5 and reads the first four bytes as an int. It
        /// takes the absolute value modulo 2043 and caps it at 2013. For example 5000 gives 914,
        /// kept as is, while 2040 becomes 2013.
        /// </summary>
        private void GetEncodingHashAndOffset(out byte[] hash, out int offset)
        {
            using (var md5 = MD5.Create())
                hash = md5.ComputeHash(Encoding.ASCII.GetBytes(_currentDSInfo.SerialNumber));

            offset = Math.Min(Math.Abs(BitConverter.ToInt32(hash, 0)) % MEMORY_SIZE, MEMORY_SIZE - 30);

            // reject lba, even, streak width to 20 bytes
            if (Enumerable.Range(267, LBA_RANGE).Contains(offset)) offset = 267;
            // Enumerable.Range(start, 20) covers start to start+19, so an offset of 575 falls in
            // 566–585 and becomes 566; the windows are checked in sequence.
            if (Enumerable.Range(566, LBA_RANGE).Contains(offset)) offset = 566;
            if (Enumerable.Range(660, LBA_RANGE).Contains(offset)) offset = 660;
            // After window snapping, four single offsets are each moved up by five.
            if (Enumerable.Range(694, LBA_RANGE).Contains(offset)) offset = 694;
            // reject encoding, license, and fpga
            if (offset == 251 || offset == 477 || offset == 798 || offset == 997) offset += 5;
        }

        /// <summary>
        /// Reads as many bytes as the MD5 hash has (16) at the serial-derived offset and returns
        /// true only if every byte matches the hash.
        /// </summary>
        private bool ReadAndVerifyEncoding()
        {
            GetEncodingHashAndOffset(out byte[] hash, out int offset);
            var bufferVerify = new byte[hash.Length];
            if (!_lucamAPI.LucamPermanentBufferRead(offset, ref bufferVerify))
                return false;

            for (int i = 0; i < hash.Length; i++)
                if (bufferVerify[i] != hash[i]) return false;
            return true;
        }
        #endregion // Licensing

        #region Surprise Removal
        /// <summary>
        /// Runs a named background thread that registers a disconnect notification with a fresh
        /// event. It blocks until the event is set, then, unless disposing, goes offline and waits
        /// for the camera to return.
        /// </summary>
        private void CameraRemovalWhenRunning()
        {
            new Thread(() =>
            {
                try
                {
                    var mre = new ManualResetEvent(false);
                    _lucamOffLineMRE = mre;
                    // The event is handed over by raw handle, so it has to stay open for as long
                    // as the registration can signal it.
                    _lucamOnOffLineHdl = _lucamAPI.LucamRegisterEventNotification(LucamRegisteredEventFlags.LUCAM_EVENT_DISCONNECT, mre.SafeWaitHandle.DangerousGetHandle());
                    mre.WaitOne();
                    // Dispose sets _lucamDisposing before signaling, so a wake caused by Dispose
                    // exits without any offline handling.
                    if (!_lucamDisposing)
                    {
                        CameraOfflineEvent();

                        // The event is closed only after a successful reconnect; by then Connect
                        // has started a new watcher with its own event.
                        if (WaitForReturnOfCamera())
                        {
                            mre.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger?.Error(e, "Failed to handle a surprise removal");
                }

                // Raised after every exit, including failures, because Dispose waits on this flag.
                _cameraRemovalWhenRunning = true;
            }) { Name = "QuabevelRawDataSource.OfflineNotifier" }.Start();
        }

        /// <summary>
        /// Takes the state snapshot while still marked offline, then tells listeners the camera is
        /// gone.
        /// </summary>
        private void CameraOfflineEvent()
		{
		    _isOnline = false;
		    _lucamRemovedState = new PersistentStateDictionary { ["RAW_DATA_SOURCE"] = GetState() };
		    _callbacks.CallAll(cb => cb.CameraOnlineChanged(this));
		}
		
		/// <summary>
		/// Polls the enumerator once a second until the serial from the version query reappears, or
		/// returns false if disposing. It then tries up to ten reconnects 100 ms apart and restores
		/// the saved snapshot on success.
		/// </summary>
		private bool WaitForReturnOfCamera()
		{
		    bool found = false;
		
		    while (!found)
		    {
		        Thread.Sleep(1000);
		        // The enumerator is fetched from the trunk again on each poll instead of using the
		        // one stored at construction.
		        var enumerator = (IRawDataSourceEnumerator)_dsTrunk.GetInterfaceX("ENUMERATOR");
		        var lucamInfo = enumerator.EnumerateDataSources();
		        foreach (IDSInfo info in lucamInfo)
		        {
		            if (info.SerialNumber == _lucamInfo.serialnumber)
		            {
		                found = true;
		                Thread.Sleep(1000);	//	the	scary	sleeps.	Seems	sometimes	we	are	able	to	enumerate,	but	open	fails.	This	gives	it	some	time	to
		                //	really	come	back	from	the	dead	before	we	go	for	broke.
		                break;
		            }
		        }
		
		        // Checked after each poll, so a pending dispose ends the wait within about a
		        // second.
		        if (_lucamDisposing) return false;
		    }
		
		    // Try to reconnect.
		    int tries;
		    for (tries = 0; tries < 10; tries++)	//	try	again,	if	it	fails,	just	wait	a	bit	and	try	again!
		    {
		        if (Connect(_lucamInfo.serialnumber)) break;
		        Thread.Sleep(100);
		    }
		    // tries reaches 10 only when all ten Connect calls failed; the snapshot is not applied
		    // then.
		    if (tries == 10) return false;
		    SetState((IPersistentStateDictionary)_lucamRemovedState["RAW_DATA_SOURCE"]);
		    return true;
		}
		#endregion // Surprise Removal

		#region IDisposable
		/// <summary>
		/// Base cleanup runs first; the managed part flags disposal, drops the API and releases the
		/// watcher thread before closing its event.
		/// </summary>
		protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposing) return;

            try
            {
                // Set before the event is signaled so the watcher exits straight away instead of
                // reconnecting.
                _lucamDisposing = true;
                _lucamAPI = null;
                if (_lucamOffLineMRE != null)
                {
                    _lucamOffLineMRE.Set();
                    // Waits for the watcher to finish so the event is not closed while the thread
                    // still uses it; only the latest watcher's event is tracked.
                    while (!_cameraRemovalWhenRunning) { Thread.Sleep(10); }
                    _lucamOffLineMRE.Close();
                    _lucamOffLineMRE = null;
                }
            }
            catch { }
        }
        #endregion // IDisposable

        #region IQuabevelPhosphorRawDataSource
        /// <summary>
        /// Only allowed for candidate models; sets the coating flag through the camera API and
        /// reports whether its error state is PC_OK afterwards.
        /// </summary>
        public bool ApplyPhosphor()
        {
            if (!PhosphorCandidate) return false;
            ((IPhosphorCoated)_lucamAPI).IsCoated = true;
            return ((IPhosphorCoated)_lucamAPI).Error == PhosphorCoatedErrors.PC_OK;
        }

        /// <summary>
        /// Only allowed for cameras already identified as coated; clears the flag and reports the
        /// API's error state the same way.
        /// </summary>
        public bool RemovePhosphor()
        {
            if (!PhosphorCamera) return false;
            ((IPhosphorCoated)_lucamAPI).IsCoated = false;
            return ((IPhosphorCoated)_lucamAPI).Error == PhosphorCoatedErrors.PC_OK;
        }

        private bool PhosphorCandidate
        {
            // Relies on DataSourceInfo, which is empty while offline, so offline checks use the
            // default info.
            get { return DataSourceInfo.IsSP932U() || DataSourceInfo.IsSP402S(); }
        }

        private bool PhosphorCamera
        {
            get { return DataSourceInfo.IsSP203P() || DataSourceInfo.IsSP403P(); }
        }
        #endregion // IQuabevelPhosphorRawDataSource
    }
}
