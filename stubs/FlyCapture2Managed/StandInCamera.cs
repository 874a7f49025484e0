// The one camera of the FlyCapture2Managed stand-in: model name and serial number from FLYCAPTURE2_MODEL and
// FLYCAPTURE2_SERIAL, the sensor board register from FLYCAPTURE2_SENSOR_BOARD (hex; README). They are read each
// time the bus is asked, so a test can present each camera in turn. A 640 x 480 sensor with a 12 bit
// converter; properties and registers are held as set within their ranges; each frame is a ramp (column plus
// frame number) of the Format7 region and pixel format set.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FlyCapture2Managed
{
    internal sealed class StandInCamera
    {
        internal const uint SensorWidth = 640;
        internal const uint SensorHeight = 480;
        private const uint SensorBoardRegister = 0x1F28;
        private const uint FirmwareRegister = 0x1F60;

        private static readonly object Lock = new object();
        private static StandInCamera _current;
        private readonly Dictionary<uint, uint> _registers = new Dictionary<uint, uint>();
        private readonly Dictionary<PropertyType, CameraPropertyInfo> _info = new Dictionary<PropertyType, CameraPropertyInfo>();
        private readonly Dictionary<PropertyType, CameraProperty> _values = new Dictionary<PropertyType, CameraProperty>();
        private uint _frameCount;
        private DateTime _nextFrame;

        private StandInCamera(string model, uint serialNumber, uint sensorBoard)
        {
            Model = model;
            SerialNumber = serialNumber;
            _registers[SensorBoardRegister] = sensorBoard;
            _registers[FirmwareRegister] = 0x02010003;
            Add(PropertyType.Shutter, 0.01f, 1000f, 0, 100000, "ms", 10f);
            Add(PropertyType.Gain, 0f, 24f, 0, 480, "dB", 0f);
            Add(PropertyType.Brightness, 0f, 255f, 0, 255, string.Empty, 0f);
            Add(PropertyType.FrameRate, 1f, 60f, 1, 60, "fps", 30f);
            Add(PropertyType.TriggerDelay, 0f, 100f, 0, 1000, "ms", 0f);
        }

        internal string Model { get; }

        internal uint SerialNumber { get; }

        internal Format7ImageSettings Format7 { get; set; } = new Format7ImageSettings { width = SensorWidth, height = SensorHeight };

        internal TriggerMode Trigger { get; set; } = new TriggerMode();

        internal DateTime StartTime
        {
            set => _nextFrame = value;
        }

        /// <summary> The camera that the settings name now; a new one when they name another. </summary>
        internal static StandInCamera Current
        {
            get
            {
                lock (Lock)
                {
                    var model = Setting("FLYCAPTURE2_MODEL", "Grasshopper3 GS3-U3-20S4M");
                    var serial = uint.Parse(Setting("FLYCAPTURE2_SERIAL", "14000001"), CultureInfo.InvariantCulture);
                    var board = uint.Parse(Setting("FLYCAPTURE2_SENSOR_BOARD", "0").Replace("0x", string.Empty), NumberStyles.HexNumber);
                    if (_current == null || _current.Model != model || _current.SerialNumber != serial || _current._registers[SensorBoardRegister] != board)
                    {
                        _current = new StandInCamera(model, serial, board);
                    }

                    return _current;
                }
            }
        }

        internal CameraPropertyInfo Info(PropertyType type) => _info[type];

        internal CameraProperty Get(PropertyType type)
        {
            var value = _values[type];
            return new CameraProperty(type) { absControl = value.absControl, absValue = value.absValue, valueA = value.valueA, onOff = value.onOff, autoManualMode = value.autoManualMode };
        }

        /// <summary> Takes the absolute value when absControl is set, else valueA; a value out of range is refused. </summary>
        internal void Set(CameraProperty property)
        {
            var info = _info[property.type];
            var value = property.absControl ? property.absValue : property.valueA;
            if (value < (property.absControl ? info.absMin : info.min) || value > (property.absControl ? info.absMax : info.max))
                throw new FC2Exception(ErrorType.InvalidParameter, property.type + " " + value + " is out of range");
            var scale = (info.absMax - info.absMin) / (info.max - info.min);
            var stored = _values[property.type];
            stored.absValue = property.absControl ? property.absValue : info.absMin + (property.valueA - info.min) * scale;
            stored.valueA = property.absControl ? (uint)Math.Round(info.min + (property.absValue - info.absMin) / scale) : property.valueA;
            stored.onOff = property.onOff;
            stored.autoManualMode = property.autoManualMode;
        }

        internal uint ReadRegister(uint address) => _registers.TryGetValue(address, out var value) ? value : 0;

        internal void WriteRegister(uint address, uint value)
        {
            if (address == SensorBoardRegister || address == FirmwareRegister)
                throw new FC2Exception(ErrorType.InvalidParameter, "Register " + address.ToString("X") + " is read-only");
            _registers[address] = value;
        }

        /// <summary> The time until the next frame is due at the frame rate set. </summary>
        internal TimeSpan WaitForNextFrame()
        {
            var now = DateTime.UtcNow;
            var wait = _nextFrame > now ? _nextFrame - now : TimeSpan.Zero;
            _nextFrame = (_nextFrame > now ? _nextFrame : now) + TimeSpan.FromSeconds(1 / _values[PropertyType.FrameRate].absValue);
            return wait;
        }

        internal void Fill(ManagedImage image)
        {
            var settings = Format7;
            var bytes = settings.pixelFormat == PixelFormat.PixelFormatMono8 ? 1 : 2;
            image.cols = settings.width;
            image.rows = settings.height;
            image.pixelFormat = settings.pixelFormat;
            image.data = new byte[settings.width * settings.height * bytes];
            var frame = _frameCount++;
            for (var i = 0; i < settings.width * settings.height; i++)
            {
                var value = (uint)(i % settings.width + frame);
                if (bytes == 1)
                {
                    image.data[i] = (byte)value;
                }
                else
                {
                    image.data[2 * i] = (byte)value;
                    image.data[2 * i + 1] = (byte)((value >> 8) & 0x0F);
                }
            }
        }

        private void Add(PropertyType type, float absMin, float absMax, uint min, uint max, string units, float value)
        {
            _info[type] = new CameraPropertyInfo(type) { present = true, absMin = absMin, absMax = absMax, min = min, max = max, units = units };
            _values[type] = new CameraProperty(type) { onOff = true, absControl = true };
            Set(new CameraProperty(type) { absControl = true, absValue = value, onOff = true });
        }

        private static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
