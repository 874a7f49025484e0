using System;
using System.Collections.Generic;
using System.Linq;
using FlyCapture2Managed;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using static Fenreria.Source.PGR2.API.PGRDef;

namespace Fenreria.Source.PGR2.API
{
    /// <summary>
    /// The program's wrapper of FlyCapture2Managed for one camera: Format7 modes (binning from the
    /// V_MODE_INQ rows of format 7), properties, trigger and registers. An SDK error becomes a
    /// PGR2Exception that carries it.
    /// </summary>
    public class PGR2API : SingletonRefObject, IPGR2API, IDisposable
    {
        private const string SourceFileName = "Fenreria.Source.PGR2.dll";
        private const int BadPixelCapacity = 256;
        private readonly ICoreLogicTrunk _trunk;
        private readonly ManagedBusManager _bus = new ManagedBusManager();
        private readonly ManagedCamera _camera = new ManagedCamera();
        private readonly ServerChangeCollection<IRawDataSourceChange> _onlineCallbacks = new ServerChangeCollection<IRawDataSourceChange>();
        private readonly ServerChangeCollection<IEGBChange> _egbCallbacks = new ServerChangeCollection<IEGBChange>();
        private readonly ServerChangeCollection<ITriggerChange> _triggerCallbacks = new ServerChangeCollection<ITriggerChange>();
        private IList<IPixel> _badPixels = new List<IPixel>();

        public PGR2API(ICoreLogicTrunk trunk)
        {
            _trunk = trunk;
        }

        /// <summary> Runs an SDK call; its error becomes a PGR2Exception. </summary>
        private static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (FC2Exception error)
            {
                throw new PGR2Exception($"FlyCapture2 error {error.Type}: {error.Message}", error);
            }
        }

        private static void Call(Action call) => Call(() => { call(); return 0; });

        public void Connect(string serialNumber)
        {
            // An empty serial number picks the first camera on the bus. Otherwise the serial must
            // parse as a uint, and a FormatException or OverflowException is not wrapped.
            var guid = Call(() => string.IsNullOrEmpty(serialNumber)
                ? _bus.GetCameraFromIndex(0)
                : _bus.GetCameraFromSerialNumber(uint.Parse(serialNumber)));
            Call(() => _camera.Connect(guid));
        }

        public bool IsConnected => _camera.IsConnected();

        public void Disconnect() => _camera.Disconnect();

        public bool OnLine => IsConnected;

        public void StartCapture() => Call(() => _camera.StartCapture());

        /// <summary>
        /// Returns false when the SDK cannot deliver a buffer or the image does not fit the frame.
        /// Only width, height and byte count are checked, not the pixel format.
        /// </summary>
        public bool RetrieveImage(IRawFrame frame)
        {
            var image = new ManagedImage();
            try
            {
                _camera.RetrieveBuffer(image);
            }
            catch (FC2Exception)
            {
                return false;
            }

            var bytes = image.data.Length;
            // frame.Data is counted in ints. A 640 x 480 Mono16 image is 614400 bytes and needs at
            // least 153600 elements.
            if (image.cols != frame.Width || image.rows != frame.Height || bytes > frame.Data.Length * sizeof(int))
            {
                return false;
            }

            Buffer.BlockCopy(image.data, 0, frame.Data, 0, bytes);
            return true;
        }

        public void StopCapture() => Call(() => _camera.StopCapture());

        public PGRCameraInfo GetCameraInfo()
        {
            var info = Call(() => _camera.GetCameraInfo());
            // The sensor size is always the largest image of Mode0, whatever mode is current.
            var sensor = Call(() => _camera.GetFormat7Info(FlyCapture2Managed.Mode.Mode0, out _));
            return new PGRCameraInfo(info.serialNumber, info.modelName, info.sensorInfo, sensor.maxWidth, sensor.maxHeight);
        }

        /// <summary>
        /// The binning of a mode is read from the row for format 7 in V_MODE_INQ, at the mode's
        /// index.
        /// </summary>
        private static int Binning(FlyCapture2Managed.Mode mode) => V_MODE_INQ[7][(int)mode][FORMAT_BINNING];

