/*
 * Wraps a camera capture API, fetched from the trunk, as a raw data source. Connect finds the
 * camera by serial number, creates and initializes a capture context and registers a bus callback.
 * It then reads the current video mode, pixel size and camera information, and builds a dictionary
 * of supported frame setters keyed by their ToString names. SetFrameFormatByName and
 * AddCustomFrameFormat switch the active setter, resize the grab buffer and notify listeners. Read
 * grabs straight into shared frame memory and stamps each frame. Device removal and arrival are
 * coordinated through two ManualResetEvents and a lock on the API object, and an 8-character
 * license lives in the camera's user area.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.SP;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System.Linq;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Source.SPCamera.Properties;

namespace Fenreria.Source.SPCamera
{
    /// <summary>
    /// RawDataSource class added to the TreePattern system.
    /// </summary>
    public class SPRawDataSource : RawDataSourceBase, ISPRawDataSource, IRawCapture
    {
        /// <summary>
        /// Holds the same delegate instance that InitializeSPCamera passes to
        /// SPCaptureModifyCallback, so the registered callback stays referenced by this object for
        /// as long as it lives.
        /// </summary>
        readonly SPCaptureCallback _spCallbackMethod;

        /// <summary>
        /// Bus event handler. On removal it marks the source offline, notifies listeners and starts
        /// two waiter threads. On arrival it releases those waiters, reconnects under the API lock
        /// and signals that reconnection finished. Any other message is ignored.
        /// </summary>
        public void SPCallbackMethod(IntPtr pParam, int iMessage, uint ulParam)
        {
            if (iMessage == (int)SPCaptureBusEvents.SP_CAPTURE_MESSAGE_DEVICE_REMOVAL)
            {
                _isOnline = false;
                // Listeners are told about the offline state before the waiter threads start, so
                // they see the change at once.
                _frameFormatCallbacks.CallAll(cb => cb.CameraOnlineChanged(this));
                // This thread takes the lock on the API object and keeps it until _reconnectEvent
                // is set. Start locks the same object, so capture cannot restart until the device
                // arrives or Disconnect releases the wait. Exceptions from the wait are discarded
                // so the thread ends quietly.
                var waitThread = new Thread(() =>
                {
                    try
                    {
                        lock (_camAPI)
                            _reconnectEvent.WaitOne();
                    }
                    catch {}
                }) {Name = "SP Wait for Reconnect Thread"};
                waitThread.Start();
                // Reports the reconnection a second time, once the arrival branch has connected,
                // unless Disconnect has cleared _doNotify before setting the event.
                var waitNotifyThread = new Thread(() =>
                {
                    _reconnectNotifyEvent.WaitOne();
                    if (_doNotify)
                        _frameFormatCallbacks.CallAll(cb => cb.CameraOnlineChanged(this));
                }){Name = "SP Wait to notify of reconnect Thread"};
                waitNotifyThread.Start();
            }
            else if (iMessage == (int)SPCaptureBusEvents.SP_CAPTURE_MESSAGE_DEVICE_ARRIVAL)
            {
                // This must happen before taking the lock, because the removal waiter holds that
                // lock until this event is set; reversing the order would block here.
                _reconnectEvent.Set(); //Notify other threads to not wait any longer.
                lock (_camAPI)
                {
                    // Connect(string) re-enumerates the sources and runs the full
                    // Connect(IDSInfo), which also resets both events and sets _doNotify back to
                    // true.
                    _isOnline = Connect(DataSourceInfo.SerialNumber);
                    // Set inside the lock and after the connect attempt, so the notify thread only
                    // fires once _isOnline holds the new result.
                    _reconnectNotifyEvent.Set();
                }
                // Leaves both events signalled for about 20 ms before resetting them, so threads
                // blocked on them can be released before the next removal reuses them.
                Thread.Sleep(20);
                _reconnectEvent.Reset();
                _reconnectNotifyEvent.Reset();
            }
        }

        /// <summary>
        /// Constructor used with creating a new instance of a camera.
        /// </summary>
        /// <param name="trunk"></param>
        public SPRawDataSource(ICoreLogicTrunk trunk) : base(trunk)
        {
            // Builds the callback collections, looks up the capture API, keeps the callback
            // delegate and registers this object on the trunk as its raw data source interface.
            _frameFormatCallbacks = new ServerChangeCollection<IRawDataSourceChange>();
            _gammaCallbacks = new ServerChangeCollection<IGammaChange>();
            _licenseCallbacks = new ServerChangeCollection<IRawDataSourceLicenseChange>();
            _supportedFormats = new Dictionary<string,IFrameSetter>();
            // The as cast yields null if the trunk's object is not an ISPAPI; Connect repeats this
            // lookup anyway.
            _camAPI = _dsTrunk.GetInterfaceX(SPCameraInterfaces.SP_CAMERA_API.ToString()) as ISPAPI;
            _spCallbackMethod = SPCallbackMethod;
            trunk.AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), this);
        }

        /// <summary>
        /// Keyed by each setter's ToString name. The code splits these names on ':' and expects at
        /// least three parts, the second starting with the binning digit. The custom ROI setter is
        /// stored under Resources.CustomROI instead.
        /// </summary>
        private readonly Dictionary<string,IFrameSetter> _supportedFormats;
        /// <summary>
        /// Set when a removed device arrives again, or by Disconnect, to release the thread that
        /// holds the API lock.
        /// </summary>
        private readonly ManualResetEvent _reconnectEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set once reconnection has been attempted, or by Disconnect, to release the thread that
        /// re-notifies listeners.
        /// </summary>
        private readonly ManualResetEvent _reconnectNotifyEvent = new ManualResetEvent(false);
        private readonly ServerChangeCollection<IRawDataSourceChange> _frameFormatCallbacks;
        private readonly ServerChangeCollection<IRawDataSourceLicenseChange> _licenseCallbacks;
        /// <summary>
        /// Pixel size after SyncToSPCameraState has scaled the API value by 1000; it is copied into
        /// every format and every frame read.
        /// </summary>
        private double _pixelScaleX;
        private double _pixelScaleY;
        ISPAPI _camAPI;
        readonly HiPerfTimer _hiPerfTimerObj = new HiPerfTimer();
        /// <summary>
        /// Advanced by every Read call; Start sets it to 0, so the first frame after a start gets
        /// 0.
        /// </summary>
        private ulong _currentSequenceID = 1;
        private IEGB _egb;
        private ISPTrigger _trigger;
        private IBitsPerPixel _bitsPerPixel;
        private ISPFrameRate _frameRate;
        private IBinning _binning;
        //Timing of the camera:
        private DateTime _baseTime;
        /// <summary>
        /// Cleared by Disconnect so a released notify thread stays silent; restored to true by
        /// Connect.
        /// </summary>
        private bool _doNotify = true;

        /// <summary>
        /// Reused for every grab: lDataSize is recalculated when the format changes, and pData is
        /// pointed at the target frame on each Read.
        /// </summary>
        private SPCaptureImage _imageStruct;
        IFrameSetter _currentFrameFormat;

        /// <summary>
        /// The custom ROI setter. It is created once in SyncToHardware for the matching model and
        /// replaced by AddCustomFrameFormat; AddCustomFrameFormat reads its maximum size, so it
        /// must exist first.
        /// </summary>
        private ISPFrameSetter _customFormat;
        private SPCaptureInfo _cameraInfo;

        /// <summary>
        /// Builds a frame setter from a video mode enum name. The name is split on '_', 'x' and
        /// 'Y', and pieces 3, 4 and 5 are read as width, height and bits; for example, pieces
        /// "640", "480" and "8" give a 640x480 L8 setter. Binning and offsets come from the current
        /// format only when the name contains the first word of Resources.CustomROI in upper case
        /// and a current format exists; otherwise binning is 1 and offsets are left at their
        /// defaults.
        /// </summary>
        public IFrameSetter ConvertToFrameSetter(SPCaptureVideoMode videoMode)
        {
            var isExtended = videoMode.ToString().Contains(Resources.CustomROI.Split(' ')[0].ToUpper());

            var isSet = _currentFrameFormat != null;
            var currentBinX = isExtended && isSet ? _currentFrameFormat.BinningX : 1;
            var currentBinY = isExtended && isSet ? _currentFrameFormat.BinningY : 1;
            int width, height, bits;
            char[] charList = { '_', 'x', 'Y' };
            var sep = videoMode.ToString().Split(charList);
            //the spcapture videomode mneumonic is of the form BINNEDVIDEOMODE_WIDTHxHEIGHT_VALUE
            try
            {
                // A non-numeric width or height falls back to the current format's value. With no
                // current format that throws, and the catch turns it into the ArgumentException.
                width = int.TryParse(sep[3], out width) ? width : _currentFrameFormat.Width;
                height = int.TryParse(sep[4], out height) ? height : _currentFrameFormat.Height;
                // The bits piece must parse, and only 8 and 12 are accepted below; any other value
                // raises ArgumentException.
                bits = int.Parse(sep[5]);
            }
            catch
            {
                throw new ArgumentException("Unable to convert the provided SPCaptureVideoMode");
            }

            DataEncoding encoding;
            switch (bits)
            {
                case 8:
                    encoding = DataEncoding.L8;
                    break;
                case 12:
                    encoding = DataEncoding.L16_12;
                    break;
                default:
                    throw new ArgumentException("Unable to convert the provided SPCaptureVideoMode");
            }

            const BinType binningType = BinType.Adjacent;

            var framesetter = new SPFrameSetter(_dsTrunk, width, height, encoding, currentBinX, currentBinY, binningType);
            // Extended modes keep the ROI position that is already in use.
            if (isSet && isExtended)
            {
                framesetter.OffsetX = _currentFrameFormat.OffsetX;
                framesetter.OffsetY = _currentFrameFormat.OffsetY;
            }
            return framesetter;
        }

        /// <summary>
        /// Rebuilds _supportedFormats by asking the camera about every pair of video mode and frame
        /// rate enum values. Each supported mode is converted to a setter, and a pair that fails to
        /// convert is silently skipped. Because several rates map to one mode, the name check drops
        /// duplicates. Along the way it tracks the smallest and largest width and height, which
        /// later set the ROI limits of every format.
        /// </summary>
        public void SyncToHardware()
        {
            IFrameSetter candidateFormat = null;
            // Starting values: any real format width or height falls between these, so the first
            // candidate replaces both the minimum and the maximum.
            var maxWidth = 1;
            var minWidth = 100000;
            var maxHeight = 1;
            var minHeight = 100000;

            // The zero values only supply the enum types for GetNames and Parse.
            SPCaptureVideoMode profile = 0;
            SPCaptureFrameRate rate = 0;
            var profileNames = Enum.GetNames(profile.GetType());
            var rateNames = Enum.GetNames(rate.GetType());

            // Clearing drops any earlier custom entry; _customFormat itself survives and is added
            // back below.
            _supportedFormats.Clear();
            foreach (string pfn in profileNames)
            {
                foreach (string rfn in rateNames)
                {
                    try
                    {
                        var videoMode = (SPCaptureVideoMode)Enum.Parse(profile.GetType(), pfn);
                        var frameRate = (SPCaptureFrameRate)Enum.Parse(rate.GetType(), rfn);
                        var supported = false;

                        SPCaptureError ret = _camAPI.SPCaptureCheckVideoMode(videoMode, frameRate, ref supported);

                        //Check the error code to filter if the sub-mode is unique or not supported by the camera
                        if (ret != SPCaptureError.SP_CAPTURE_SUCCESS) 
                            continue;
                        if (supported == false) //If the camera does not support the current videomode then do not create a framesetter
                            continue;
                        candidateFormat = ConvertToFrameSetter(videoMode);
                        // Reuses the current instance when names match, so the dictionary keeps
                        // the same object that _currentFrameFormat points to.
                        if (_currentFrameFormat != null && candidateFormat.ToString() == _currentFrameFormat.ToString())
                        {
                            candidateFormat = _currentFrameFormat;
                        }
                        if (candidateFormat.Width < minWidth)
                        {
                            minWidth = candidateFormat.Width;
                        }
                        if (candidateFormat.Height < minHeight)
                        {
                            minHeight = candidateFormat.Height;
                        }
                        if (candidateFormat.Width > maxWidth)
                        {
                            maxWidth = candidateFormat.Width;
                        }
                        if (candidateFormat.Height > maxHeight)
                        {
                            maxHeight = candidateFormat.Height;
                        }
                        if (!_supportedFormats.ContainsKey(candidateFormat.ToString()))
                        {
                            _supportedFormats.Add(candidateFormat.ToString(), candidateFormat);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Keeps the active format selectable even when the camera did not report it in this
            // scan.
            if (_currentFrameFormat != null && !_supportedFormats.ContainsKey(_currentFrameFormat.ToString()))
            {
                _supportedFormats.Add(_currentFrameFormat.ToString(), _currentFrameFormat);
            }
            // Only a model number containing this string, with at least one supported mode, gets a
            // custom ROI entry. The first time, it is built at the smallest width and height
            // found, using the last candidate's encoding and binning.
            if (candidateFormat != null && _currentDSInfo != null && _currentDSInfo.ModelNumber.Contains("SP620U"))
            {
                if (_customFormat == null)
                {
                    _customFormat = new SPFrameSetter(_dsTrunk, minWidth, minHeight, candidateFormat.BitEncoding,
                        candidateFormat.BinningX, candidateFormat.BinningY, candidateFormat.BinningType);
                }
                _supportedFormats.Add(Resources.CustomROI, _customFormat);
            }
            // Every entry must implement ISPFrameSetter or this loop throws. ROI maxima, zero
            // offsets and pixel scale are applied to all entries, the custom one included.
            foreach (var format in _supportedFormats.Values)
            {
                var sp = (format as ISPFrameSetter);
                sp.MaxRoiWidth = maxWidth;
                sp.MaxRoiHeight = maxHeight;
                sp.OffsetX = 0;
                sp.OffsetY = 0;
                sp.PixelScaleXum = _pixelScaleX;
                sp.PixelScaleYum = _pixelScaleY;
            }
            // When a format is already active the method stops here; the hardware query below only
            // runs on the first sync.
            if (_currentFrameFormat != null)
            {
                return;
            }

            var currentVideoMode = (SPCaptureVideoMode)0;
            var currentFrameRate = (SPCaptureFrameRate)0;
            SPCaptureError result = _camAPI.SPCaptureGetCurrentVideoMode(ref currentVideoMode, ref currentFrameRate);
            if (result != SPCaptureError.SP_CAPTURE_SUCCESS)
            {
                throw new SPAPIException("Failed call to \"SPCaptureGetCurrentVideoMode()\" returned " + result);
            }

            // Looks the camera's current mode up by name; this throws KeyNotFoundException if that
            // mode was not among the supported entries.
            _currentFrameFormat = _supportedFormats[ConvertToFrameSetter(currentVideoMode).ToString()];
        }

        public ISPFrameSetter GetCustomFormat()
        {
            return _customFormat;
        }

        #region Public Properties

        public string MCUVersion
        {
            get
            {
                // _cameraInfo is filled by SyncToSPCameraState; before that this reports the
                // default struct's value.
                return _cameraInfo.CypressVersion.ToString();
            }
        }

        public string FPGAVersion
        {
            get
            {
                return _cameraInfo.FPGAVersion.ToString();
            }
        }

        #endregion

        #region ISPRawDataSource Members
        /// <summary>
        /// Open the camera specified by the serial number and if found load the properties of the camera into
        /// RawDataSource.
        /// </summary>
        /// <param name="dsInfo"></param>
        /// <returns></returns>
        public override bool Connect(IDSInfo dsInfo)
        {
            // Resets the online state and the reconnect signalling, then fetches every
            // collaborator interface from the trunk again, so a reconnect picks up fresh
            // instances. Any failure while initializing, syncing or reading the license is logged
            // and rethrown, so callers see the exception rather than false.
            _isOnline = false;
            _doNotify = true;
            _reconnectEvent.Reset();
            _reconnectNotifyEvent.Reset();
            _camAPI = _dsTrunk.GetInterfaceX(SPCameraInterfaces.SP_CAMERA_API.ToString()) as ISPAPI;
            _egb = _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
            _trigger =
                _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.FREERUN_TRIGGER.ToString()) as ISPTrigger;
            _bitsPerPixel =
                _dsTrunk.GetInterfaceX(SPCameraInterfaces.BITS_PER_PIXEL.ToString()) as IBitsPerPixel;
            _frameRate =
                _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAME_RATE.ToString()) as ISPFrameRate;
            _binning =
                _dsTrunk.GetInterfaceX(SPCameraInterfaces.BINNING.ToString()) as IBinning;

            uint numCameras = 0;
            // Skipped when the API is missing; InitializeSPCamera would then throw, and the catch
            // below logs and rethrows it.
            _camAPI?.SPCaptureBusCameraCount(ref numCameras);

            try
            {
                InitializeSPCamera(dsInfo);
                SyncToSPCameraState(dsInfo);
                // Reading the license throws ApplicationException if the user area cannot be read,
                // which fails the whole connect even though syncing already set _isOnline.
                GetCameraLicense();
            }
            catch (Exception e)
            {
                _logger?.Error(e,
                    "Connection to the SP data source with {SerialNumber} failed", dsInfo.SerialNumber);
                throw;
            }
            return (_isOnline);
        }

        /// <summary>
        /// Open the camera specified by the serial number into
        /// RawDataSource.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        public override bool Connect(string serialNumber)
        {
            // Connects to the first enumerated source whose serial number matches exactly, or
            // returns false when none does.
            _camAPI = _dsTrunk.GetInterfaceX(SPCameraInterfaces.SP_CAMERA_API.ToString()) as ISPAPI;
            var enumerator =
                _dsTrunk.GetInterfaceX(RawDataSourceInterfaces.ENUMERATOR.ToString()) as
                IRawDataSourceEnumerator;
            var enumeratedSources = enumerator?.EnumerateDataSources();
            foreach (var cam in enumeratedSources)
            {
                if (cam.SerialNumber == serialNumber)
                {
                    return (Connect(cam));
                }
            }
            return (false);

        }

        /// <summary>
        /// Tries to find an SP camera so that attributes of that camera can be read
        /// </summary>
        /// <param name="cam">the IDSInfo to connect to</param>
        public void InitializeSPCamera(IDSInfo cam)
        {
            //If the camera has been Initialized in the past then there is no need to initialize
            if (_camAPI.IsInitialized)
                return;

            // The serial number must be a decimal unsigned integer; otherwise Parse throws before
            // any context is created.
            uint serialNumber = uint.Parse(cam.SerialNumber);
            // Order matters: a context is created, then the camera is initialized, then the bus
            // callback is registered; each failure throws SPAPIException carrying the error code.
            SPCaptureError result = _camAPI.SPCaptureCreateContext(); //used for reading and writing properties
            if (result != SPCaptureError.SP_CAPTURE_SUCCESS) //Check error value failure
            {
                throw new SPAPIException(
                    "Failed call to \"SPCaptureCreateContext()\" returned while creating Read Write context" + result);
            }

            result = _camAPI.SPCaptureInitialize(serialNumber);
            if (result != SPCaptureError.SP_CAPTURE_SUCCESS) //Check error value failure
            {
                throw new SPAPIException("Failed call to \"SPCaptureInitialize()\" returned " + result);
            }

            result = _camAPI.SPCaptureModifyCallback(_spCallbackMethod, IntPtr.Zero, true);
            if (result != SPCaptureError.SP_CAPTURE_SUCCESS)
            {
                throw new SPAPIException("Failed call to \"SPCaptureModifyCallback()\" returned " + result);
            }
        }

        /// <summary>
        /// Sets information that the capture API returns to this class
        /// </summary>
        /// <param name="cam">the IDSInfo being read from the camera</param>
        public void SyncToSPCameraState(IDSInfo cam)
        {

            //----First time around the video mode may not be set----
            var currentVideoMode = (SPCaptureVideoMode) 0; //just to prevent uninitialized use error
            var currentFrameRate = (SPCaptureFrameRate) 0; //just to prevent uninitialized use error
            // Reads the mode and rate the camera is already using, so the active format reflects
            // the hardware rather than a default.
            var result = _camAPI.SPCaptureGetCurrentVideoMode(ref currentVideoMode, ref currentFrameRate);
            if (result != SPCaptureError.SP_CAPTURE_SUCCESS)
            {
                throw new SPAPIException("Failed call to \"SPCaptureGetCurrentVideoMode()\" returned " + result);
            }
            result = _camAPI.SPCaptureGetCameraPixelSize(ref _pixelScaleX, ref _pixelScaleY); 
            if (result != SPCaptureError.SP_CAPTURE_SUCCESS)
            {
                throw new SPAPIException("Failed call to \"SPCaptureGetCameraPixelSize()\" returned "+ result);
            }

            result = _camAPI.SPCaptureGetCameraInformation(ref _cameraInfo);

            if (result != SPCaptureError.SP_CAPTURE_SUCCESS)
            {
                throw new SPAPIException("Failed to acquire the camera information from the firmware " + result);
            }

            // Scales the API pixel size by 1000; for example, 0.0055 becomes 5.5 in PixelScaleXum
            // and PixelScaleYum.
            _pixelScaleX *= 1000;
            _pixelScaleY *= 1000;

            // If the mode is an extended one, ConvertToFrameSetter takes binning and offsets from
            // the previous _currentFrameFormat.
            _currentFrameFormat = ConvertToFrameSetter(currentVideoMode);

            if (!_supportedFormats.ContainsKey(_currentFrameFormat.ToString()))
            {
                _supportedFormats.Add(_currentFrameFormat.ToString(), _currentFrameFormat);
            }

            // Grab buffer size is FrameIntSize * 4 bytes, reduced to three quarters for 12-bit
            // data; for example, FrameIntSize 1000 gives 4000 bytes, or 3000 for 12 bits. Unlike
            // SetFrameFormatByName, no ExtraBufferBytes are added here.
            _imageStruct.lDataSize = _currentFrameFormat.BitsPerPixel == 12 ? (int)(_currentFrameFormat.FrameIntSize * 4 * .75) : _currentFrameFormat.FrameIntSize * 4;
            _currentDSInfo = cam;

            // The default rate is set before the syncs. This object's SyncToHardware runs first to
            // build the formats, then each collaborator syncs; each collaborator must be present
            // and implement IHardwareSync, or a NullReferenceException ends the connect.
            _frameRate.DefaultFrameRate = currentFrameRate;
            SyncToHardware();
            ((_frameRate as IHardwareSync)).SyncToHardware();
            ((_egb as IHardwareSync)).SyncToHardware();
            ((_bitsPerPixel as IHardwareSync)).SyncToHardware();
            ((_trigger as IHardwareSync)).SyncToHardware();
            ((_binning as IHardwareSync)).SyncToHardware();

            // Set only after every read and sync has succeeded.
            _isOnline = true;
        }

        /// <summary>
        /// Releases both waiting threads without notifying anyone. The next Connect sets _doNotify
        /// back to true and resets both events, so later reconnects notify again.
        /// </summary>
        public override void Disconnect()
        {
            // _doNotify is cleared before the notify event is set, so the released notify thread
            // sees false and stays silent.
            _reconnectEvent.Set();
            _doNotify = false;
            _reconnectNotifyEvent.Set();
        }

        public override IList<string> GetSupportedFrameFormats()
        {
            // Returns the name part before the first ':' of each format, skipping the custom one
            // and dropping duplicates. For example, "Name:1s:rest" and "Name:2s:rest" both yield
            // "Name".
            var formats = new List<string>();
            const char charList = ':';
            foreach (var v in _supportedFormats.Values)
            {
                if (v == _customFormat) continue;
                var sp = v.ToString().Split(charList);
                if (!formats.Contains(sp[0])) //Strip the binning parts of the string
                {
                    formats.Add(sp[0]);
                }
            }
            return formats;
        }

        public override bool SetROIFormat(IROIFormat format)
        {
            // Converts a requested ROI into binned units rounded to multiples of 4. Offsets are
            // first clamped so the ROI fits inside the current format's maximum size. For example,
            // with maxWidth 1280, width 1024 and binning 2: width becomes 512, and XOffset 900 is
            // clamped to 1280 - 1024 = 256, then 256 / 2 = 128. A binning of 0 throws
            // DivideByZeroException.
            int binning = format.Binning;
            var maxWidth = _currentFrameFormat.MaxWidth;
            var maxHeight = _currentFrameFormat.MaxHeight;

            //Find the closest width and height that is a multiple of 4
            var width = FindClosest4(format.Width / binning);
            var height = FindClosest4(format.Height / binning);

            //Find the closest x and y that is a multiple of 4
            var x = FindClosest4(Math.Min(format.XOffset, maxWidth - width * binning) / binning);
            var y = FindClosest4(Math.Min(format.YOffset, maxHeight - height * binning) / binning);

            // The built setter goes through AddCustomFrameFormat, which copies it again and makes
            // it the active format.
            IRawFrameFormat formatToSet = new SPFrameSetter(_dsTrunk, width,
                height, _currentFrameFormat.BitEncoding, format.Binning, format.Binning, _currentFrameFormat.BinningType) { OffsetX = x, OffsetY = y };

            return (AddCustomFrameFormat(formatToSet));
        }

        /// <summary>
        /// Rounds to a multiple of 4, with remainder 1 going down and remainders 2 and 3 going up:
        /// 1005 gives 1004, 1006 and 1007 give 1008. Negative inputs have a negative remainder, so
        /// they move toward zero; for example, -5 gives -4.
        /// </summary>
        int FindClosest4(int num)
        {
            var remainder = num % 4;
            if (remainder == 0) return num;
            num -= remainder;
            if (remainder > 1) num += 4;
            return num;
        }
        public override bool SetFrameFormatByName(string strFormatName)
        {
            // Returns false when the API is not initialized, before any lookup or callback.
            if (!_camAPI.IsInitialized)
                return (false);

            // Reselecting the active non-custom format succeeds at once, without callbacks or
            // hardware calls.
            if (_currentFrameFormat != null && !strFormatName.Contains(Resources.CustomROI) && strFormatName == _currentFrameFormat.ToString())
                return (true);

            // A bare name with no ':' is expanded to its unbinned variant. If it already matches
            // the active non-custom format, the method returns true. Otherwise ":1s:" and the
            // third part of the current name are appended; for example, "A" with current "B:2s:Z"
            // becomes "A:1s:Z". This path needs a current format.
            if (!strFormatName.Contains(':') && !strFormatName.Contains(Resources.CustomROI))
            {
                const char charList = ':';
                var current = _currentFrameFormat.ToString().Split(charList);
                if ((_customFormat != _currentFrameFormat) && (current[0] == strFormatName))
                    return (true);
                strFormatName += ":1s:" + current[2];
            }

            // Unknown names return false before any listener is notified.
            if (!_supportedFormats.ContainsKey(strFormatName))
                return (false);

            // FrameFormatPreChanged fires before the switch. If the hardware then rejects the
            // format, false is returned with _currentFrameFormat already replaced and no further
            // callbacks.
            _frameFormatCallbacks.CallAll(cb => cb.FrameFormatPreChanged(this));

            _currentFrameFormat = _supportedFormats[strFormatName];

            // The custom ROI entry is applied through SetCustomFormat; every other entry through
            // SetFormat.
            var frameFormatSet = strFormatName == Resources.CustomROI
                ? (_currentFrameFormat as ISPFrameSetter).SetCustomFormat()
                : _currentFrameFormat.SetFormat();
            if (!frameFormatSet)
            {
                return (false);
            }

            // Same sizing rule as at connect, but including ExtraBufferBytes; for example, 200
            // extra bytes and FrameIntSize 1000 give 4200 bytes, or 3150 for 12 bits.
            _imageStruct.lDataSize = _currentFrameFormat.BitsPerPixel == 12
                ? (int)((_currentFrameFormat.ExtraBufferBytes + (_currentFrameFormat.FrameIntSize * 4)) * .75)
                : _currentFrameFormat.ExtraBufferBytes + (_currentFrameFormat.FrameIntSize * 4);

            _frameFormatCallbacks.CallAll(cb => cb.FrameFormatChanged(this));

            _frameFormatCallbacks.CallAll(cb => cb.FrameFormatPostChanged(this));

            return (true);
        }

        public override bool AddCustomFrameFormat(object frameFormatMetric)
        {
            // Anything that is not an IRawFrameFormat returns false and changes nothing.
            var formatToSet = frameFormatMetric as IRawFrameFormat;

            if (formatToSet == null)
            {
                return (false);
            }
            int newOffsetX = formatToSet.OffsetX;
            int newOffsetY = formatToSet.OffsetY;

            // Removes any previous custom entry so the Add below cannot hit a duplicate key.
            if (_supportedFormats.ContainsKey(Resources.CustomROI))
            {
                _supportedFormats.Remove(Resources.CustomROI);
            }

            // Copies the size, encoding, binning and offsets into a new SPFrameSetter. The ROI
            // limits come from the existing _customFormat, which therefore must already exist; the
            // new setter then replaces it and is made active.
            formatToSet = new SPFrameSetter(_dsTrunk, formatToSet.Width, formatToSet.Height, formatToSet.BitEncoding, formatToSet.BinningX, formatToSet.BinningY, formatToSet.BinningType)
                    { OffsetX = newOffsetX, OffsetY = newOffsetY };

            (formatToSet as ISPFrameSetter).MaxRoiWidth = _customFormat.MaxWidth;
            (formatToSet as ISPFrameSetter).MaxRoiHeight = _customFormat.MaxHeight;
            _supportedFormats.Add(Resources.CustomROI, formatToSet as IFrameSetter);
            _customFormat = formatToSet as ISPFrameSetter;
            return SetFrameFormatByName(Resources.CustomROI);
        }
        public override bool RemoveFrameFormatByName(string strFormatName)
        {
            // Refuses to remove an unknown name or one equal to CurrentFrameFormatName, the
            // display name rather than the dictionary key.
            if (strFormatName == CurrentFrameFormatName || !_supportedFormats.ContainsKey(strFormatName))
                return (false);
            _supportedFormats.Remove(strFormatName);
            return (true);
        }

        public override IRawFrameFormat CurrentFrameFormat
        {
            get { return (_currentFrameFormat); }
        }
        public override string CurrentFrameFormatName //Convert the framesetter into a string representing the name
        {
            get
            {
                const char charList = ':';
                // Builds a display name from the current format's name part and the first
                // character of its binning part; for example, "Name:2s:rest" shows as "Name 2x2
                // Binning", while a binning of 1 shows just "Name".
                var sp = _currentFrameFormat.ToString().Split(charList);
                var s = sp[1].Substring(0, 1);
                if (s == "1") return sp[0];
                return sp[0] + " " + s + "x" + s + " Binning";
            }
        }

        public override IDSInfo DataSourceInfo
        {
            get
            {
                // Returns a fresh copy built from _currentDSInfo on every call; before the first
                // connect this throws because _currentDSInfo is null.
                var retVal = new DataSourceInfo(_currentDSInfo.MachineName,_currentDSInfo.DataSourceName,
                    _currentDSInfo.SerialNumber,_currentDSInfo.FileName,_currentDSInfo.ModelNumber);
                return (retVal);
            }
        }

        public override double Gamma
        {
            set
            {
                // Ignores unchanged values and values outside 0.1 to 10.0, so 0.05 or 12 leave
                // gamma and its listeners untouched.
                if ((_gamma == value) || ((value < 0.1) || (value > 10.0)))
                    return;

                _gamma = value;
                _gammaCallbacks.CallAll(cb => cb.GammaChanged(this));
            }
        }
        public override bool SupportsAutoExposure => true;
        public override bool SupportsCustomFrameFormat => true;

        public override bool ModelSupportsROI
        {
            get
            {
                // ROI is refused while offline or under the two listed application types.
                // Otherwise it requires an exact model number match, whereas SyncToHardware uses
                // Contains for the same check.
                if (!_isOnline ||
                    ApplicationInfo.ApplicationType == ApplicationTypes.ShowCalApp ||
                    ApplicationInfo.ApplicationType == ApplicationTypes.WinRadAppOEM)
                {
                    return (false);
                }
                return _currentDSInfo.ModelNumber == "SP620U";
            }
        }

        public override bool BinningAffectsROIOffsets => true;

        #endregion

        #region IRawDataSource Members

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

        /// <summary>
        /// Grabs one image directly into the frame's memory and stamps it. Exposure, gain and black
        /// level are read before the grab. Any failure, including an exception, returns false and
        /// skips the trigger and power checks at the end.
        /// </summary>
        public bool Read(ref IRawFrame rawFrame)
        {
            bool Success;

            try
            {
                // Points the capture struct at the frame's mapped memory, so the grab writes
                // straight into the frame without a separate copy.
                _imageStruct.pData = MemoryMap.GetMemoryPointer(rawFrame, FileMapAccessType.Write);
                //Retrieve stamped values from exposure, gain and blacklevel
                rawFrame.ExposureStamp = _egb.Exposure;
                rawFrame.GainStamp = _egb.Gain;
                rawFrame.BlacklevelStamp = _egb.Blacklevel;
                // SPCapture returns only in "real" time
                SPCaptureError result = _camAPI.SPCaptureGrabImage(ref _imageStruct);


                // ... in order to time-stamp the image we will have to
                // do this ourselves.
                var span = new TimeSpan(0, 0, 0, 0, (int)((_hiPerfTimerObj.Elapsed * 1000.0) + 0.5));

                rawFrame.TimeStamp = span > new TimeSpan(0, 0, 0, 0, 0) ? _baseTime.Add(span) : _baseTime;

                // Each call consumes a sequence number, including grabs that fail after this
                // point.
                rawFrame.SequenceID = _currentSequenceID++;
                //Sleep for 50 ms if grab is in progress, once the image is ready it will return success
                if (SPCaptureError.SP_CAPTURE_GRAB_IN_PROGRESS == result)
                {
                    // A grab still in progress waits 50 ms and then returns false through the
                    // check below, leaving the retry to the caller.
                    Thread.Sleep(50);
                }
                if (result != SPCaptureError.SP_CAPTURE_SUCCESS)
                {
                    return false;
                }
                if (rawFrame.BitsPerPixel == 12)
                {
                    // Unpacks 12-bit data in place. The input is iRowInc * iRows bytes, and the
                    // output may use up to FrameIntSize * 4 bytes, the size of the unpacked frame.
                    int size = (int)(rawFrame.FrameIntSize * 4);
                    int dataSizeIn = (int)(_imageStruct.iRowInc * _imageStruct.iRows);
                    result = _camAPI.SPCaptureUnpack12(_imageStruct.pData, dataSizeIn, _imageStruct.pData, ref size);
                    if (result != SPCaptureError.SP_CAPTURE_SUCCESS)
                    {
                        return false;
                    }
                }

                rawFrame.Lens = Lens;
                rawFrame.Gamma = Gamma;
                rawFrame.PixelScaleXum = _pixelScaleX;
                rawFrame.PixelScaleYum = _pixelScaleY;
                rawFrame.FrameRate = 0;
                if(_frameRate != null)
                    rawFrame.FrameRate = _frameRate.FrameRate;
                Success = true;
            }
            catch
            {
                return false;
            }
            CheckVideoTrigger(ref rawFrame); //Poll the trigger down-time
            CheckPowerMeter(ref rawFrame); //Poll the power
            return Success;
        }

        public void Start()
        {
            // Quietly does nothing until a context exists.
            if (_camAPI == null || !_camAPI.IsInitialized)
            {
                return;
            }
            SPCaptureError ret;
            // Locked so that Start waits while a removal waiter holds the API object.
            lock (_camAPI)
            {
                ret = _camAPI.SPCaptureStart();
            }
            if (ret != SPCaptureError.SP_CAPTURE_SUCCESS)
            {
                throw new SPAPIException("Failed call to \"SPCaptureStart()\" returned " + ret);
            }
            // The start time, restarted timer and sequence reset together define the timestamps
            // and IDs that Read assigns.
            _baseTime = System.DateTime.Now;
            _hiPerfTimerObj.Start();
            _currentSequenceID = 0;
        }

        public void Stop()
        {
            // Quietly does nothing without an initialized API; a failed stop throws and leaves the
            // timer running.
            if (_camAPI == null || !_camAPI.IsInitialized)
            {
                return;
            }
            SPCaptureError result = _camAPI.SPCaptureStop();
            if (result != SPCaptureError.SP_CAPTURE_SUCCESS)
            {
                throw new SPAPIException("Failed call to \"SPCaptureStop()\" returned " + result);
            }
            _hiPerfTimerObj.Stop();
        }
        #endregion

        #region Camera Persistance
        /// <summary>
        /// Adds a callback object to the Raw Data Source.
        /// </summary>
        /// <param name="callback">Callback class to add to the collection.</param>
        /// <returns>true if successful, false if not</returns>
        public override bool AddCallback(IServerChange callback)
        {
            // Adds the callback to every collection whose interface it implements, each under its
            // own lock, and to the base class. Returns true if any of them accepted it.
            if (callback == null)
            {
                throw new ArgumentException("Null callback type was passed in to SPRawDataSource.AddCallback()");
            }
            var retVal = false;
            lock (_frameFormatCallbacks)
            {
                if (callback is IRawDataSourceChange)
                {
                    retVal |= _frameFormatCallbacks.AddCallback(callback as IRawDataSourceChange);
                }
            }
            lock (_licenseCallbacks)
            {
                if (callback is IRawDataSourceLicenseChange)
                {
                    retVal |= _licenseCallbacks.AddCallback(callback as IRawDataSourceLicenseChange);
                }
            }
            lock (_gammaCallbacks)
            {
                if (callback is IGammaChange)
                {
                    retVal |= _gammaCallbacks.AddCallback(callback as IGammaChange);
                }
            }

            retVal |= base.AddCallback(callback);

            return (retVal);
        }

        /// <summary>
        /// Removed a callback object to the Raw Data Source.
        /// </summary>
        /// <param name="callback">Callback class to remove to the collection.</param>
        /// <returns>true if successful, false if not</returns>
        public override bool RemoveCallback(IServerChange callback)
        {
            // Removes the callback from the frame-format and gamma collections and from the base
            // class, returning true if any removal succeeded.
            if (callback == null)
            {
                throw new Exception("Null callback type was passed in to SPRawDataSource.RemoveCallback()");
            }
            var retVal = false;
            lock (_frameFormatCallbacks)
            {
                if (callback is IRawDataSourceChange)
                {
                    retVal |= _frameFormatCallbacks.RemoveCallback(callback as IRawDataSourceChange);
                }
            }
            lock (_gammaCallbacks)
            {
                if (callback is IGammaChange)
                {
                    retVal |= _gammaCallbacks.RemoveCallback(callback as IGammaChange);
                }
            }
            retVal |= base.RemoveCallback(callback);
            return (retVal);
        }

        /// <summary>
        /// Forces the callback to be called with all relevant information updated.
        /// </summary>
        /// <param name="callback">Callback to refresh the information with</param>
        public override void EventRefresh(IServerChange callback)
        {
            // Pushes the current online state, format, supported formats and gamma to this one
            // callback immediately, according to the interfaces it implements.
            if (callback == null)
            {
                throw new Exception("Null callback type was passed in to SPRawDataSource.EventRefresh()");
            }
            (callback as IRawDataSourceChange)?.CameraOnlineChanged(this);
            (callback as IRawDataSourceChange)?.FrameFormatChanged(this);
            (callback as IRawDataSourceChange)?.SupportedFrameFormatsChanged(this);
            (callback as IGammaChange)?.GammaChanged(this);
            base.EventRefresh(callback);
        }


        /// <summary>
        /// Returns information about the state of the class. This can be passed back into SetState
        /// to restore this object to its present configuration.
        /// </summary>
        /// <returns>Class state as an object</returns>

        public IPersistentStateDictionary GetState()
        {
            // Saves lens, gamma and the current format name; this requires an active format.
            // CUSTOM_ON records whether the active setter is the custom instance, as the string
            // "True" or "False".
            var state = new PersistentStateDictionary
                {
                    {SPRawDataSourceState.LENS.ToString(), _lens.ToString()},
                    {SPRawDataSourceState.GAMMA.ToString(), _gamma},
                    {SPRawDataSourceState.CURRENT_FRAME_FORMAT.ToString(), _currentFrameFormat.ToString()}
                };
            // The custom ROI state is nested as its own dictionary and is only saved when a custom
            // format exists.
            if (_customFormat != null)
            {
                state[SPRawDataSourceState.CUSTOM_FRAME_FORMAT.ToString()] = _customFormat.GetState();
            }

            state[SPRawDataSourceState.CUSTOM_ON.ToString()] =
                _currentFrameFormat == _customFormat ? true.ToString() : false.ToString();

            return state;
        }

        /// <summary>
        /// Sets the state of the class based on the information passed into this function.
        /// 
        /// The information passed into this function is acquired from calling GetState.
        /// </summary>
        /// <param name="nodes">Class state as an object</param>
        public void SetState(IPersistentStateDictionary nodes)
        {
            // Restores in order: custom ROI state, active format, lens, gamma. The custom state
            // comes first, so that selecting the custom format applies the restored ROI. Each step
            // has its own try, so one bad or missing entry does not stop the rest.
            if (nodes == null)
                return;

            try
            {
                _customFormat?.SetState((IPersistentStateDictionary) nodes[SPRawDataSourceState.CUSTOM_FRAME_FORMAT.ToString()]);
            }
            catch
            {
                /* Do not worry about the custom frame state if it fails. */
            }
            try
            {
                if (bool.Parse(nodes[SPRawDataSourceState.CUSTOM_ON.ToString()] as string))
                {
                    if (!SetFrameFormatByName(Resources.CustomROI))
                    {
                        throw new SPAPIException("The requested format was not set by the camera hardware!");
                    }
                }
                else if (!SetFrameFormatByName(nodes[SPRawDataSourceState.CURRENT_FRAME_FORMAT.ToString()] as string))
                {
                    throw new SPAPIException("The requested format was not set by the camera hardware!");
                }
            }
            catch
            {
                /* Do not worry about the frame format if it fails. */
            }
            try
            {
                Lens = bool.Parse(nodes[SPRawDataSourceState.LENS.ToString()] as string);
            }
            catch
            {
            }

            try
            {
                // Goes through the Gamma setter, so the 0.1 to 10.0 range and the change
                // notification still apply.
                Gamma = double.Parse(nodes[SPRawDataSourceState.GAMMA.ToString()].ToString());
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The context is destroyed only if initialized. _camAPI is then set to null,
                    // so Start and Stop return early afterwards; errors during teardown are
                    // ignored.
                    if (_camAPI != null)
                    {
                        if (_camAPI.IsInitialized)
                        {
                            _camAPI.SPCaptureDestroyContext();
                        }
                        _camAPI = null;
                    }
                }
                catch
                {
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Public License

        protected override char[] LicenseChars
        {
            get
            {
                // Offline or on a failed read this returns eight '\0' characters; otherwise it
                // returns the _license array itself, freshly read from the camera.
                var license = new char[8];

                if (!_isOnline)
                    return (license);

                try
                {
                    GetCameraLicense();
                }
                catch
                {
                    return (license);
                }
                if (_license == null)
                    return (license);

                return (_license);
            }
            set
            {
                // Writing needs an online camera; the outcome is reported through _licensingMsg
                // rather than an exception.
                if (!_isOnline || _license == null)
                {
                    _licensingMsg = Resources.licenseNoCamera;
                    return;
                }
                _license = value;
                try
                {
                    SetCameraLicense();
                }
                catch
                {
                    _licensingMsg = Resources.licenseWriteError;
                    return;
                }
                _licensingMsg = Resources.licenseWriteSuccess;
            }
        }

        protected override IDemoPeriod DemoLicensePeriod
        {
            get
            {
                // Reads the license and builds the period from characters 1 to 3; offline or on a
                // read error it returns a default DemoPeriod and records the reason in
                // _licensingMsg.
                var defaultDate = new DemoPeriod();

                if (!_isOnline)
                {
                    _licensingMsg = Resources.licenseNoCamera;
                    return (defaultDate);
                }

                try
                {
                    GetCameraLicense();
                }
                catch (Exception e)
                {
                    _licensingMsg = e.Message;
                    return (defaultDate);
                }

                _licensingMsg = Resources.licenseReadSuccess;
                return new DemoPeriod(_license[1], _license[2], _license[3]);
            }
            set
            {
                if (!_isOnline)
                {
                    _licensingMsg = Resources.licenseNoCamera;
                    return;
                }

                // Month, year and duration go into characters 5 to 7, and then all eight
                // characters are written back to the camera.
                _license[5] = value.Month;
                _license[6] = value.Year;
                _license[7] = value.Duration;
                try
                {
                    SetCameraLicense();
                }
                catch (Exception e)
                {
                    _licensingMsg = Resources.licenseWriteError + " " + e.Message;
                    return;
                }
                _licensingMsg = Resources.licenseWriteSuccess;
            }
        }
        protected override String LicensingResultString => _licensingMsg;

        /// <summary>
        /// Fills the license with '0' first, so a failed read leaves all eight slots as '0'. It
        /// then reads 8 bytes from user area offset 0 and decodes them as ASCII into characters.
        /// The 16-byte buffers hold 8 bytes and 8 UTF-16 characters respectively, and ASCII
        /// decoding turns bytes above 127 into '?'.
        /// </summary>
        private unsafe void GetCameraLicense()
        {
            IntPtr tempBuff, convBuff;
            SPCaptureError ret;
            int i;
            for (i = 0; i < 8; i++)
            {
                _license[i] = '0';
            }
            tempBuff = Marshal.AllocHGlobal(16);
            convBuff = Marshal.AllocHGlobal(16);
            ret = _camAPI.SPCaptureReadUserArea(0, tempBuff, 8);
            if (ret != SPCaptureError.SP_CAPTURE_SUCCESS)
            {
                throw new ApplicationException(ret.ToString());
            }
            byte* pTempBuff = (byte*)(void*)tempBuff;
            char* pConvBuff = (char*)(void*)convBuff;
            Encoding.ASCII.GetChars(pTempBuff, 8, pConvBuff, 8);
            for (i = 0; i < 8; i++)
            {
                _license[i] = pConvBuff[i];
            }
            Marshal.FreeHGlobal(tempBuff);
            Marshal.FreeHGlobal(convBuff);
        }

        /// <summary>
        /// Copies the 8 license characters into unmanaged memory, encodes them as ASCII and writes
        /// 8 bytes to user area offset 0. Characters outside ASCII are written as '?'. A write
        /// error throws ApplicationException carrying the error code.
        /// </summary>
        private unsafe void SetCameraLicense()
        {
            IntPtr tempBuff = Marshal.AllocHGlobal(16);
            IntPtr convBuff = Marshal.AllocHGlobal(16);
            byte* pTempBuff = (byte*)(void*)tempBuff;
            char* pConvBuff = (char*)(void*)convBuff;
            for (int i = 0; i < 8; i++)
            {
                pConvBuff[i] = _license[i];
            }
            Encoding.ASCII.GetBytes(pConvBuff, 8, pTempBuff, 16);
            SPCaptureError ret = _camAPI.SPCaptureWriteUserArea(0, tempBuff, 8);
            if (ret != SPCaptureError.SP_CAPTURE_SUCCESS)
            {
                throw new ApplicationException(ret.ToString());
            }
            Marshal.FreeHGlobal(tempBuff);
            Marshal.FreeHGlobal(convBuff);
        }

        /// <summary>
        /// The eight license characters shared by the getters and setters above: characters 1 to 3
        /// are read as the demo period, and characters 5 to 7 are written from it.
        /// </summary>
        private char[] _license = new char[8];
        private string _licensingMsg;
        #endregion

    }
}
