/*
 * Drives a family of bus cameras through the raw data source interfaces. Enumeration fills a
 * serial-keyed camera table. Connect opens a control context for one camera and builds its frame
 * formats. SetSharedBuffers opens a second capture context bound to shared memory frames, which
 * Start, Read and Stop then use, so the call order is Connect, then SetSharedBuffers, then Start.
 * Bus arrival and removal callbacks set a camera's online flag. For the connected camera, removal
 * saves the trunk state and disconnects, and arrival reconnects and restores that state. Frame
 * format, license and gamma changes are broadcast through three change collections, and license
 * characters are read from and written back to storage chosen by camera model.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PGRCamera;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Fenreria.Source.PGRCamera.Properties;
using System.Reflection;
using System.IO;

namespace Fenreria.Source.PGRCamera
{
    public class PGRRawDataSource : RawDataSourceBase, IPGRRawDataSource, IRawCapture, IRawDataSourceEnumerator
    {
        private const string FENRERIA_SOURCE_PGRCAMERA_DLL = "Fenreria.Source.PGRCamera.dll";

        #region Member Variables

        /// <summary>
        /// Required for everything else; the constructor throws if the trunk does not supply it.
        /// </summary>
        private readonly IPGRAPI _pgrCamAPI;
        /// <summary>
        /// Started by Start and stopped by Stop; Read adds its Elapsed value, scaled by 1000 to
        /// milliseconds, to _baseTime to stamp each frame.
        /// </summary>
        readonly HiPerfTimer _hiPerfTimerObj = new HiPerfTimer();
        /// <summary>
        /// Entries are only appended, by AddCamera, and AddCamera ignores serials already in
        /// _cameraList, so each serial appears at most once. EnumerateDataSources returns this same
        /// list instance.
        /// </summary>
        private readonly IList<IDSInfo> _attachedCameras;
        /// <summary>
        /// Values are structs, so every change must read an entry, modify the copy and store it
        /// back under the same serial, as Callback, GetCameraLicense and LicenseChars do. Writing
        /// only to the copy is lost.
        /// </summary>
        private readonly Dictionary<uint, _CameraListStruct> _cameraList;
        /// <summary>
        /// Zero means no camera has been connected; IsOnline and LicenseString test for it. It is
        /// set only after a successful initialize in Connect and is kept by Disconnect, so an
        /// arrival callback can reconnect the same camera.
        /// </summary>
        private uint _currentSerialNumber;
        /// <summary>
        /// Control context of the connected camera. A non-zero value is what Connect, Disconnect
        /// and SetFrameFormatByName treat as "connected".
        /// </summary>
        private IntPtr _flyCaptureContext;
        /// <summary>
        /// Capture context created by SetSharedBuffers with the shared buffer list. Start, Stop and
        /// Read all go through it, not through _flyCaptureContext.
        /// </summary>
        private IntPtr _flyCaptureCaptureContext;
        /// <summary>
        /// Holding the delegates in fields keeps the registered instances referenced.
        /// EnsureContextCallbacks also uses a non-null arrival delegate as its "already registered"
        /// flag.
        /// </summary>
        private FlyCapture2Callback _flyCaptureArrivalCallback;
        private FlyCapture2Callback _flyCaptureRemovalCallback;
        private IPGRBinning _pgrBinning;
        private IPGRBitsPerPixel _pgrBitsPerPixel;
        private IEGB _pgrEGB;
        private IPGRFrameRate _pgrFrameRate;
        private ITrigger _pgrTrigger;
        private FrameRateRouter _frameRateRouter;
        private readonly ServerChangeCollection<IServerChange> _interfaceCallbackImp;
        private readonly ServerChangeCollection<IRawDataSourceChange> _frameFormatCallbackImp;
        private readonly ServerChangeCollection<IRawDataSourceLicenseChange> _licenseCallbackImp;
        /// <summary>
        /// Keyed by PGRFrameSetter.ToFormatString() and rebuilt by InitializeFrameFormats.
        /// SetFrameFormatByName looks setters up with keys it builds as "&lt;name&gt; x
        /// &lt;bpp&gt;", or "&lt;CustomROI&gt; x &lt;bpp&gt; &lt;binning&gt;" for custom formats.
        /// </summary>
        private readonly IDictionary<string, PGRFrameSetter> _pgrFrameFormatObjectDictionary;
        /// <summary>
        /// Display names shown to callers; GetSupportedFrameFormats returns this list instance
        /// directly, and it is replaced on every InitializeFrameFormats.
        /// </summary>
        private IList<string> _frameFormatList;
        /// <summary>
        /// Null until a format is set and again after Disconnect; SetROIFormat,
        /// CurrentFrameFormatName and SetState dereference it, so they need a connected camera.
        /// </summary>
        private PGRFrameSetter _pgrCurrentFrameFormat;
        private IDSInfo _strCamInfo;
        /// <summary>
        /// Captured from the trunk when the connected camera is removed and handed back to the
        /// trunk when it arrives again.
        /// </summary>
        IPersistentStateDictionary _saveCameraState;
        /// <summary>
        /// False only while FrameRateChange restarts capture, so Start keeps the running sequence
        /// counter instead of resetting it to zero.
        /// </summary>
        private bool _resetIDs = true;
        private IRawFrame[] _sharedBuffers;
        private uint[] _bufferIndex;
        private uint _buffersAvailable;
        /// <summary>
        /// Unmanaged array of the shared buffers' memory pointers, passed to the capture context by
        /// SetSharedBuffers.
        /// </summary>
        private IntPtr _captureBuffersParam;
        /// <summary>
        /// Wall-clock time taken at Start; frame timestamps are this value plus the timer's elapsed
        /// time.
        /// </summary>
        DateTime _baseTime;
        private bool _running;
        /// <summary>
        /// Holds the message from the last license write made through LicenseChars; "???" until the
        /// first write.
        /// </summary>
        string _licensingResultString = "???";
        ulong _sequenceID;

        private IPrivilegeDictionary _userPrivilege;
        private IPrivilegeDictionary _appPrivilege;
        private readonly ISettingsHelper _settingsHelper;
        #endregion
        #region Constructors
        /// <summary>
        /// Fails early when the trunk lacks the camera API. The data source info starts as an
        /// "Unknown" placeholder until Connect replaces it. Calling SetPrivilege with an empty
        /// dictionary builds the privilege tables and publishes the default per-application flags
        /// to the trunk. UniqueKey is get-only, so the GUID set here stays for the object's
        /// lifetime.
        /// </summary>
        public PGRRawDataSource(ICoreLogicTrunk trunk) : base(trunk)
        {
            Resources.Culture = SPGlobalization.GetGlobalization().GetCulture;
            _pgrCamAPI = this._dsTrunk.GetInterfaceX(PGRInterfaces.PGR_CAMERA_API.ToString()) as IPGRAPI;
            if (_pgrCamAPI == null)
            {
                throw new ArgumentNullException("PGR Camera API");
            }

            _settingsHelper = trunk.GetInterface<ISettingsHelper>(PersisterInterfaces.SETTINGS_HELPER.ToString());
            this._strCamInfo = this.BuildDSInfo("Unknown", String.Empty, "Unknown");
            this.SetPrivilege(new PrivilegeDictionary());
            this.UniqueKey = Guid.NewGuid().ToString();
            this._interfaceCallbackImp = new ServerChangeCollection<IServerChange>();
            this._frameFormatCallbackImp = new ServerChangeCollection<IRawDataSourceChange>();
            this._licenseCallbackImp = new ServerChangeCollection<IRawDataSourceLicenseChange>();
            this._cameraList = new Dictionary<uint, _CameraListStruct>();
            this._attachedCameras = new List<IDSInfo>();
            this._pgrFrameFormatObjectDictionary = new Dictionary<string, PGRFrameSetter>();
        }
        #endregion

        #region Private Library Calls
        /// <summary>
        /// Byte copy used by Read for frames that need no unpacking; count is in bytes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CopyMemory", SetLastError = false)]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);
        #endregion

        #region Private Methods
        /// <summary>
        /// Registers the arrival and removal handlers once. Connect calls this on every success,
        /// and the null check stops repeated connects from registering duplicates.
        /// </summary>
        void EnsureContextCallbacks()
        {
            if (_flyCaptureArrivalCallback != null)
            {
                return;
            }

            _flyCaptureArrivalCallback = new FlyCapture2Callback(ArrivalCallback);
            _pgrCamAPI.Fc2RegisterCallback(_flyCaptureArrivalCallback, fc2BusCallbackType.FC2_ARRIVAL, IntPtr.Zero);

            _flyCaptureRemovalCallback = new FlyCapture2Callback(RemovalCallback);
            _pgrCamAPI.Fc2RegisterCallback(_flyCaptureRemovalCallback, fc2BusCallbackType.FC2_REMOVAL, IntPtr.Zero);
        }

        /// <summary>
        /// Raised through the FrameRateRouter that Connect subscribes. A rate change while not
        /// capturing needs no action. While capturing, capture is restarted with _resetIDs cleared,
        /// so frame sequence IDs continue across the restart.
        /// </summary>
        private void FrameRateChange(object f)
        {
            if (!this._running)
            {
                return;
            }
            this.Stop();
            this._resetIDs = false;
            this.Start();
            this._resetIDs = true;
        }

        /// <summary>
        /// Fills the camera's eight license characters from a source chosen by model: an
        /// isolated-storage file for models 101 to 103, a register block for model 29360141, and
        /// otherwise a keyword read from camera registers or from settings. The array starts as all
        /// '0', so any failed read leaves "00000000". The work is done on a copy of the table
        /// entry, which is stored back at the end.
        /// </summary>
        private void GetCameraLicense(uint serialNumber, IntPtr flyCaptureContext)
        {
            _CameraListStruct _cameraListStruct = this._cameraList[serialNumber];
            // For example, camera name "FX33" with serial 12345 gives "FX3312345", which
            // LicenseString later returns.
            _cameraListStruct._licenseString = _cameraListStruct._cameraName + _cameraListStruct._serialNumber.ToString();
            _cameraListStruct._license = new char[8];
            for (int i = 0; i < 8; i++)
            {
                _cameraListStruct._license[i] = '0';
            }
            switch (this._cameraList[serialNumber]._cameraModel)
            {
                case 101u:
                case 102u:
                case 103u:
                    {
                        // The file name is the camera name, the serial and ".license". Up to 64
                        // bytes are read, each byte is taken as one char, and the text is
                        // decrypted. The first eight decrypted chars become the license. A missing
                        // file, or decrypted text shorter than eight chars, throws and is caught,
                        // which keeps the zeros or the chars copied so far.
                        IsolatedStorageFile machineStoreForAssembly = IsolatedStorageFile.GetMachineStoreForAssembly();
                        try
                        {
                            string path = _cameraListStruct._cameraName + _cameraListStruct._serialNumber.ToString() + ".license";
                            IsolatedStorageFileStream isolatedStorageFileStream = new IsolatedStorageFileStream(path, FileMode.Open, FileAccess.Read, machineStoreForAssembly);
                            byte[] buffer = new byte[64];
                            int bytesRead = isolatedStorageFileStream.Read(buffer, 0, 64);
                            isolatedStorageFileStream.Close();
                            StringBuilder stringBuilder = new StringBuilder();
                            for (int j = 0; j < bytesRead; j++)
                            {
                                stringBuilder.Append((char)buffer[j]);
                            }
                            string decrypted = Cryptography.Decrypt(stringBuilder.ToString(), "<LICENSE_FILE_KEY>");
                            for (int k = 0; k < 8; k++)
                            {
                                _cameraListStruct._license[k] = decrypted[k];
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }
                case 29360141u:
                    {
                        // A register gives a word offset; the eight license bytes are read from
                        // the block at the constant base plus offset times four. For example, an
                        // offset of 0x100 reads at base plus 0x400. The bytes are copied only when
                        // the read reports OK.
                        _pgrCamAPI.FlycaptureGetCameraRegister(flyCaptureContext, 4676u, out uint licenseOffset);
                        FlyCaptureError readError = _pgrCamAPI.FlycaptureReadRegisterBlock(flyCaptureContext, 65535, 4026531840u + licenseOffset * 4, out byte[] buffer, 8u);
                        if (readError == FlyCaptureError.FLYCAPTURE_OK)
                        {
                            for (int m = 0; m < 8; m++)
                            {
                                _cameraListStruct._license[m] = (char)buffer[m];
                            }
                        }

                        break;
                    }
                default:
                    {
                        // The difference is negative, so unchecked wraps it modulo 2^32 rather
                        // than throwing in a checked build.
                        uint keywordRegister = unchecked(4026532904u - 4042260480u);
                        _pgrCamAPI.FlycaptureGetCameraRegister(flyCaptureContext, keywordRegister, out uint keywordHeader);
                        uint[] keywordWords = new uint[2];

                        // The keyword is used only when the header's top byte equals 153. The
                        // header's low 24 bits count words, so the data begins that many times
                        // four bytes past the header register plus 4. For example, a count of 16
                        // starts 68 bytes after it. Two consecutive 32-bit words are then read.
                        if ((keywordHeader & 4278190080u) >> 24 == 153)
                        {
                            uint address = (keywordHeader & 0xFFFFFF) * 4 + keywordRegister + 4;
                            for (int i = 0; i < 2; i++)
                            {
                                _pgrCamAPI.FlycaptureGetCameraRegister(flyCaptureContext, address, out keywordWords[i]);
                                address += 4;
                            }
                            // Each word is unpacked high byte first into four chars. A byte that
                            // is not greater than '0', NUL included, is stored as '0'. For
                            // example, 0x41423000 gives 'A', 'B', '0', '0'.
                            for (int word = 0; word < 2; word++)
                            {
                                char c;
                                c = (char)((keywordWords[word] >> 24) & 255);
                                _cameraListStruct._license[word * 4] = (c > '0') ? c : '0';
                                c = (char)((keywordWords[word] >> 16) & 255);
                                _cameraListStruct._license[word * 4 + 1] = (c > '0') ? c : '0';
                                c = (char)((keywordWords[word] >> 8) & 255);
                                _cameraListStruct._license[word * 4 + 2] = (c > '0') ? c : '0';
                                c = (char)(keywordWords[word] & 255);
                                _cameraListStruct._license[word * 4 + 3] = (c > '0') ? c : '0';
                            }
                        }
                        else
                        {
                            // Fallback to a stored setting named "PGRCameraLicense" plus the
                            // serial. Only chars other than '0' overwrite the defaults. A missing
                            // value, or one shorter than eight chars, throws partway; the
                            // exception is swallowed, keeping whatever was copied.
                            try
                            {
                                string storedLicense = this._settingsHelper.ReadString("PGRCameraLicense" + this._cameraList[serialNumber]._serialNumber.ToString());
                                for (int i = 0; i < 8; i++)
                                {
                                    if (storedLicense[i] != '0')
                                    {
                                        _cameraListStruct._license[i] = storedLicense[i];
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        break;
                    }
            }
            // Writes the modified copy back, since _CameraListStruct is a value type.
            _cameraList[serialNumber] = _cameraListStruct;
        }

        /// <summary>
        /// Classifies a camera found on the bus and records it. An unrecognized model name in the
        /// first case returns before anything is recorded, so a later enumeration considers that
        /// camera again. Entries given model uint.MaxValue are recorded but get no firmware or
        /// license read and are not added to _attachedCameras. A temporary context is opened only
        /// when a register read needs one, and is destroyed in the finally block.
        /// </summary>
        private void AddCamera(FlyCaptureInfoEx flyCaptureInfo)
        {
            if (this._cameraList.ContainsKey(flyCaptureInfo.SerialNumber))
            {
                return;
            }
            IntPtr flyCaptureContext = IntPtr.Zero;
            // Creates and initializes the temporary context on first use and caches it in the
            // captured variable, which the finally block also sees. A failed initialize destroys
            // the context and returns zero, so the next call tries again from the start.
            IntPtr MyIPtr()
            {
                if (flyCaptureContext != IntPtr.Zero)
                {
                    return flyCaptureContext;
                }
                FlyCaptureError flyCaptureError = this._pgrCamAPI.FlycaptureCreateContext(out flyCaptureContext);
                if (flyCaptureError != FlyCaptureError.FLYCAPTURE_OK)
                {
                    return flyCaptureContext;
                }
                flyCaptureError = this._pgrCamAPI.FlycaptureInitialize(flyCaptureContext, (uint)flyCaptureInfo.iBusNum);
                if (flyCaptureError != FlyCaptureError.FLYCAPTURE_OK)
                {
                    this._pgrCamAPI.FlycaptureDestroyContext(flyCaptureContext);
                    flyCaptureContext = IntPtr.Zero;
                }
                return flyCaptureContext;
            }
            try
            {
                _CameraListStruct cameraListStruct = default(_CameraListStruct);
                cameraListStruct._serialNumber = flyCaptureInfo.SerialNumber;
                cameraListStruct._busIndex = (uint)flyCaptureInfo.iBusNum;
                cameraListStruct._online = true;
                cameraListStruct._USB3 = false;
                _CameraListStruct _cameraListStruct = cameraListStruct;
                switch (flyCaptureInfo.CameraModel)
                {
                    // The model name decides among three variants, each getting its model number,
                    // the FX flag and the value later reported as PixelScaleXum and PixelScaleYum.
                    // For example, a name containing "BC102" becomes "FX50" with model 102 and
                    // scale 9.9.
                    case FlyCaptureCameraModel.FLYCAPTURE_UNKNOWN:
                    case FlyCaptureCameraModel.FLYCAPTURE_DRAGONFLY:
                        {
                            string modelName = new string(flyCaptureInfo.pszModelName);
                            if (modelName.Contains("BC101"))
                            {
                                _cameraListStruct._cameraName = "FX33";
                                _cameraListStruct._cameraModel = 101u;
                                _cameraListStruct._FX = true;
                                _cameraListStruct._pixelScale = 7.4;
                            }
                            else if (modelName.Contains("BC102"))
                            {
                                _cameraListStruct._cameraName = "FX50";
                                _cameraListStruct._cameraModel = 102u;
                                _cameraListStruct._FX = true;
                                _cameraListStruct._pixelScale = 9.9;
                            }
                            else if (modelName.Contains("BC103"))
                            {
                                _cameraListStruct._cameraName = "FX33HD";
                                _cameraListStruct._cameraModel = 103u;
                                _cameraListStruct._FX = true;
                                _cameraListStruct._pixelScale = 4.65;
                            }
                            else
                            {
                                return;
                            }
                            break;
                        }
                    case FlyCaptureCameraModel.FLYCAPTURE_FIREFLY:
                    case FlyCaptureCameraModel.FLYCAPTURE_AIM:
                        {
                            // uint.MaxValue marks a camera that is recorded in _cameraList but
                            // never offered as a data source.
                            _cameraListStruct._cameraModel = uint.MaxValue;
                            break;
                        }
                    case FlyCaptureCameraModel.FLYCAPTURE_SCORPION:
                        {
                            _cameraListStruct._cameraName = "Scorpion";
                            // The mask and the comparison value are equal, so every bit of the
                            // mask must be set. When both tests match, the second one runs last
                            // and wins. When neither matches, the model stays 0 rather than the
                            // MaxValue marker, so the camera is still listed, under the name
                            // "Scorpion".
                            this._pgrCamAPI.FlycaptureGetCameraRegister(MyIPtr(), 7976u, out uint scorpionModel);
                            if ((scorpionModel & 0x500000) == 5242880)
                            {
                                _cameraListStruct._cameraModel = 5242883u;
                                _cameraListStruct._cameraName = "SCOR20";
                                _cameraListStruct._pixelScale = 4.4;
                            }
                            if ((scorpionModel & 0x800000) == 8388608)
                            {
                                _cameraListStruct._cameraModel = 8388611u;
                                _cameraListStruct._cameraName = "SCOR03";
                                _cameraListStruct._pixelScale = 9.9;
                            }
                            break;
                        }
                    default:
                        {
                            switch (flyCaptureInfo.CameraModel)
                            {
                                case FlyCaptureCameraModel.FLYCAPTURE_FIREFLY_MV:
                                    _cameraListStruct._cameraModel = 8u;
                                    _cameraListStruct._Firefly = true;
                                    _cameraListStruct._cameraName = "FIREFLY_MV";
                                    _cameraListStruct._pixelScale = 6.0;
                                    break;
                                case FlyCaptureCameraModel.FLYCAPTURE_GRASSHOPPER:
                                    {
                                        _cameraListStruct._cameraName = "Grasshopper";
                                        this._pgrCamAPI.FlycaptureGetCameraRegister(MyIPtr(), 7976u, out uint grasshopperModel);
                                        // Only the top 12 bits of the register select the variant;
                                        // any other value leaves model 0 and the name
                                        // "Grasshopper", which is still listed.
                                        uint sensorType = grasshopperModel & 0xFFF00000;
                                        switch (sensorType)
                                        {
                                            case 5242880u:
                                                _cameraListStruct._cameraModel = 5242893u;
                                                _cameraListStruct._cameraName = "GRAS20";
                                                _cameraListStruct._pixelScale = 4.4;
                                                break;
                                            case 8388608u:
                                                _cameraListStruct._cameraModel = 8388621u;
                                                _cameraListStruct._cameraName = "GRAS03";
                                                _cameraListStruct._pixelScale = 9.9;
                                                break;
                                        }
                                        break;
                                    }
                                default:
                                    _cameraListStruct._cameraModel = uint.MaxValue;
                                    break;
                            }
                            break;
                        }
                }
                // The entry must be in the table before GetCameraLicense runs, because that method
                // reads the entry by serial and stores its own copy back.
                this._cameraList.Add(flyCaptureInfo.SerialNumber, _cameraListStruct);
                if (_cameraListStruct._cameraModel != uint.MaxValue)
                {
                    // The firmware value is stored into the table before GetCameraLicense runs,
                    // since that method copies the table entry and writes it back; otherwise it
                    // would overwrite the entry without the firmware version.
                    this._pgrCamAPI.FlycaptureGetCameraRegister(MyIPtr(), 8032u, out _cameraListStruct._firmwareVersion);
                    this._cameraList[flyCaptureInfo.SerialNumber] = _cameraListStruct;
                    this.GetCameraLicense(_cameraListStruct._serialNumber, MyIPtr());
                    string dataSourceName = _cameraListStruct._cameraName;
                    this._attachedCameras.Add(new DataSourceInfo(Environment.MachineName, dataSourceName, flyCaptureInfo.SerialNumber.ToString(), FENRERIA_SOURCE_PGRCAMERA_DLL, dataSourceName));
                }
            }
            finally
            {
                // Runs on every exit, including the early return for unrecognized names, and
                // destroys only a context that MyIPtr actually created.
                if (flyCaptureContext != IntPtr.Zero)
                {
                    this._pgrCamAPI.FlycaptureDestroyContext(flyCaptureContext);
                }
            }
        }

        /// <summary>
        /// Runs the bus scan through InterProcessLock.TryInLock under a fixed name with a 30-second
        /// timeout. Models whose name contains "GS2" or "GS3" are skipped here. Every other camera
        /// goes to AddCamera, which ignores serials already known, so repeated scans only add new
        /// cameras.
        /// </summary>
        private void EnumerateCameras()
        {
            InterProcessLock.TryInLock("Fenreria.PGREnumeration",
                TimeSpan.FromSeconds(30),
                () =>
                {
                    uint cameraCount = 0u;
                    this._pgrCamAPI.FlycaptureBusCameraCount(ref cameraCount);
                    if (cameraCount == 0)
                    {
                        return;
                    }
                    FlyCaptureInfoEx cameraInfo = default(FlyCaptureInfoEx);
                    int infoSize = Marshal.SizeOf(cameraInfo);
                    IntPtr pData = IntPtr.Zero;
                    try
                    {
                        // The byte count is computed in long before the cast, so the product of
                        // entry size and camera count does not overflow int arithmetic. For
                        // example, a 1,000-byte entry and 4 cameras allocate 4,000 bytes.
                        pData = Marshal.AllocHGlobal((int)(infoSize * (long)cameraCount));
                        // The count is passed by reference, and the loop uses the value the call
                        // leaves in it.
                        this._pgrCamAPI.FlycaptureBusEnumerateCamerasEx(pData, ref cameraCount);
                        for (uint index = 0u; index < cameraCount; index += 1u)
                        {
                            IntPtr entry = IntPtr.Add(pData, (int)(infoSize * (long)index));
                            cameraInfo = (FlyCaptureInfoEx)Marshal.PtrToStructure(entry, typeof(FlyCaptureInfoEx));
                            string modelName = new string(cameraInfo.pszModelName);
                            if (!modelName.Contains("GS2") && !modelName.Contains("GS3"))
                            {
                                this.AddCamera(cameraInfo);
                            }
                        }
                    }
                    finally
                    {
                        if (pData != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(pData);
                        }
                    }
                });
        }

        public string FirmwareVersion
        {
            get
            {
                uint firmwareVersion = this._cameraList[this._currentSerialNumber]._firmwareVersion;
                uint major = (firmwareVersion & 4278190080u) >> 24;
                uint minor = (firmwareVersion & 16711680u) >> 16;
                uint revision = (firmwareVersion & 61440u) >> 12;
                uint build = firmwareVersion & 4095u;
                return string.Format("{0}.{1}.{2}.{3}", major, minor, revision, build);
            }
        }

        /// <summary>
        /// Before any connect, serial 0 is not a key, and the lookup's exception is turned into
        /// false. IsFirefly and IsUSB3 below work the same way.
        /// </summary>
        public bool IsFX
        {
            get
            {
                try
                {
                    return this._cameraList[this._currentSerialNumber]._FX;
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsFirefly
        {
            get
            {
                try
                {
                    return this._cameraList[this._currentSerialNumber]._Firefly;
                }
                catch
                {
                    return false;
                }
            }
        }

        public bool IsUSB3
        {
            get
            {
                try
                {
                    return this._cameraList[this._currentSerialNumber]._USB3;
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion
        #region Public Callback
        /// <summary>
        /// Callback casts 3 to FlyCaptureBusEvent and acts only when it is
        /// FLYCAPTURE_MESSAGE_DEVICE_ARRIVAL; RemovalCallback's 4 must likewise cast to
        /// FLYCAPTURE_MESSAGE_DEVICE_REMOVAL.
        /// </summary>
        public void ArrivalCallback(IntPtr pParam, uint serialNumber)
        {
            this.Callback(pParam, 3, serialNumber);
        }

        public void RemovalCallback(IntPtr pParam, uint serialNumber)
        {
            this.Callback(pParam, 4, serialNumber);
        }

        /// <summary>
        /// Only serials already in _cameraList are handled, so a camera never enumerated is ignored
        /// here. Every known camera gets its online flag updated. Only the connected camera also
        /// goes through a reconnect or a disconnect and fires CameraOnlineChanged.
        /// </summary>
        public void Callback(IntPtr pParam, int iMessage, uint ulParam)
        {
            switch ((FlyCaptureBusEvent)iMessage)
            {
                case FlyCaptureBusEvent.FLYCAPTURE_MESSAGE_DEVICE_ARRIVAL:
                    {
                        if (this._cameraList.ContainsKey(ulParam))
                        {
                            _CameraListStruct value = this._cameraList[ulParam];
                            value._online = true;
                            this._cameraList[ulParam] = value;
                            if (ulParam == this._currentSerialNumber)
                            {
                                // The license is read again on arrival, through a context that is
                                // always destroyed afterwards. Connect then opens a fresh control
                                // context, since Disconnect cleared the old one at removal.
                                IntPtr ptr = IntPtr.Zero;
                                try
                                {
                                    this._pgrCamAPI.FlycaptureCreateContext(out ptr);
                                    this.GetCameraLicense(ulParam, ptr);
                                }
                                finally
                                {
                                    if (ptr != IntPtr.Zero)
                                    {
                                        this._pgrCamAPI.FlycaptureDestroyContext(ptr);
                                    }
                                }
                                Connect(this._currentSerialNumber.ToString());
                                ((IPersistent)this._dsTrunk).SetState(this._saveCameraState);
                                _frameFormatCallbackImp.CallAll((IRawDataSourceChange cb) => cb.CameraOnlineChanged(this));
                            }
                        }
                        break;
                    }
                case FlyCaptureBusEvent.FLYCAPTURE_MESSAGE_DEVICE_REMOVAL:
                    {
                        if (this._cameraList.ContainsKey(ulParam))
                        {
                            _CameraListStruct value = this._cameraList[ulParam];
                            value._online = false;
                            this._cameraList[ulParam] = value;
                            if (ulParam == this._currentSerialNumber)
                            {
                                // The trunk state is taken before Disconnect tears down the
                                // context and clears the current frame format, so arrival can
                                // restore the same settings.
                                this._saveCameraState = ((IPersistent)this._dsTrunk).GetState();
                                Disconnect();
                                _frameFormatCallbackImp.CallAll((IRawDataSourceChange cb) => cb.CameraOnlineChanged(this));
                            }
                        }
                        break;
                    }
            }
        }
        #endregion

        #region IPGRRawDataSource Members

        /// <summary>
        /// Rebuilds the format setters for a camera. The master encoding comes from the model.
        /// Standard formats 3 down to 0 and modes 7 down to 0 come from inquiry bitmasks, and
        /// model-specific custom setters are added after them. Each custom setter is constructed
        /// right after the shared PGRDef.V_MODE_INQ entry it uses is written, and that entry
        /// changes between constructions, so this order matters. Finally the display list is built
        /// from the dictionary.
        /// </summary>
        private void InitializeFrameFormats(uint serialNumber)
        {
            this._frameFormatList = new List<string>();
            var masterEncoding = DataEncoding.L8;
            switch (_cameraList[serialNumber]._cameraModel)
            {
                case 8:
                    masterEncoding = DataEncoding.L8;
                    break;
                case 29360141:
                    masterEncoding = DataEncoding.L16_10;
                    break;
                case 5242893:
                case 8388621:
                    masterEncoding = DataEncoding.L16_12;
                    break;
                case 5242883:
                case 8388611:
                    masterEncoding = DataEncoding.L16_10;
                    break;
                default:
                    masterEncoding = DataEncoding.L8;
                    break;
            }
            this._pgrFrameFormatObjectDictionary.Clear();
            BPP.MasterEncoding = masterEncoding;
            _pgrCamAPI.FlycaptureGetCameraRegister(_flyCaptureContext, PGRDef.V_FORMAT_INQ, out uint formatInquiry);
            // The format bit starts at bit 28 for format 3 and moves up one bit per step, so
            // format 0 is tested at bit 31. For example, an inquiry value with only bit 31 set
            // offers format 0 only.
            uint formatBit = 268435456u;
            PGRFrameSetter frameSetter = null;
            for (int format = 3; format >= 0; format--)
            {
                if ((formatInquiry & formatBit) != 0)
                {
                    // Each format's mode inquiry register is at 384 plus four times the format, so
                    // format 2 reads register 392. Mode 7 is tested at bit 24 and mode 0 at bit
                    // 31.
                    _pgrCamAPI.FlycaptureGetCameraRegister(_flyCaptureContext, (uint)(384 + format * 4), out uint modeInquiry);
                    uint modeBit = 16777216u;
                    for (int mode = 7; mode >= 0; mode--)
                    {
                        // A mode is added only when the camera offers it and the PGRDef.V_MODE_INQ
                        // entry for it has a positive first value. Dictionary.Add throws if two
                        // setters produce the same format string.
                        if ((modeInquiry & modeBit) != 0 && PGRDef.V_MODE_INQ[format][mode][0] > 0)
                        {
                            frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, (uint)format, (uint)mode);
                            this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                        }
                        modeBit <<= 1;
                    }
                }
                formatBit <<= 1;
            }
            // The register value is turned into a register address by multiplying by four and
            // subtracting the constant. The value read there packs the maximum width in its high
            // 16 bits and the height in its low 16 bits. For example, 0x05000400 gives 1280 by
            // 1024.
            _pgrCamAPI.FlycaptureGetCameraRegister(_flyCaptureContext, 0x2E0u, out uint format7Offset);
            uint maxSizeRegister = (format7Offset * 4) - 0x0F00000;
            _pgrCamAPI.FlycaptureGetCameraRegister(_flyCaptureContext, maxSizeRegister, out uint maxSize);
            int maxWidth = (int)((maxSize >> 16) & 0xFFFF);
            int maxHeight = (int)(maxSize & 0xFFFF);
            switch (this._cameraList[serialNumber]._cameraModel)
            {
                // Only one format is offered, so the standard formats are dropped. Its setter is a
                // single custom mode with an 8-bit entry, 480 pixels wide and centred. For
                // example, a MaxWidth of 752 gives OffsetX (752 - 480) / 2 = 136.
                case PGRDef.FIREFLY_MV:
                    this._pgrFrameFormatObjectDictionary.Clear();
                    this.Binning.MaxBinning = 1;
                    PGRDef.V_MODE_INQ[7][0][1] = maxWidth;
                    PGRDef.V_MODE_INQ[7][0][2] = maxHeight;
                    PGRDef.V_MODE_INQ[7][0][3] = 1;
                    PGRDef.V_MODE_INQ[7][0][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 0u);
                    frameSetter.Width = 480;
                    frameSetter.OffsetX = (frameSetter.MaxWidth - 480) / 2;
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    break;
                // Four custom setters: formats 8 and 7, each at table depth 8 and 12. All four are
                // built from entry [7][0], and the table is reset to 8 between pairs so each
                // construction sees the intended value.
                case PGRDef.GS3_U3_28S4M:
                    this.Binning.MaxBinning = 1;
                    PGRDef.V_MODE_INQ[7][0][1] = maxWidth;
                    PGRDef.V_MODE_INQ[7][0][2] = maxHeight;
                    PGRDef.V_MODE_INQ[7][0][3] = 1;
                    PGRDef.V_MODE_INQ[7][0][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 8u, 0u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][0][4] = 12;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 8u, 0u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][0][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 0u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][0][4] = 12;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 0u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    break;
                // Mode 0 is the full sensor and mode 1 is half width and height with a table
                // binning value of 2, each at depths 8 and 16. For example, a 640 by 480 maximum
                // gives a 320 by 240 mode 1. GRASSHOPPER_20 and SCORPION_03 below repeat the same
                // pattern.
                case PGRDef.GRASSHOPPER_03:
                    this.Binning.MaxBinning = 2;
                    PGRDef.V_MODE_INQ[7][0][1] = maxWidth;
                    PGRDef.V_MODE_INQ[7][0][2] = maxHeight;
                    PGRDef.V_MODE_INQ[7][0][3] = 1;
                    PGRDef.V_MODE_INQ[7][0][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 0u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][0][4] = 16;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 0u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][1][1] = maxWidth / 2;
                    PGRDef.V_MODE_INQ[7][1][2] = maxHeight / 2;
                    PGRDef.V_MODE_INQ[7][1][3] = 2;
                    PGRDef.V_MODE_INQ[7][1][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 1u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][1][4] = 16;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 1u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    break;
                case PGRDef.GRASSHOPPER_20:
                    this.Binning.MaxBinning = 2;
                    PGRDef.V_MODE_INQ[7][0][1] = maxWidth;
                    PGRDef.V_MODE_INQ[7][0][2] = maxHeight;
                    PGRDef.V_MODE_INQ[7][0][3] = 1;
                    PGRDef.V_MODE_INQ[7][0][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 0u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][0][4] = 16;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 0u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][1][1] = maxWidth / 2;
                    PGRDef.V_MODE_INQ[7][1][2] = maxHeight / 2;
                    PGRDef.V_MODE_INQ[7][1][3] = 2;
                    PGRDef.V_MODE_INQ[7][1][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 1u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][1][4] = 16;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 1u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    break;
                case PGRDef.SCORPION_03:
                    this.Binning.MaxBinning = 2;
                    PGRDef.V_MODE_INQ[7][0][1] = maxWidth;
                    PGRDef.V_MODE_INQ[7][0][2] = maxHeight;
                    PGRDef.V_MODE_INQ[7][0][3] = 1;
                    PGRDef.V_MODE_INQ[7][0][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 0u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][0][4] = 16;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 0u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][1][1] = maxWidth / 2;
                    PGRDef.V_MODE_INQ[7][1][2] = maxHeight / 2;
                    PGRDef.V_MODE_INQ[7][1][3] = 2;
                    PGRDef.V_MODE_INQ[7][1][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 1u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][1][4] = 16;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 1u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    break;
                // Same pattern as above, except the full-size custom mode uses table entry and
                // mode 7 instead of 0. Models not handled by this switch keep only the standard
                // formats and an unchanged MaxBinning.
                case PGRDef.SCORPION_20:
                    this.Binning.MaxBinning = 2;
                    PGRDef.V_MODE_INQ[7][7][1] = maxWidth;
                    PGRDef.V_MODE_INQ[7][7][2] = maxHeight;
                    PGRDef.V_MODE_INQ[7][7][3] = 1;
                    PGRDef.V_MODE_INQ[7][7][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 7u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][7][4] = 16;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 7u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][1][1] = maxWidth / 2;
                    PGRDef.V_MODE_INQ[7][1][2] = maxHeight / 2;
                    PGRDef.V_MODE_INQ[7][1][3] = 2;
                    PGRDef.V_MODE_INQ[7][1][4] = 8;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 1u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    PGRDef.V_MODE_INQ[7][1][4] = 16;
                    frameSetter = new PGRFrameSetter(_dsTrunk, masterEncoding, 7u, 1u);
                    this._pgrFrameFormatObjectDictionary.Add(frameSetter.ToFormatString(), frameSetter);
                    break;
            }
            // Several setters can share one ToString while their ToFormatString keys differ, for
            // example by depth, so the Contains check lists each display name once. Custom setters
            // are hidden except on a Firefly, where the single setter's name gets the CustomROI
            // prefix. That prefix later sends it down SetFrameFormatByName's custom path.
            foreach (PGRFrameSetter formatSetter in this._pgrFrameFormatObjectDictionary.Values)
            {
                if (!formatSetter.ToFormatString().Contains(Resources.Custom) || IsFirefly)
                {
                    if (!this._frameFormatList.Contains(formatSetter.ToString()))
                    {
                        if (IsFirefly)
                        {
                            this._frameFormatList.Add(Resources.CustomROI + " " + formatSetter.ToString());
                        }
                        else
                        {
                            this._frameFormatList.Add(formatSetter.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// uint.Parse throws on a non-numeric serial. An unknown serial triggers one rescan before
        /// Connect gives up. Reconnecting to the already connected serial returns true at once;
        /// connecting to another one first stops and disconnects the current camera. The sequence
        /// is: open and initialize the context, reset registers, adjust model-specific registers
        /// and properties, build formats, select a format, pick the frame rate, subscribe to rate
        /// changes, and register bus callbacks.
        /// </summary>
        public override bool Connect(string sDSSerial)
        {
            uint serialNumber = uint.Parse(sDSSerial);
            if (!this._cameraList.ContainsKey(serialNumber))
            {
                EnumerateCameras();
                if (!this._cameraList.ContainsKey(serialNumber))
                {
                    return false;
                }
            }
            if (!this._flyCaptureContext.Equals(IntPtr.Zero))
            {
                if (serialNumber == this._currentSerialNumber)
                {
                    return true;
                }
                Stop();
                Disconnect();
            }
            this._pgrCamAPI.FlycaptureCreateContext(out this._flyCaptureContext);
            this._dsTrunk.AddInterfaceX(PGRInterfaces.FLYCAPTURE_CONTEXT.ToString(), this._flyCaptureContext);
            if (this._flyCaptureContext.Equals(IntPtr.Zero))
            {
                return false;
            }
            FlyCaptureError flyCaptureError = this._pgrCamAPI.FlycaptureInitialize(this._flyCaptureContext, this._cameraList[serialNumber]._busIndex);
            if (flyCaptureError != FlyCaptureError.FLYCAPTURE_OK)
            {
                return false;
            }
            // The current serial changes only after initialization succeeded, so a failed attempt
            // leaves the previous serial in place.
            this._currentSerialNumber = serialNumber;
            this._strCamInfo = BuildDSInfo(this._cameraList[serialNumber]._cameraName,
                this._currentSerialNumber.ToString(), this._cameraList[serialNumber]._cameraName);
            this._pgrCamAPI.FlycaptureSetCameraRegister(this._flyCaptureContext, PGRDef.INITIALIZE, PGRDef._Initialize);
            this._pgrCamAPI.FlycaptureSetCameraRegister(this._flyCaptureContext, PGRDef.IMAGE_DATA_FORMAT, PGRDef.Y16_DataFormat);
            switch (this._cameraList[serialNumber]._cameraModel)
            {
                case PGRDef.GRASSHOPPER_20:
                    this._pgrCamAPI.FlycaptureSetCameraRegister(this._flyCaptureContext, PGRDef.CLOCK_RATE, PGRDef.CLOCK_RATE_HIGH);
                    break;
                case PGRDef.GS3_U3_28S4M:
                    // Reads four bytes at an offset taken from a data flash register and assembles
                    // them low byte first. The value is written to TAP_BALANCE only when the
                    // masked bits equal 0x82000000: bits 31 and 25 set, bit 24 clear. For example,
                    // bytes 10 00 00 82 give 0x82000010, which is written.
                    this._pgrCamAPI.FlycaptureGetCameraRegister(this._flyCaptureContext, PGRDef.DATA_FLASH_DATA, out uint reg);
                    byte[] buffer = new byte[4];
                    flyCaptureError = this._pgrCamAPI.FlycaptureReadRegisterBlock(this._flyCaptureContext, 65535, 4026531840u + reg * 4 + 16, out buffer, 4u);
                    uint registerValue = ((uint)buffer[3] << 24) | ((uint)buffer[2] << 16) | ((uint)buffer[1] << 8) | (uint)buffer[0];
                    if ((registerValue & 0x83000000u) == 2181038080u)
                    {
                        this._pgrCamAPI.FlycaptureSetCameraRegister(this._flyCaptureContext, PGRDef.TAP_BALANCE, registerValue);
                    }
                    break;
            }
            bool isOnePush, isOn, isAuto;
            int valueA, valueB;
            if (this._cameraList[serialNumber]._cameraModel == PGRDef.GS3_U3_28S4M)
            {
                // Keeps the current frame rate values but sets the property on and automatic.
                this._pgrCamAPI.FlycaptureGetCameraPropertyEx(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_FRAME_RATE, out isOnePush, out isOn, out isAuto, out valueA, out valueB);
                this._pgrCamAPI.FlycaptureSetCameraPropertyEx(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_FRAME_RATE, false, true, true, valueA,
                    valueB);
            }
            // Runs only when the shutter was on or automatic. That case sets shutter to off and
            // manual, gain and brightness to on and manual with brightness forced to 0, and auto
            // exposure and white balance to off. The last two calls reuse the valueA and valueB
            // from the brightness read.
            this._pgrCamAPI.FlycaptureGetCameraPropertyEx(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_SHUTTER, out isOnePush, out isOn, out isAuto, out valueA, out valueB);
            if (isOn || isAuto)
            {
                this._pgrCamAPI.FlycaptureSetCameraPropertyEx(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_SHUTTER, false, false, false, valueA,
                    valueB);
                this._pgrCamAPI.FlycaptureGetCameraPropertyEx(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN, out isOnePush, out isOn, out isAuto, out valueA, out valueB);
                this._pgrCamAPI.FlycaptureSetCameraPropertyEx(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_GAIN, false, true, false, valueA,
                    valueB);
                this._pgrCamAPI.FlycaptureGetCameraPropertyEx(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_BRIGHTNESS, out isOnePush, out isOn, out isAuto, out valueA, out valueB);
                this._pgrCamAPI.FlycaptureSetCameraPropertyEx(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_BRIGHTNESS, false, true, false, valueA,
                    valueB);
                this._pgrCamAPI.FlycaptureSetCameraAbsProperty(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_BRIGHTNESS, 0f);

                this._pgrCamAPI.FlycaptureSetCameraPropertyEx(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_AUTO_EXPOSURE, false, false, false, valueA,
                    valueB);
                this._pgrCamAPI.FlycaptureSetCameraPropertyEx(this._flyCaptureContext, FlyCaptureProperty.FLYCAPTURE_WHITE_BALANCE, false, false, false, valueA,
                    valueB);
            }
            // Formats must exist before one can be selected below; the Firefly defaults are
            // applied after this call, before the first format is selected.
            this.InitializeFrameFormats(serialNumber);
            if (_cameraList[serialNumber]._cameraModel == PGRDef.FIREFLY_MV)
            {
                BPP.DefaultBitsPerPixel = 8;
                _gamma = 1.35;
                _lens = true;

            }

            // Keeps the current format's name when one is set, otherwise takes the first listed
            // name. An empty list throws here, and the boolean result is not checked.
            this.SetFrameFormatByName(_pgrCurrentFrameFormat?.ToString() ?? _frameFormatList[0]);
            this._pgrEGB = this._dsTrunk.GetInterfaceX(RawDataSourceInterfaces.EGB.ToString()) as IEGB;
            this._pgrFrameRate = this._dsTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString()) as IPGRFrameRate;
            // Selects the last entry of the supported rate list; an empty list throws.
            IList<double> supportedFrameRates = this._pgrFrameRate.GetSupportedFrameRates();
            this._pgrFrameRate.FrameRate = supportedFrameRates[supportedFrameRates.Count - 1];
            this._pgrTrigger = this._dsTrunk.GetInterfaceX(RawDataSourceInterfaces.TRIGGER.ToString()) as ITrigger;
            // A new router is created on every connect and registered with the frame rate object.
            // Registration refused by it throws, and Disconnect unhooks and drops the router
            // again.
            FrameRateRouter frameRateRouter = new FrameRateRouter("PGRRawDataSource");
            if (this._pgrFrameRate is ISupportServerChange supportServerChange && !supportServerChange.AddCallback(frameRateRouter))
            {
                throw new InvalidOperationException("Unable to register for framerate change events");
            }
            frameRateRouter.FrameRateChange += FrameRateChange;
            this._frameRateRouter = frameRateRouter;
            EnsureContextCallbacks();
            return true;
        }

        private IDSInfo BuildDSInfo(string dataSourceName, string serialNumber, string modelNumber)
        {
            return new DataSourceInfo(Environment.MachineName, dataSourceName, serialNumber, FENRERIA_SOURCE_PGRCAMERA_DLL, modelNumber);
        }

        /// <summary>
        /// Does nothing when not connected. Capture is stopped before the context goes away, and
        /// the rate router is unsubscribed so a later rate change cannot restart capture. Only the
        /// control context is destroyed here; the capture context stays until SetSharedBuffers or
        /// Dispose. If destroying fails, the exception leaves _flyCaptureContext set.
        /// </summary>
        public override void Disconnect()
        {
            FlyCaptureError flyCaptureError = FlyCaptureError.FLYCAPTURE_OK;
            if (this._flyCaptureContext.Equals(IntPtr.Zero))
            {
                return;
            }
            Stop();
            if (this._frameRateRouter != null)
            {
                (this._pgrFrameRate as ISupportServerChange)?.RemoveCallback(this._frameRateRouter);
                this._frameRateRouter.FrameRateChange -= FrameRateChange;
                this._frameRateRouter = null;
            }
            flyCaptureError = this._pgrCamAPI.FlycaptureDestroyContext(this._flyCaptureContext);
            if (flyCaptureError != FlyCaptureError.FLYCAPTURE_OK)
            {
                throw new Exception("Error during disconnect!");
            }
            this._flyCaptureContext = IntPtr.Zero;
            this._pgrCurrentFrameFormat = null;
        }

        /// <summary>
        /// Converts a region given in unbinned pixels into binned units rounded to the nearest
        /// allowed step, then caps it to the sensor. For example, width 1000 with binning 2 and a
        /// step of 8 gives 1000 / 2 / 8 = 62.5, which rounds to 63, so 504. The cap is MaxWidth /
        /// 2. Binning 0 throws DivideByZeroException. The values are written to the current setter,
        /// which SetFrameFormatByName copies into the custom setter.
        /// </summary>
        public override bool SetROIFormat(IROIFormat format)
        {
            IRawFrameFormat currentFrameFormat = this.CurrentFrameFormat;
            int roiOffsetUnitHorz = this._pgrCurrentFrameFormat.ROIOffsetUnitHorz;
            int roiOffsetUnitVert = this._pgrCurrentFrameFormat.ROIOffsetUnitVert;
            int roiPixelUnitHorz = this._pgrCurrentFrameFormat.ROIPixelUnitHorz;
            int roiPixelUnitVert = this._pgrCurrentFrameFormat.ROIPixelUnitVert;
            int binning = format.Binning;
            currentFrameFormat.Width = Math.Min((int)(format.Width / binning / (double)roiPixelUnitHorz + 0.5) * roiPixelUnitHorz, this._pgrCurrentFrameFormat.MaxWidth / binning);
            currentFrameFormat.Height = Math.Min((int)(format.Height / binning / (double)roiPixelUnitVert + 0.5) * roiPixelUnitVert, this._pgrCurrentFrameFormat.MaxHeight / binning);
            // Offsets are capped so the region still fits: the maximum offset is the binned
            // maximum size minus the new width or height.
            currentFrameFormat.OffsetX = Math.Min((int)(format.XOffset / binning / (double)roiOffsetUnitHorz + 0.5) * roiOffsetUnitHorz, currentFrameFormat.MaxWidth / binning - currentFrameFormat.Width);
            currentFrameFormat.OffsetY = Math.Min((int)(format.YOffset / binning / (double)roiOffsetUnitVert + 0.5) * roiOffsetUnitVert, currentFrameFormat.MaxHeight / binning - currentFrameFormat.Height);
            IBinning binningControl = (IBinning)this._dsTrunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString());
            binningControl.Binning = format.Binning.ToString() + "x" + format.Binning;
            return this.SetFrameFormatByName(Resources.CustomROI);
        }

        public override bool BinningAffectsROIOffsets => true;

        /// <summary>
        /// Returns false when not connected or when no setter matches the built key. Any name
        /// containing Custom maps to the custom key built from the current depth and binning, and
        /// the rest of the name is ignored. Other names become "&lt;name&gt; x &lt;bpp&gt;", for
        /// example "N x 16". PreChanged fires only after the key is found, and Changed and
        /// PostChanged follow SetFormat.
        /// </summary>
        public override bool SetFrameFormatByName(string strFrameFormatName)
        {
            if (_flyCaptureContext.Equals(IntPtr.Zero))
            {
                return false;
            }
            StringBuilder stringBuilder = new StringBuilder();
            if (strFrameFormatName.Contains(Resources.Custom))
            {
                stringBuilder.Append(Resources.CustomROI);
                stringBuilder.Append(" x ");
                stringBuilder.Append(BPP.BitsPerPixel);
                stringBuilder.Append(" ");
                stringBuilder.Append(this.Binning.ToString());
            }
            else
            {
                stringBuilder.Append(strFrameFormatName);
                stringBuilder.Append(" x ");
                stringBuilder.Append(BPP.BitsPerPixel);
            }
            if (!this._pgrFrameFormatObjectDictionary.ContainsKey(stringBuilder.ToString()))
            {
                return false;
            }
            _frameFormatCallbackImp.CallAll((IRawDataSourceChange cb) => cb.FrameFormatPreChanged(this));
            PGRFrameSetter frameSetter = _pgrFrameFormatObjectDictionary[stringBuilder.ToString()];
            // When moving from one custom setter to another, for example after a depth or binning
            // change, the region geometry is carried over so the ROI is kept.
            if (_pgrCurrentFrameFormat != null
                && frameSetter != _pgrCurrentFrameFormat
                && _pgrCurrentFrameFormat.VideoMode == FlyCaptureVideoMode.FLYCAPTURE_VIDEOMODE_CUSTOM
                && frameSetter.ToFormatString().Contains(Resources.Custom))
            {
                frameSetter.Width = _pgrCurrentFrameFormat.Width;
                frameSetter.Height = _pgrCurrentFrameFormat.Height;
                frameSetter.OffsetX = _pgrCurrentFrameFormat.OffsetX;
                frameSetter.OffsetY = _pgrCurrentFrameFormat.OffsetY;
            }
            _pgrCurrentFrameFormat = frameSetter;
            _pgrCurrentFrameFormat.SetFormat();
            _frameFormatCallbackImp.CallAll((IRawDataSourceChange cb) => cb.FrameFormatChanged(this));
            _frameFormatCallbackImp.CallAll((IRawDataSourceChange cb) => cb.FrameFormatPostChanged(this));
            return true;
        }

        public override string CurrentFrameFormatName => this._pgrCurrentFrameFormat.ToString();

        public override IList<string> GetSupportedFrameFormats()
        {
            return this._frameFormatList;
        }

        public override IRawFrameFormat CurrentFrameFormat => this._pgrCurrentFrameFormat;

        public override IDSInfo DataSourceInfo => this._strCamInfo;

        /// <summary>
        /// Serial 0 means nothing has been connected yet, which also avoids a failed table lookup.
        /// </summary>
        public override bool IsOnline => this._currentSerialNumber != 0 && this._cameraList[this._currentSerialNumber]._online;

        public override string LicenseString
        {
            get
            {
                if (this._currentSerialNumber == 0u)
                {
                    return "UNKNOWN000000";
                }
                return this._cameraList[this._currentSerialNumber]._licenseString;
            }
        }

        /// <summary>
        /// Stores the current license chars by model: an encrypted isolated-storage file for models
        /// 101 to 103, the register block for model 29360141, and otherwise the WriteKeyword.exe
        /// tool. A false result carries the reason in userMessage. Every branch that does not
        /// return false ends with the success message.
        /// </summary>
        private bool LicenseDataSource(out string userMessage)
        {
            switch (this._cameraList[this._currentSerialNumber]._cameraModel)
            {
                case 101u:
                case 102u:
                case 103u:
                    {
                        IsolatedStorageFile machineStoreForAssembly = IsolatedStorageFile.GetMachineStoreForAssembly();
                        try
                        {
                            string path = this._cameraList[this._currentSerialNumber]._cameraName + this._cameraList[this._currentSerialNumber]._serialNumber.ToString() + ".license";
                            IsolatedStorageFileStream isolatedStorageFileStream = new IsolatedStorageFileStream(path, FileMode.Create, FileAccess.Write, machineStoreForAssembly);
                            // The encrypted text is written as UTF-8, and GetCameraLicense reads
                            // it back byte by byte as chars, up to 64 bytes.
                            string s = Cryptography.Encrypt(new string(this._cameraList[this._currentSerialNumber]._license), "<LICENSE_FILE_KEY>");
                            isolatedStorageFileStream.Write(Encoding.UTF8.GetBytes(s), 0, s.Length);
                            isolatedStorageFileStream.Close();
                            this._licenseCallbackImp.CallAll((IRawDataSourceLicenseChange cb) => cb.CameraLicenseChanged(this));
                        }
                        catch (Exception)
                        {
                            userMessage = Resources.licenseWriteError;
                            return false;
                        }
                        break;
                    }
                case 29360141u:
                    {
                        byte[] licenseBytes = new byte[8];
                        for (int i = 0; i < 8; i++)
                        {
                            licenseBytes[i] = (byte)this._cameraList[this._currentSerialNumber]._license[i];
                        }
                        _pgrCamAPI.FlycaptureCreateContext(out IntPtr flyCaptureContext);
                        _pgrCamAPI.FlycaptureInitialize(flyCaptureContext, this._cameraList[this._currentSerialNumber]._busIndex);
                        _pgrCamAPI.FlycaptureGetCameraRegister(flyCaptureContext, 4676u, out uint licenseOffset);
                        // Writes eight bytes at the same address GetCameraLicense reads from. On
                        // success it sets bit 25 (33554432) of control register 4672, keeping the
                        // other bits.
                        FlyCaptureError flyCaptureError = _pgrCamAPI.FlycaptureWriteRegisterBlock(flyCaptureContext, 65535, 4026531840u + licenseOffset * 4, ref licenseBytes, 8u);
                        if (flyCaptureError == FlyCaptureError.FLYCAPTURE_OK)
                        {
                            _pgrCamAPI.FlycaptureGetCameraRegister(flyCaptureContext, 4672u, out uint controlValue);
                            _pgrCamAPI.FlycaptureSetCameraRegister(flyCaptureContext, 4672u, controlValue | 33554432u);
                        }
                        _pgrCamAPI.FlycaptureDestroyContext(flyCaptureContext);
                        break;
                    }
                default:
                    {
                        uint cameraCount = 0u;
                        this._pgrCamAPI.FlycaptureBusCameraCount(ref cameraCount);
                        // The tool is run only when exactly one camera is on the bus.
                        if (cameraCount != 1)
                        {
                            userMessage = Resources.licenseOneCameraConnectError;
                            return false;
                        }
                        string toolPath;
                        // GetEntryAssembly returns null when the process has no managed entry
                        // point; the tool is then looked for relative to the current directory.
                        if (Assembly.GetEntryAssembly() != null)
                        {
                            toolPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                        }
                        else
                        {
                            toolPath = ".";
                        }

                        toolPath += "\\WriteKeyword.exe";
                        ProcessStartInfo processStartInfo = new ProcessStartInfo(toolPath);
                        StringBuilder stringBuilder = new StringBuilder();
                        char[] license = this._cameraList[this._currentSerialNumber]._license;
                        // Stops at the first NUL. '?', '"' and whitespace are replaced by '0', so
                        // the key stays a single command-line token. For example, "AB C?" becomes
                        // "AB0C0".
                        foreach (char c in license)
                        {
                            if (c == '\0')
                            {
                                break;
                            }
                            if (c == '?' || c == '"' || char.IsWhiteSpace(c))
                            {
                                stringBuilder.Append('0');
                            }
                            else
                            {
                                stringBuilder.Append(c);
                            }
                        }
                        processStartInfo.Arguments = "-F -K8 " + stringBuilder.ToString();
                        processStartInfo.RedirectStandardError = true;
                        processStartInfo.RedirectStandardOutput = true;
                        processStartInfo.UseShellExecute = false;
                        processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        Process process = Process.Start(processStartInfo);
                        process.WaitForExit();
                        // A failing run whose error output contains the "eehole:20" text is
                        // retried once with the extra -E20 switch. A failing retry returns its
                        // error text. CameraLicenseChanged is broadcast only when the last run
                        // exited with 0.
                        if (process.ExitCode != 0)
                        {
                            StreamReader standardError = process.StandardError;
                            string errorOutput = standardError.ReadToEnd();
                            if (errorOutput.Contains("eehole:20"))
                            {
                                processStartInfo.Arguments = "-F -E20 -K8 " + stringBuilder.ToString();
                                processStartInfo.RedirectStandardError = true;
                                processStartInfo.RedirectStandardOutput = true;
                                processStartInfo.UseShellExecute = false;
                                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                process = Process.Start(processStartInfo);
                                process.WaitForExit();
                                if (process.ExitCode != 0)
                                {
                                    standardError = process.StandardError;
                                    userMessage = standardError.ReadToEnd();
                                    return false;
                                }
                            }
                        }
                        if (process.ExitCode == 0)
                        {
                            _licenseCallbackImp.CallAll((IRawDataSourceLicenseChange cb) => cb.CameraLicenseChanged(this));
                        }

                        break;
                    }
            }
            userMessage = Resources.licenseLicensedSuccessA + "\n";
            userMessage = userMessage + Resources.licenseLicensedSuccessB;
            return true;
        }

        public double PixelScaleXum => this._cameraList[this._currentSerialNumber]._pixelScale;

        public double PixelScaleYum => this._cameraList[this._currentSerialNumber]._pixelScale;

        /// <summary>
        /// Values outside 0.01 to 10 are ignored without notice; accepted values are broadcast to
        /// IGammaChange listeners.
        /// </summary>
        public override double Gamma
        {
            set
            {
                if (value < 0.01 || value > 10.0)
                {
                    return;
                }
                _gamma = value;
                _interfaceCallbackImp.CallAll((IGammaChange cb) => cb.GammaChanged(this));
            }
        }

        public override bool SupportsAutoExposure => true;

        public override bool SupportsCustomFrameFormat => true;

        /// <summary>
        /// Decided by the data source name, so "FX33", "FX50", "FX33HD" and "FIREFLY_MV" report no
        /// ROI support.
        /// </summary>
        public override bool ModelSupportsROI => !this.DataSourceInfo.DataSourceName.Contains("FX") && !this.DataSourceInfo.DataSourceName.Contains("FIREFLY");

        public string UniqueKey { get; }
        #endregion

        #region ISupportServerChange implementation

        /// <summary>
        /// Null throws. Otherwise the callback is offered to each collection it is cast for and to
        /// the base, and the result is true if any of them accepted it.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new Exception("Null reference was passed in to PGRCamera.AddCallback() ");
            }
            bool result = _frameFormatCallbackImp.AddCallback(callback as IRawDataSourceChange);
            result |= _licenseCallbackImp.AddCallback(callback as IRawDataSourceLicenseChange);
            result |= _interfaceCallbackImp.AddCallback(callback as IGammaChange);
            result |= base.AddCallback(callback);
            return result;
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            if (callback == null)
            {
                throw new Exception("Null reference was passed in to PGRCamera.RemoveCallback() ");
            }
            bool result = _frameFormatCallbackImp.RemoveCallback(callback as IRawDataSourceChange);
            result |= _interfaceCallbackImp.RemoveCallback(callback as IGammaChange);
            result |= base.RemoveCallback(callback);
            return result;
        }

        /// <summary>
        /// Replays the current online, format, supported-formats and gamma state to a single
        /// router, so a new subscriber starts in step.
        /// </summary>
        public override void EventRefresh(IServerChange yourRouter)
        {
            if (yourRouter == null)
            {
                throw new Exception("Null reference was passed in to PGRCamera.EventRefresh() ");
            }
            (yourRouter as IRawDataSourceChange)?.CameraOnlineChanged(this);
            (yourRouter as IRawDataSourceChange)?.FrameFormatChanged(this);
            (yourRouter as IRawDataSourceChange)?.SupportedFrameFormatsChanged(this);
            (yourRouter as IGammaChange)?.GammaChanged(this);

            base.EventRefresh(yourRouter);
        }

        /// <summary>
        /// Rescans and then returns the cumulative list of listed cameras, logging each display
        /// name or a zero count.
        /// </summary>
        public IList<IDSInfo> EnumerateDataSources()
        {
            EnumerateCameras();
            _logger?.Information(_attachedCameras.Any() ?
                $"PGR (Legacy) enumeration found the following{Environment.NewLine}{string.Join(Environment.NewLine, _attachedCameras.Select(ds => ds.DisplayName(false)))}" :
                $"PGR (Legacy) enumeration found 0 devices");
            return _attachedCameras;
        }
        #endregion

        #region IPersistent Members
        /// <summary>
        /// Empty when no format is selected. Each custom setter's state is keyed by its format
        /// string built under en-US culture, so the keys do not depend on the UI language, and the
        /// previous culture is restored after each key. Depth, binning, lens and gamma are saved
        /// alongside.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            PersistentStateDictionary PersistentStateDictionary = new PersistentStateDictionary();
            if (this._pgrCurrentFrameFormat == null)
            {
                return PersistentStateDictionary;
            }
            PersistentStateDictionary[PGRRawDataSourceState.CURRENT_FRAME_FORMAT.ToString()] = this._pgrCurrentFrameFormat.ToString();
            PersistentStateDictionary[PGRRawDataSourceState.FRAME_FORMAT_OBJ.ToString()] = this._pgrCurrentFrameFormat.GetState();
            try
            {
                foreach (IFrameSetter frameSetter in this._pgrFrameFormatObjectDictionary.Values)
                {
                    if (frameSetter.ToString().Contains(Resources.Custom))
                    {
                        System.Globalization.CultureInfo culture = Resources.Culture;
                        Resources.Culture = new System.Globalization.CultureInfo("en-US");
                        PersistentStateDictionary[(frameSetter as PGRFrameSetter).ToFormatString()] = (frameSetter as IPersistent).GetState();
                        Resources.Culture = culture;
                        culture = null;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            if (this.BPP != null)
            {
                PersistentStateDictionary[PGRRawDataSourceState.BITS_PER_PIXEL.ToString()] = this.BPP.BitsPerPixel.ToString();
            }
            if (this.Binning != null)
            {
                PersistentStateDictionary[PGRRawDataSourceState.BINNING.ToString()] = this.Binning.Binning;
            }
            PersistentStateDictionary[PGRRawDataSourceState.LENS.ToString()] = _lens.ToString();
            PersistentStateDictionary[PGRRawDataSourceState.GAMMA.ToString()] = _gamma;
            return PersistentStateDictionary;
        }

        /// <summary>
        /// Restore order matters: custom setter geometry first, then depth and binning, then the
        /// current setter chosen from them, its saved state, and finally SetFrameFormatByName to
        /// apply it and notify. Missing or unparsable depth, binning, lens or gamma entries are
        /// skipped. FRAME_FORMAT_OBJ must be present and a format must be selected.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
            {
                return;
            }
            foreach (IFrameSetter frameSetter in this._pgrFrameFormatObjectDictionary.Values)
            {
                if (frameSetter.ToString().Contains(Resources.Custom))
                {
                    System.Globalization.CultureInfo culture = Resources.Culture;
                    Resources.Culture = new System.Globalization.CultureInfo("en-US");
                    (frameSetter as IPersistent).SetState(nodes[(frameSetter as PGRFrameSetter).ToFormatString()] as IPersistentStateDictionary);
                    Resources.Culture = culture;
                }
            }
            try
            {
                this._pgrBitsPerPixel.BitsPerPixel = int.Parse(nodes[PGRRawDataSourceState.BITS_PER_PIXEL.ToString()] as string);
            }
            catch
            {
            }
            try
            {
                this.Binning.Binning = (string)nodes[PGRRawDataSourceState.BINNING.ToString()];
            }
            catch
            {
            }
            IPersistentStateDictionary persistentStateDictionary = nodes[PGRRawDataSourceState.FRAME_FORMAT_OBJ.ToString()] as IPersistentStateDictionary;
            FlyCaptureVideoMode flyCaptureVideoMode = (FlyCaptureVideoMode)persistentStateDictionary[PGRFrameSetter.PGRFrameSetterState.CAPTURE_VIDEO_MODE.ToString()];
            if (flyCaptureVideoMode == FlyCaptureVideoMode.FLYCAPTURE_VIDEOMODE_CUSTOM)
            {
                try
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append(Resources.CustomROI);
                    stringBuilder.Append(" x ");
                    stringBuilder.Append(BPP.BitsPerPixel);
                    stringBuilder.Append(" ");
                    stringBuilder.Append(this.Binning.ToString());
                    // This key is built the same way as SetFrameFormatByName's custom key, so it
                    // selects the setter that call will look up.
                    this._pgrCurrentFrameFormat = this._pgrFrameFormatObjectDictionary[stringBuilder.ToString()];
                }
                catch
                {
                }
            }
            // In the custom case the current setter is already the one SetFrameFormatByName will
            // find. That call therefore skips its geometry copy, and the geometry restored here is
            // what SetFormat applies.
            this._pgrCurrentFrameFormat.SetState((IPersistentStateDictionary)nodes[PGRRawDataSourceState.FRAME_FORMAT_OBJ.ToString()]);
            if (flyCaptureVideoMode == FlyCaptureVideoMode.FLYCAPTURE_VIDEOMODE_CUSTOM)
            {
                this.SetFrameFormatByName(Resources.Custom);
            }
            else
            {
                this.SetFrameFormatByName(nodes[PGRRawDataSourceState.CURRENT_FRAME_FORMAT.ToString()] as string);
            }
            try
            {
                this.Lens = bool.Parse(nodes[PGRRawDataSourceState.LENS.ToString()] as string);
            }
            catch
            {
            }
            try
            {
                // Goes through the Gamma setter, so a saved value outside 0.01 to 10 is ignored.
                this.Gamma = double.Parse(nodes[PGRRawDataSourceState.GAMMA.ToString()].ToString());
            }
            catch
            {
            }
        }
        #endregion

        #region IRawCapture Members
        #region IRawCapture - Public Methods
        /// <summary>
        /// Maps each non-null shared frame, counts it, resets its sequence ID and sets its data
        /// source name. The pointers are copied into unmanaged memory, and the capture context is
        /// replaced by one initialized with those buffers. A camera must be connected, since its
        /// bus index is looked up, and an empty array throws at bufferPointers[0]. Read searches
        /// only indexes below the count of non-null buffers.
        /// </summary>
        public void SetSharedBuffers(IRawFrame[] sharedBuffers)
        {
            this._sharedBuffers = sharedBuffers;
            IntPtr[] bufferPointers = new IntPtr[this._sharedBuffers.Length];
            this._bufferIndex = new uint[this._sharedBuffers.Length];
            this._buffersAvailable = 0u;
            for (int i = 0; i < this._sharedBuffers.Length; i++)
            {
                if (sharedBuffers[i] != null)
                {
                    bufferPointers[i] = MemoryMap.GetMemoryPointer(sharedBuffers[i], FileMapAccessType.Write);
                    this._buffersAvailable += 1u;
                    this._sharedBuffers[i].SequenceID = 0uL;
                    this._sharedBuffers[i].DataSourceName = this.DataSourceInfo.DataSourceName;
                    this._bufferIndex[i] = (uint)i;
                }
            }
            this._captureBuffersParam = Marshal.AllocCoTaskMem(Marshal.SizeOf(bufferPointers[0]) * bufferPointers.Length);
            Marshal.Copy(bufferPointers, 0, this._captureBuffersParam, bufferPointers.Length);
            if (this._flyCaptureCaptureContext != IntPtr.Zero)
            {
                this._pgrCamAPI.FlycaptureDestroyContext(this._flyCaptureCaptureContext);
                this._flyCaptureCaptureContext = IntPtr.Zero;
            }
            this._pgrCamAPI.FlycaptureCreateContext(out this._flyCaptureCaptureContext);
            this._pgrCamAPI.FlycaptureInitializePlus(this._flyCaptureCaptureContext, this._cameraList[this._currentSerialNumber]._busIndex, this._buffersAvailable,
                this._captureBuffersParam);
        }

        public uint MinBuffersRequired => 1u;
        #endregion
        #region IRawCapture - Dispose
        /// <summary>
        /// Only the capture context is destroyed here; the control context is released by
        /// Disconnect.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (this._flyCaptureCaptureContext != IntPtr.Zero)
                {
                    this._pgrCamAPI.FlycaptureDestroyContext(this._flyCaptureCaptureContext);
                    this._flyCaptureCaptureContext = IntPtr.Zero;
                }
            }
        }
        #endregion
        #region IRawCapture - Capture Methods
        /// <summary>
        /// Before Start, or after Stop, it returns true without touching the frame. Under the lock
        /// it finds the frame among the shared buffers by UniqueKey, throws if it is absent,
        /// snapshots exposure, gain and black level, and grabs an image. A failed grab returns
        /// false. The pixels are copied, then timestamp and sequence are set; the remaining stamps
        /// are filled outside the lock.
        /// </summary>
        public unsafe bool Read(ref IRawFrame frame)
        {
            bool result;

            if (this._running == false)
            {
                return true;
            }

            double exposure;
            double gain;
            int blacklevel;
            lock (this)
            {
                uint index = 0u;
                while (index < this._buffersAvailable)
                {
                    if (frame.UniqueKey == this._sharedBuffers[(int)index].UniqueKey)
                    {
                        break;
                    }
                    index += 1u;
                }
                if (index >= this._buffersAvailable)
                {
                    throw new Exception("Frame was not found in shared buffers");
                }
                exposure = this._pgrEGB.Exposure;
                gain = this._pgrEGB.Gain;
                blacklevel = this._pgrEGB.Blacklevel;
                FlyCaptureImagePlus flyCaptureImagePlus = default;
                if (this._pgrCamAPI.FlycaptureGrabImage2(this._flyCaptureCaptureContext, out flyCaptureImagePlus.image) != FlyCaptureError.FLYCAPTURE_OK)
                {
                    return false;
                }
                else
                {
                    IntPtr memoryPointer = MemoryMap.GetMemoryPointer(frame, FileMapAccessType.Write);
                    short* destination = (short*)memoryPointer.ToPointer();
                    int bytesPerPixel = (frame.BitsPerPixel == 8) ? 1 : 2;
                    // Packed 12-bit data: every three bytes hold two pixels, each widened to 16
                    // bits and left-aligned. For example, AB CD EF gives 0xABD0 and 0xEFC0.
                    if (this.IsUSB3 && bytesPerPixel == 2)
                    {
                        byte* source = (byte*)flyCaptureImagePlus.image.pData;
                        int packedLength = frame.Width * frame.Height * 3 / 2;
                        for (int i = 0; i < packedLength; i += 3)
                        {
                            byte first = source[i];
                            byte middle = source[i + 1];
                            byte last = source[i + 2];
                            *destination++ = (short)((int)first << 8 | ((middle & 15) << 4));
                            *destination++ = (short)((int)last << 8 | (middle & 240));
                        }
                    }
                    else
                    {
                        CopyMemory(new IntPtr(destination), flyCaptureImagePlus.image.pData,
                            (uint)(flyCaptureImagePlus.image.iCols * flyCaptureImagePlus.image.iRows * bytesPerPixel));
                    }
                    // The timestamp is rounded to whole milliseconds and moved back by one frame
                    // period. With an input trigger it is also moved back by the exposure in
                    // milliseconds. For example, 2.5 s elapsed at 25 fps gives base + 2460 ms, and
                    // with a 10 ms exposure base + 2450 ms.
                    frame.TimeStamp = this._baseTime.Add(new TimeSpan(0, 0, 0, 0, (int)(this._hiPerfTimerObj.Elapsed * 1000.0 + 0.5)));
                    frame.TimeStamp = frame.TimeStamp.Subtract(new TimeSpan(0, 0, 0, 0, (int)Math.Round(1000.0 / this._pgrFrameRate.FrameRate)));
                    if (this._pgrTrigger.TriggerIn)
                    {
                        frame.TimeStamp = frame.TimeStamp.Subtract(new TimeSpan(0, 0, 0, 0, (int)Math.Round(exposure)));
                    }
                    frame.SequenceID = this._sequenceID++;
                }
            }
            frame.ExposureStamp = exposure;
            frame.GainStamp = gain;
            frame.BlacklevelStamp = blacklevel;
            frame.Lens = this.Lens;
            frame.Gamma = this.Gamma;
            frame.PixelScaleXum = (frame.PixelScaleYum = this._cameraList[this._currentSerialNumber]._pixelScale);
            // Stays zero when the trunk offers no frame rate interface.
            frame.FrameRate = 0.0;
            IFrameRate frameRate = (IFrameRate)this._dsTrunk.GetInterfaceX(RawDataSourceInterfaces.FRAMERATE.ToString());
            if (frameRate != null)
            {
                frame.FrameRate = frameRate.FrameRate;
            }
            base.CheckVideoTrigger(ref frame);
            base.CheckPowerMeter(ref frame);
            result = true;
            return result;
        }

        /// <summary>
        /// Capture goes through the capture context, so SetSharedBuffers must have run first. On
        /// failure three current video registers are read and the error code is thrown. _running is
        /// set last, after the base time and timer are ready, and the sequence counter resets
        /// unless FrameRateChange is restarting.
        /// </summary>
        public void Start()
        {
            FlyCaptureError flyCaptureError = this._pgrCamAPI.FlycaptureStart(this._flyCaptureCaptureContext, FlyCaptureVideoMode.FLYCAPTURE_VIDEOMODE_ANY,
                FlyCaptureFrameRate.FLYCAPTURE_FRAMERATE_ANY);
            if (flyCaptureError != FlyCaptureError.FLYCAPTURE_OK)
            {
                this._pgrCamAPI.FlycaptureGetCameraRegister(this._flyCaptureCaptureContext, PGRDef.CURRENT_VIDEO_FORMAT, out uint value);
                this._pgrCamAPI.FlycaptureGetCameraRegister(this._flyCaptureCaptureContext, PGRDef.CURRENT_VIDEO_MODE, out value);
                this._pgrCamAPI.FlycaptureGetCameraRegister(this._flyCaptureCaptureContext, PGRDef.CURRENT_FRAME_RATE, out value);
                throw new Exception("PGRRawDataSource::Start - " + flyCaptureError);
            }
            this._baseTime = DateTime.Now;
            this._hiPerfTimerObj.Start();
            if (this._resetIDs)
            {
                this._sequenceID = 0uL;
            }
            this._running = true;
        }

        /// <summary>
        /// Repeated calls do nothing. _running is cleared first, so Read returns early from then
        /// on. The stop result is not checked.
        /// </summary>
        public void Stop()
        {
            if (!this._running)
            {
                return;
            }
            this._running = false;
            this._hiPerfTimerObj.Stop();
            FlyCaptureError flyCaptureError = this._pgrCamAPI.FlycaptureStop(this._flyCaptureCaptureContext);
        }
        #endregion
        #endregion

        #region IPrivilege Members
        #region IPrivilege - Privilege Methods
        /// <summary>
        /// Returns the live user privilege dictionary, building both tables on first use.
        /// </summary>
        public IPrivilegeDictionary GetPrivilege()
        {
            this.MakeUserPrivilege();
            return this._userPrivilege;
        }

        public void GetPrivilege(ref IPrivilegeDictionary privilege)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Built once: SET_ROI, TEST1 and MODIFY_ROI_AREA are each false for MAIN and true for
        /// CONSOLE and HEADLESS.
        /// </summary>
        private void MakeAppPrivilege()
        {
            if (this._appPrivilege != null)
            {
                return;
            }
            this._appPrivilege = new PrivilegeDictionary
            {
                {
                    PGRPrivileges.SET_ROI.ToString(),
                    new PrivilegeDictionary
                    {
                        {
                            ApplicationTypes.MAIN.ToString(),
                            false
                        },
                        {
                            ApplicationTypes.CONSOLE.ToString(),
                            true
                        },
                        {
                            ApplicationTypes.HEADLESS.ToString(),
                            true
                        }
                    }
                },
                {
                    PGRPrivileges.TEST1.ToString(),
                    new PrivilegeDictionary
                    {
                        {
                            ApplicationTypes.MAIN.ToString(),
                            false
                        },
                        {
                            ApplicationTypes.CONSOLE.ToString(),
                            true
                        },
                        {
                            ApplicationTypes.HEADLESS.ToString(),
                            true
                        }
                    }
                },
                {
                    PGRPrivileges.MODIFY_ROI_AREA.ToString(),
                    new PrivilegeDictionary
                    {
                        {
                            ApplicationTypes.MAIN.ToString(),
                            false
                        },
                        {
                            ApplicationTypes.CONSOLE.ToString(),
                            true
                        },
                        {
                            ApplicationTypes.HEADLESS.ToString(),
                            true
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Starts each known privilege with an empty user dictionary; later calls keep the existing
        /// one.
        /// </summary>
        private void MakeUserPrivilege()
        {
            this.MakeAppPrivilege();
            if (this._userPrivilege != null)
            {
                return;
            }
            this._userPrivilege = new PrivilegeDictionary();
            foreach (string key in this._appPrivilege.Keys)
            {
                this._userPrivilege[key] = new PrivilegeDictionary();
            }
        }

        /// <summary>
        /// Copies only entries whose keys exist in the application table and ignores any others.
        /// When the trunk has a privilege helper, one authorization flag per application type and
        /// privilege is published into the trunk. For example, the MAIN result for SET_ROI is
        /// stored under "MAIN_SET_ROI".
        /// </summary>
        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            this.MakeUserPrivilege();
            if (privilege != null)
            {
                foreach (string key in this._appPrivilege.Keys)
                {
                    if (privilege.ContainsKey(key))
                    {
                        try
                        {
                            this._userPrivilege.Remove(key);
                        }
                        catch
                        {
                        }
                        this._userPrivilege[key] = privilege[key];
                    }
                }
            }
            IPrivilegeHelper privilegeHelper = this._dsTrunk.GetInterfaceX(PrivilegeHelperInterfaces.PRIVILEGE_HELPER.ToString()) as IPrivilegeHelper;
            if (privilegeHelper != null)
            {
                foreach (string key in this._appPrivilege.Keys)
                {
                    bool authorized = privilegeHelper.IsAuthorized(ApplicationTypes.MAIN, this._appPrivilege[key] as IPrivilegeDictionary, this._userPrivilege[key] as IPrivilegeDictionary);
                    this._dsTrunk.AddInterfaceX(ApplicationTypes.MAIN + "_" + key, authorized);
                    authorized = privilegeHelper.IsAuthorized(ApplicationTypes.CONSOLE, this._appPrivilege[key] as IPrivilegeDictionary, this._userPrivilege[key] as IPrivilegeDictionary);
                    this._dsTrunk.AddInterfaceX(ApplicationTypes.CONSOLE + "_" + key, authorized);
                    authorized = privilegeHelper.IsAuthorized(ApplicationTypes.HEADLESS, this._appPrivilege[key] as IPrivilegeDictionary, this._userPrivilege[key] as IPrivilegeDictionary);
                    this._dsTrunk.AddInterfaceX(ApplicationTypes.HEADLESS + "_" + key, authorized);
                }
            }
        }

        public bool GetEnabled(string panel)
        {
            throw new NotSupportedException();
        }

        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            throw new NotSupportedException();
        }
        #endregion
        #endregion

        #region Settings Helpers
        /// <summary>
        /// Fetched from the trunk on first use and cached; throws if the trunk cannot supply it.
        /// </summary>
        private IPGRBitsPerPixel BPP
        {
            get
            {
                if (this._pgrBitsPerPixel == null)
                {
                    this._pgrBitsPerPixel = this._dsTrunk.GetInterfaceX(RawDataSourceInterfaces.BITSPERPIXEL.ToString()) as IPGRBitsPerPixel;
                }
                if (this._pgrBitsPerPixel == null)
                {
                    throw new InvalidOperationException("PGRRawDataSource was unable to get the PGRBitsPerPixel object from the DS Trunk");
                }
                return this._pgrBitsPerPixel;
            }
        }

        /// <summary>
        /// Same lazy fetch and failure rule as BPP, for the binning interface.
        /// </summary>
        private IPGRBinning Binning
        {
            get
            {
                if (this._pgrBinning == null)
                {
                    this._pgrBinning = this._dsTrunk.GetInterfaceX(RawDataSourceInterfaces.BINNING.ToString()) as IPGRBinning;
                }
                if (this._pgrBinning == null)
                {
                    throw new InvalidOperationException("PGRRawDataSource was unable to get the PGRBinning object from the DS Trunk");
                }
                return this._pgrBinning;
            }
        }
        #endregion

        #region License Helpers

        protected override string LicensingResultString => _licensingResultString;

        /// <summary>
        /// Setting the chars stores them in the table through the struct copy, writes them to the
        /// camera's license store at once, and keeps the result message for LicensingResultString.
        /// </summary>
        protected override char[] LicenseChars
        {
            get => _cameraList[_currentSerialNumber]._license;
            set
            {
                _CameraListStruct cameraEntry = _cameraList[_currentSerialNumber];
                cameraEntry._license = value;
                _cameraList[_currentSerialNumber] = cameraEntry;
                LicenseDataSource(out string licensingResultMessage);
                _licensingResultString = licensingResultMessage;
            }
        }

        /// <summary>
        /// The demo period is read from license characters 5, 6 and 7.
        /// </summary>
        protected override IDemoPeriod DemoLicensePeriod =>
            new DemoPeriod(_cameraList[_currentSerialNumber]._license[5], _cameraList[_currentSerialNumber]._license[6], _cameraList[_currentSerialNumber]._license[7]);
        #endregion

        public void UnlockBuffer(uint bufferIndex)
        {

        }

        #region Private Structs
        /// <summary>
        /// Value type: a change takes effect only when the modified copy is stored back into
        /// _cameraList. _cameraModel uint.MaxValue marks cameras that are not offered as data
        /// sources, and _license holds eight characters once GetCameraLicense has run.
        /// </summary>
        private struct _CameraListStruct
        {
            public string _cameraName;
            public uint _cameraModel;
            public uint _firmwareVersion;
            public bool _FX;
            public bool _Firefly;
            public bool _USB3;
            public uint _serialNumber;
            public uint _busIndex;
            public char[] _license;
            public string _licenseString;
            public bool _online;
            public double _pixelScale;
        }
        #endregion
    }
}