        public IRawFrameFormat CurrentFrameFormat
        {
            get
            {
                var settings = Call(() => _camera.GetFormat7Configuration());
                var info = Call(() => _camera.GetFormat7Info(settings.mode, out _));
                var binning = Binning(settings.mode);
                // Any pixel format other than Mono8 is reported as L16_12.
                var encoding = settings.pixelFormat == PixelFormat.PixelFormatMono8 ? DataEncoding.L8 : DataEncoding.L16_12;
                return new PGRFrameFormat((int)settings.width, (int)settings.height, (int)info.maxWidth, (int)info.maxHeight,
                    (int)settings.offsetX, (int)settings.offsetY, encoding, binning, binning, BinType.Binning);
            }
        }

        /// <summary> Each Format7 mode that the camera has, with its whole image. </summary>
        public IList<PGRFormat7ImageSettings> GetSupportedFormats()
        {
            var formats = new List<PGRFormat7ImageSettings>();
            foreach (FlyCapture2Managed.Mode mode in Enum.GetValues(typeof(FlyCapture2Managed.Mode)))
            {
                // Modes the camera does not support are skipped. Each listed mode is given at
                // offset 0, 0 with its full size.
                var info = Call(() => _camera.GetFormat7Info(mode, out var supported) is var i && supported ? i : null);
                if (info != null)
                {
                    formats.Add(new PGRFormat7ImageSettings((int)mode, 0, 0, (int)info.maxWidth, (int)info.maxHeight, Binning(mode)));
                }
            }
            return formats;
        }

        public IList<string> GetSupportedBinning()
        {
            // Strings such as "2x2". Modes with the same binning give a single entry.
            return GetSupportedFormats().Select(f => f.binning + "x" + f.binning).Distinct().ToList();
        }

        public int BitsPerPixel
        {
            // Reads 12 for every format other than Mono8. A value above 8 selects Mono16, so both
            // 12 and 16 choose it.
            get => Call(() => _camera.GetFormat7Configuration()).pixelFormat == PixelFormat.PixelFormatMono8 ? 8 : 12;
            set
            {
                var settings = Call(() => _camera.GetFormat7Configuration());
                settings.pixelFormat = value > 8 ? PixelFormat.PixelFormatMono16 : PixelFormat.PixelFormatMono8;
                Apply(settings);
            }
        }

        private void Apply(Format7ImageSettings settings)
        {
            // Settings are validated first, and the packet size comes from the validation. A
            // refusal throws with the mode and geometry that were asked for.
            var packet = Call(() => _camera.ValidateFormat7Settings(settings, out var valid) is var p && valid ? p : null)
                         ?? throw new PGR2Exception($"Format7 mode {settings.mode} does not take {settings.width} x {settings.height} at {settings.offsetX}, {settings.offsetY}");
            Call(() => _camera.SetFormat7Configuration(settings, packet.recommendedBytesPerPacket));
        }

        public double FrameRate => Call(() => _camera.GetProperty(PropertyType.FrameRate)).absValue;

        /// <summary> The index of the current Format7 mode among GetSupportedFormats. </summary>
        public int Mode
        {
            get
            {
                var mode = (int)Call(() => _camera.GetFormat7Configuration()).mode;
                // Returns -1 when the current mode is not in GetSupportedFormats.
                return GetSupportedFormats().ToList().FindIndex(f => f.mode == mode);
            }
            set
            {
                // The value is an index into GetSupportedFormats, not a mode number. The region is
                // reset to the mode's full image.
                var format = GetSupportedFormats()[value];
                var settings = Call(() => _camera.GetFormat7Configuration());
                settings.mode = (FlyCapture2Managed.Mode)format.mode;
                settings.offsetX = 0;
                settings.offsetY = 0;
                settings.width = (uint)format.width;
                settings.height = (uint)format.height;
                Apply(settings);
            }
        }

        /// <summary> The region in binned pixels, in the mode of its binning; false when no mode or the camera refuses it. </summary>
        public bool SetROIFormat(IROIFormat format)
        {
            // Uses the first supported mode whose binning matches. Offsets and size are taken as
            // given, in binned pixels.
            var mode = GetSupportedFormats().Where(f => f.binning == format.Binning).Select(f => (int?)f.mode).FirstOrDefault();
            if (mode == null)
            {
                return false;
            }

            // An error reading the current configuration still throws. Only a failure in Apply
            // gives false.
            var settings = Call(() => _camera.GetFormat7Configuration());
            settings.mode = (FlyCapture2Managed.Mode)mode.Value;
            settings.offsetX = (uint)format.XOffset;
            settings.offsetY = (uint)format.YOffset;
            settings.width = (uint)format.Width;
            settings.height = (uint)format.Height;
            try
            {
                Apply(settings);
            }
            catch (PGR2Exception)
            {
                return false;
            }
            return true;
        }

        private uint SensorBoard => Call(() => _camera.ReadRegister(SENSOR_BOARD_INFO));

        /// <summary> The pixel pitch of the sensor that SENSOR_BOARD_INFO names. </summary>
        public double PixelScaleXum
        {
            get
            {
                // The top 12 bits of the register name the sensor. An unknown sensor gives 1.
                switch (SensorBoard & 0xFFF00000)
                {
                    case SONY_ICX274: return 4.4;
                    case SONY_ICX414: return 9.9;
                    case SONY_ICX687:
                    case SONY_ICX818: return 3.69;
                    case MICRON_MT9V022: return 6.0;
                    default: return 1;
                }
            }
        }

        public double PixelScaleYum => PixelScaleXum;

        private CameraProperty GetProperty(PropertyType type) => Call(() => _camera.GetProperty(type));

        /// <summary>
        /// Puts the property in absolute, on and manual mode. The value is narrowed to float.
        /// </summary>
        private void SetAbsolute(PropertyType type, double value)
        {
            var property = GetProperty(type);
            property.absControl = true;
            property.absValue = (float)value;
            property.onOff = true;
            property.autoManualMode = false;
            Call(() => _camera.SetProperty(property));
        }

        /// <summary> The range of an absolute property and its step, the range over the camera's integer steps. </summary>
        private void GetRange(PropertyType type, out double min, out double max, out double incr, out string units)
        {
            var info = Call(() => _camera.GetPropertyInfo(type));
            min = info.absMin;
            max = info.absMax;
            // The step is the absolute range over the number of raw steps: 0.01 to 10 over raw 1
            // to 1000 gives 9.99 / 999 = 0.01. It is 0 when the raw range is empty.
            incr = info.max > info.min ? (info.absMax - info.absMin) / (info.max - info.min) : 0;
            units = info.units;
        }

        public double Exposure
        {
            get => GetProperty(PropertyType.Shutter).absValue;
            set => SetAbsolute(PropertyType.Shutter, value);
        }

        public void GetExposureRange(out double min, out double max, out double incr, out string units)
        {
            GetRange(PropertyType.Shutter, out min, out max, out incr, out units);
        }

        /// <summary> The camera's gain in dB, given as the ratio 10^(dB/20). </summary>
        public double Gain
        {
            // 6 dB reads as about 2.0 and 0 dB as 1.0. The value set must be positive for Log10 to
            // give a finite dB.
            get => Math.Pow(10, GetProperty(PropertyType.Gain).absValue / 20.0);
            set => SetAbsolute(PropertyType.Gain, 20 * Math.Log10(value));
        }

        public void GetGainRange(out double min, out double max, out double incr, out string units)
        {
            GetRange(PropertyType.Gain, out var minDb, out var maxDb, out _, out _);
            min = Math.Pow(10, minDb / 20);
            max = Math.Pow(10, maxDb / 20);
            // The range is a ratio, so it has a fixed step of 0.01 and no units.
            incr = 0.01;
            units = string.Empty;
        }

        public int Blacklevel
        {
            // Brightness is read and written as a raw value, not an absolute one. A negative value
            // set wraps when cast to uint.
            get => (int)GetProperty(PropertyType.Brightness).valueA;
            set
            {
                var property = GetProperty(PropertyType.Brightness);
                property.absControl = false;
                property.valueA = (uint)value;
                Call(() => _camera.SetProperty(property));
            }
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            var info = Call(() => _camera.GetPropertyInfo(PropertyType.Brightness));
            min = (int)info.min;
            max = (int)info.max;
        }

        public bool TriggerIn
        {
            get => Call(() => _camera.GetTriggerMode()).onOff;
            set
            {
                var trigger = Call(() => _camera.GetTriggerMode());
                trigger.onOff = value;
                Call(() => _camera.SetTriggerMode(trigger));
            }
        }

        public TriggerPolarity TriggerInPolarity
        {
            get => (TriggerPolarity)Call(() => _camera.GetTriggerMode()).polarity;
            set
            {
                var trigger = Call(() => _camera.GetTriggerMode());
                trigger.polarity = (uint)value;
                Call(() => _camera.SetTriggerMode(trigger));
            }
        }

        public double TriggerInDelay
        {
            get => GetProperty(PropertyType.TriggerDelay).absValue;
            set => SetAbsolute(PropertyType.TriggerDelay, value);
        }

        public void GetTriggerInDelayRange(out double min, out double max, out string units)
        {
            GetRange(PropertyType.TriggerDelay, out min, out max, out _, out units);
        }

        public string FirmwareVersion
        {
            get
            {
                var version = Call(() => _camera.ReadRegister(FIRMWARE_VERSION));
                // Four fields are masked and shifted out of the version register, then joined with
                // dots.
                return $"{(version & REVISION_MAJOR) >> 24}.{(version & REVISION_MINOR) >> 16}.{(version & REVISION_TYPE) >> 12}.{version & REVISION_NUMBER}";
            }
        }

        /// <summary> The licence words stand in the camera's data flash. </summary>
        public void ReadLicense(uint[] data) => Call(() => _camera.ReadRegisterBlock(DATA_FLASH_DATA, data));

        public void WriteLicense(uint[] data) => Call(() => _camera.WriteRegisterBlock(DATA_FLASH_DATA, data));

        public int MaxBadPixel => BadPixelCapacity;

        public IList<IPixel> BadPixelList
        {
            get => _badPixels;
            // Null becomes an empty list. The list is copied and cut to its first 256 pixels.
            set => _badPixels = (value ?? new List<IPixel>()).Take(BadPixelCapacity).ToList();
        }

        private uint ModelId => SensorBoard;

        /// <summary>
        /// The whole register is compared here, while PixelScaleXum masks it.
        /// </summary>
        public bool IsSP300 => ModelId == GRASSHOPPER_03;

        public bool IsSP907 { get; set; }

        public bool IsSP928 { get; set; }

        public bool IsSP920 { get; set; }

        public bool IsSP920s { get; set; }

        public bool IsSP932 => ModelId == CM3_U3_28S4M;

        public bool Mode7 { get; set; }

        public bool IsFX => Call(() => _camera.GetCameraInfo()).modelName.Contains("BC10");

        public bool IsFirefly => Call(() => _camera.GetCameraInfo()).modelName.IndexOf("Firefly", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary> The cameras on the bus, each as this plug-in serves it. </summary>
        public IList<IDSInfo> EnumerateCameras()
        {
            // Each camera is opened on its own ManagedCamera and disposed, so _camera is not
            // touched. An SDK error on any one camera ends the whole listing.
            var cameras = new List<IDSInfo>();
            var count = Call(() => _bus.GetNumOfCameras());
            for (uint i = 0; i < count; i++)
            {
                var guid = Call(() => _bus.GetCameraFromIndex(i));
                using (var camera = new ManagedCamera())
                {
                    Call(() => camera.Connect(guid));
                    var info = Call(() => camera.GetCameraInfo());
                    cameras.Add(new DataSourceInfo(Environment.MachineName, info.modelName, info.serialNumber.ToString(), SourceFileName, info.modelName));
                }
            }
            return cameras;
        }

        public bool AddCallback(IServerChange callback)
        {
            // The callback joins every collection whose interface it implements. All three adds
            // run, and true means at least one took it.
            var added = _onlineCallbacks.AddCallback(callback as IRawDataSourceChange);
            added |= _egbCallbacks.AddCallback(callback as IEGBChange);
            added |= _triggerCallbacks.AddCallback(callback as ITriggerChange);
            return added;
        }

        public bool RemoveCallback(IServerChange callback)
        {
            var removed = _onlineCallbacks.RemoveCallback(callback as IRawDataSourceChange);
            removed |= _egbCallbacks.RemoveCallback(callback as IEGBChange);
            removed |= _triggerCallbacks.RemoveCallback(callback as ITriggerChange);
            return removed;
        }

        /// <summary>
        /// Sends the current state for each interface the callback implements.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            (callback as IRawDataSourceChange)?.CameraOnlineChanged(this);
            if (callback is IEGBChange egb)
            {
                egb.ExposureChanged(this);
                egb.GainChanged(this);
                egb.BlacklevelChanged(this);
                egb.ExposureRangeChanged(this);
            }
            (callback as ITriggerChange)?.TriggerInChanged(this);
        }

        public void Dispose()
        {
            // The camera is disposed before the bus manager.
            _camera.Dispose();
            _bus.Dispose();
        }
    }
}
