// The one device of the PvDotNet stand-in (no camera is attached here): a GigE camera on this machine's
// loopback adapter. Its vendor, model name and serial come from PVDOTNET_VENDOR, PVDOTNET_MODEL and
// PVDOTNET_SERIAL, its first address from PVDOTNET_ADDRESS (README); they are read each time the SDK looks
// for devices, so that a test can present each camera kind in turn. Its parameters, the core's (108, 109) and
// those that the camera plug-ins read, are held as set; its files are read and written through the file access
// parameters, and its registers through the register commands of its serial port (Answer); while it acquires,
// each frame is a ramp of the size and bit depth that they set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace PvDotNet
{
    internal sealed class StandInCamera
    {
        internal const string MACAddress = "02:00:00:00:00:01";
        internal const string AdapterAddress = "127.0.0.1";
        internal const string AdapterSubnetMask = "255.0.0.0";

        private static readonly object Lock = new object();
        private static StandInCamera _current;
        private uint _frameCount;

        private StandInCamera(string vendor, string model, string serial, string address)
        {
            Vendor = vendor;
            Model = model;
            Serial = serial;
            Features = new PvGenParameterArray(
                new PvGenInteger("Width", 640, 1, 2048, 1),
                new PvGenInteger("Height", 480, 1, 2048, 1),
                new PvGenEnum("PixelFormat", 0x01080001,
                    new PvGenEnumEntry("Mono8", 0x01080001),
                    new PvGenEnumEntry("Mono10", 0x01100003),
                    new PvGenEnumEntry("Mono12", 0x01100005),
                    new PvGenEnumEntry("Mono14", 0x01100025),
                    new PvGenEnumEntry("Mono16", 0x01100007)),
                new PvGenFloat("AcquisitionFrameRate", 30, 1, 1000),
                new PvGenCommand("AcquisitionStart", () => Acquiring = true),
                new PvGenCommand("AcquisitionStop", () => Acquiring = false),
                new PvGenString("DeviceUserID", string.Empty),
                new PvGenInteger("GevCurrentIPConfiguration", 5, 0, 7, 1),
                new PvGenInteger("GevCurrentIPAddress", ToNumber(address), 0, uint.MaxValue, 1),
                new PvGenInteger("GevCurrentSubnetMask", ToNumber(AdapterSubnetMask), 0, uint.MaxValue, 1),
                new PvGenInteger("GevCurrentDefaultGateway", 0, 0, uint.MaxValue, 1),
                new PvGenInteger("GevPersistentIPAddress", 0, 0, uint.MaxValue, 1),
                new PvGenInteger("GevPersistentSubnetMask", 0, 0, uint.MaxValue, 1),
                new PvGenInteger("GevPersistentDefaultGateway", 0, 0, uint.MaxValue, 1),
                // The rows that the camera plug-ins read beyond the core's (096: AlliedVision).
                new PvGenInteger("FirmwareVersionMajor", 1, 0, 255, 1),
                new PvGenInteger("FirmwareVersionMinor", 0, 0, 255, 1),
                new PvGenEnum("DPCMode", 0, new PvGenEnumEntry("Off", 0), new PvGenEnumEntry("On", 1)),
                new PvGenEnum("DeviceTemperatureSelector", 0, new PvGenEnumEntry("MainBoard", 0), new PvGenEnumEntry("Sensor", 1)),
                new PvGenFloat("ExposureTime", 1000, 10, 200000),
                new PvGenEnum("SensorGain", 0, new PvGenEnumEntry("Gain0", 0), new PvGenEnumEntry("Gain1", 1)),
                new PvGenFloat("AcquisitionFrameRateLimit", 60, 1, 1000),
                new PvGenEnum("TriggerSource", 0, new PvGenEnumEntry("Freerun", 0), new PvGenEnumEntry("Line1", 1), new PvGenEnumEntry("Line2", 2), new PvGenEnumEntry("FixedRate", 9)),
                new PvGenFloat("TriggerDelay", 0, 0, 100000),
                // The camera's files (the bad pixel list), read and written through a buffer of FileAccessLength bytes.
                new PvGenEnum("FileSelector", 1, new PvGenEnumEntry("UserData", 1), new PvGenEnumEntry("UserData2", 2)),
                new PvGenEnum("FileOpenMode", 0, new PvGenEnumEntry("Read", 0), new PvGenEnumEntry("ReadWrite", 1)),
                new PvGenEnum("FileOperationSelector", 0, new PvGenEnumEntry("Open", 0), new PvGenEnumEntry("Close", 1), new PvGenEnumEntry("Read", 2), new PvGenEnumEntry("Write", 3)),
                new PvGenCommand("FileOperationExecute", FileOperation),
                new PvGenEnum("FileOperationStatus", 0, new PvGenEnumEntry("Success", 0), new PvGenEnumEntry("Failure", 1)),
                new PvGenEnum("FileStatus", 0, new PvGenEnumEntry("Closed", 0), new PvGenEnumEntry("Opened", 1)),
                new PvGenInteger("FileSize", 0, 0, int.MaxValue, 1),
                new PvGenInteger("FileAccessOffset", 0, 0, int.MaxValue, 1),
                new PvGenInteger("FileAccessLength", FileAccessMax, 1, FileAccessMax, 1),
                new PvGenRegister("FileAccessBuffer", FileAccessMax),
                // 099: Elreno.
                Numbered("LineSelector", 0, 0, 9),
                new PvGenInteger("TimerDurationRaw", 0, 0, 65535, 1),
                new PvGenInteger("TimerDelayRaw", 0, 0, 65535, 1),
                Numbered("TimerTriggerSource", 0, 0, 1),
                new PvGenInteger("TimerGranularityFactor", 1, 1, 1023, 1),
                Numbered("PLC_Q0_Variable0", 0, 0, 2),
                Numbered("PLC_I0", 0, 0, 11),
                new PvGenBoolean("LineInverter", false),
                Numbered("BinningMode", 1, 1, 2, 3, 4),
                new PvGenInteger("WidthMax", 2048, 2048, 2048, 1),
                new PvGenInteger("HeightMax", 2048, 2048, 2048, 1),
                new PvGenInteger("OffsetX", 0, 0, 2047, 1),
                new PvGenInteger("OffsetY", 0, 0, 2047, 1),
                Numbered("ExposureMode", 1, 1, 2, 3, 4),
                new PvGenInteger("ExposureTimeRaw", 1250, 1, 2778, 1),
                new PvGenInteger("GainRaw", 0, 0, 1023, 1),
                new PvGenInteger("BlackLevelRaw", 0, 0, 255, 1),
                // 117: the SWIR camera, whose head's UART is behind the engine's Bulk2.
                Numbered("DnucEnable", 0, 0, 1, 2, 3),
                Numbered("RoicGain", 0, 0, 1),
                Numbered("BadPixelReplacement", 0, 0, 1),
                Numbered("Mirror", 0, 0, 1, 2, 3),
                new PvGenEnum("TriggerMode", 3, new PvGenEnumEntry("Internal", 0), new PvGenEnumEntry("External", 1), new PvGenEnumEntry("ExternalPWM", 2), new PvGenEnumEntry("Freerun", 3)),
                new PvGenInteger("TriggerDelay", 0, 0, 10000000, 1),
                new PvGenEnum("BulkSelector", 0, new PvGenEnumEntry("Bulk0", 0), new PvGenEnumEntry("Bulk1", 1), new PvGenEnumEntry("Bulk2", 2)),
                new PvGenEnum("BulkBaudRate", 0, new PvGenEnumEntry("Baud9600", 0), new PvGenEnumEntry("Baud115200", 1)),
                new PvGenEnum("BulkMode", 0, new PvGenEnumEntry("UART", 0)),
                new PvGenEnum("BulkNumOfStopBits", 0, new PvGenEnumEntry("One", 0), new PvGenEnumEntry("Two", 1)),
                new PvGenEnum("BulkParity", 0, new PvGenEnumEntry("None", 0), new PvGenEnumEntry("Odd", 1), new PvGenEnumEntry("Even", 2)),
                // 112: the Pyrocam IV, whose factory record the IP engine's registers hold.
                new PvGenEnum("CameraMode", 0, new PvGenEnumEntry("Normal", 0), new PvGenEnumEntry("Test", 1), new PvGenEnumEntry("Simulation", 2)),
                new PvGenEnum("HeatCool", 0, new PvGenEnumEntry("Heat", 0), new PvGenEnumEntry("Cool", 1)),
                new PvGenBoolean("DieMode", false),
                new PvGenBoolean("BadPixCorrection", false),
                new PvGenBoolean("GainCorrection", false),
                new PvGenInteger("CameraStatus", 0, 0, uint.MaxValue, 1),
                new PvGenBoolean("Calibrate", false, true),
                new PvGenInteger("CalibrateAverage", 0, 0, 65535, 1),
                new PvGenInteger("FirmwareVersion", 0x010000, 0, uint.MaxValue, 1),
                new PvGenInteger("FPGAChecksum", 0, 0, uint.MaxValue, 1),
                new PvGenEnum("TriggerMethod", 0, new PvGenEnumEntry("Internal", 0), new PvGenEnumEntry("External", 1)),
                new PvGenEnum("ChopperSpeed", 0, new PvGenEnumEntry("Slow", 0), new PvGenEnumEntry("Fast", 1)),
                new PvGenInteger("TriggerPeriod", 0, 0, 10000000, 1),
                new PvGenInteger("PreTrigger", 0, 0, 1000, 1),
                new PvGenEnum("TriggerSrc", 0, new PvGenEnumEntry("Hardware", 0), new PvGenEnumEntry("Software", 1)),
                new PvGenInteger("SWTriggerPeriod", 100000, 1000, 1000000, 1),
                new PvGenInteger("ChopperPhaseOffset", 0, 0, 1023, 1),
                new PvGenInteger("ChopperParkOffset", 0, 0, 1023, 1),
                new PvGenInteger("ChopOffset50", 0, 0, 1023, 1),
                new PvGenInteger("ChopOffset25", 0, 0, 1023, 1),
                new PvGenInteger("FrameOffsetX", 0, 0, 2047, 1),
                new PvGenInteger("FrameOffsetY", 0, 0, 2047, 1),
                new PvGenFloat("VRESET", 1, 0, 5),
                new PvGenFloat("VTEST", 1, 0, 5));
        }

        private const int FileAccessMax = 512;
        private const byte Ack = 0x06;
        private readonly Dictionary<uint, byte> _registers = new Dictionary<uint, byte>();
        private uint? _writeAddress;
        private readonly Dictionary<long, List<byte>> _files = new Dictionary<long, List<byte>>();

        internal string Vendor { get; }

        internal string Model { get; }

        internal string Serial { get; }

        internal PvGenParameterArray Features { get; }

        internal bool Acquiring { get; private set; }

        internal bool Streaming { get; set; }

        internal string Address => ToAddress(Features.GetInteger("GevCurrentIPAddress").Value);

        internal string SubnetMask => ToAddress(Features.GetInteger("GevCurrentSubnetMask").Value);

        internal string DefaultGateway => ToAddress(Features.GetInteger("GevCurrentDefaultGateway").Value);

        /// <summary> The time between frames that AcquisitionFrameRate sets. </summary>
        internal TimeSpan FramePeriod => TimeSpan.FromSeconds(1 / Features.GetFloat("AcquisitionFrameRate").Value);

        /// <summary> The camera that the settings name now; a new one when they name another. </summary>
        internal static StandInCamera Refresh()
        {
            lock (Lock)
            {
                var vendor = Setting("PVDOTNET_VENDOR", "Stand-in");
                var model = Setting("PVDOTNET_MODEL", "GigE camera");
                var serial = Setting("PVDOTNET_SERIAL", "100001");
                if (_current == null || _current.Vendor != vendor || _current.Model != model || _current.Serial != serial)
                {
                    _current = new StandInCamera(vendor, model, serial, Setting("PVDOTNET_ADDRESS", "127.0.0.2"));
                }

                return _current;
            }
        }

        /// <summary> The camera, when the connection ID is its address or MAC address. </summary>
        internal static StandInCamera Find(string connectionID)
        {
            var camera = Refresh();
            return connectionID == camera.Address || string.Equals(connectionID, MACAddress, StringComparison.OrdinalIgnoreCase) ? camera : null;
        }

        /// <summary> Whether the camera's address lies in the adapter's subnet. </summary>
        internal bool InAdapterSubnet()
        {
            var mask = ToNumber(AdapterSubnetMask);
            return (ToNumber(Address) & mask) == (ToNumber(AdapterAddress) & mask);
        }

        /// <summary>
        /// Writes the next frame into the buffer: Width by Height pixels of the bits that PixelFormat
        /// occupies, each the pixel's column plus the frame's number, modulo 256.
        /// </summary>
        internal unsafe PvResultCode Fill(PvBuffer buffer)
        {
            var width = Features.GetInteger("Width").Value;
            var height = Features.GetInteger("Height").Value;
            var bytesPerPixel = ((Features.GetEnum("PixelFormat").ValueInt >> 16) & 0xFF) / 8;
            if (width * height * bytesPerPixel > buffer.Size)
            {
                return PvResultCode.BUFFER_TOO_SMALL;
            }

            var frame = _frameCount++;
            for (long i = 0; i < width * height; i++)
            {
                var value = (byte)(i % width + frame);
                if (bytesPerPixel == 2)
                {
                    ((ushort*)buffer.Data)[i] = value;
                }
                else
                {
                    buffer.Data[i] = value;
                }
            }

            return PvResultCode.OK;
        }

        /// <summary>
        /// Runs the FileOperationSelector's operation on the selected file: opening starts at its first byte, a
        /// read or write moves FileAccessLength bytes between the file and FileAccessBuffer and advances the
        /// offset; only an open file is read or written, and only when opened for writing is it written.
        /// </summary>
        private unsafe void FileOperation()
        {
            var selector = Features.GetEnum("FileSelector").ValueInt;
            var opened = Features.GetEnum("FileStatus").ValueInt == 1;
            var offset = Features.GetInteger("FileAccessOffset");
            var length = (int)Features.GetInteger("FileAccessLength").Value;
            if (!_files.TryGetValue(selector, out var file))
            {
                _files[selector] = file = new List<byte>();
            }

            var done = true;
            var buffer = new byte[FileAccessMax];
            switch (Features.GetEnum("FileOperationSelector").ValueInt)
            {
                case 0:
                    Features.GetEnum("FileStatus").ValueInt = 1;
                    offset.Value = 0;
                    break;
                case 1:
                    Features.GetEnum("FileStatus").ValueInt = 0;
                    break;
                case 2 when opened:
                    var count = Math.Min(length, file.Count - (int)offset.Value);
                    file.CopyTo((int)offset.Value, buffer, 0, count);
                    fixed (byte* data = buffer)
                    {
                        Features.GetRegister("FileAccessBuffer").Set(data, FileAccessMax);
                    }

                    offset.Value += count;
                    break;
                case 3 when opened && Features.GetEnum("FileOpenMode").ValueInt == 1:
                    fixed (byte* data = buffer)
                    {
                        Features.GetRegister("FileAccessBuffer").Get(data, FileAccessMax);
                    }

                    file.RemoveRange((int)offset.Value, Math.Min(length, file.Count - (int)offset.Value));
                    file.InsertRange((int)offset.Value, buffer.Take(length));
                    offset.Value += length;
                    break;
                default:
                    done = false;
                    break;
            }

            Features.GetInteger("FileSize").Value = file.Count;
            Features.GetEnum("FileOperationStatus").ValueInt = done ? 0 : 1;
        }

        /// <summary>
        /// Answers what is written to one of its serial ports, or null while it waits for more. On the main port
        /// its IP engine takes register commands: 'R' and a 16 bit address answers the command, the byte there
        /// and an ACK (0x06); 'r', a 32 bit address and a 32 bit count answers an ACK and the bytes from there;
        /// 'W' and a 16 bit address, or 'w', a 32 bit address and a count, take the next write as the bytes
        /// from there and answer an ACK. Registers never written hold 0.
        /// </summary>
        internal byte[] Answer(PvDeviceSerial port, byte[] bytes)
        {
            lock (_registers)
            {
                if (port == PvDeviceSerial.Bulk2)
                {
                    return HeadCommand(bytes);
                }

                if (_writeAddress.HasValue)
                {
                    for (var i = 0; i < bytes.Length; i++)
                    {
                        _registers[_writeAddress.Value + (uint)i] = bytes[i];
                    }

                    _writeAddress = null;
                    return new byte[] { Ack };
                }

                switch ((char)bytes[0])
                {
                    case 'R' when bytes.Length == 3:
                        return new[] { bytes[0], bytes[1], bytes[2], Register((uint)(bytes[1] << 8 | bytes[2])), Ack };
                    case 'r' when bytes.Length == 9:
                        var address = BigEndian(bytes, 1);
                        return new[] { Ack }.Concat(Enumerable.Range(0, (int)BigEndian(bytes, 5)).Select(i => Register(address + (uint)i))).ToArray();
                    case 'W' when bytes.Length == 6:
                        _writeAddress = (uint)(bytes[1] << 8 | bytes[2]);
                        return null;
                    case 'w' when bytes.Length == 9:
                        _writeAddress = BigEndian(bytes, 1);
                        return null;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The camera head's answer to a command on its UART: 0x02, 0x01, 0x00, the command's code (low byte
        /// first) and a value byte. A code with 0x100 set reads the head's register of the lower byte, any other
        /// sets its register to the value; the answer is 0x02, 0x01, 0x00 and the register's value, in seven
        /// bytes.
        /// </summary>
        private byte[] HeadCommand(byte[] bytes)
        {
            if (bytes.Length < 6 || bytes[0] != 0x02)
            {
                return null;
            }

            var register = 0x80000000u | bytes[3];
            if ((bytes[4] & 0x01) == 0)
            {
                _registers[register] = bytes[5];
            }

            return new byte[] { 0x02, 0x01, 0x00, Register(register), 0x00, 0x00, 0x00 };
        }

        private byte Register(uint address) => _registers.TryGetValue(address, out var value) ? value : (byte)0;

        private static uint BigEndian(byte[] bytes, int index) => (uint)(bytes[index] << 24 | bytes[index + 1] << 16 | bytes[index + 2] << 8 | bytes[index + 3]);

        /// <summary> An enumeration whose entries are named by their values. </summary>
        private static PvGenEnum Numbered(string name, long value, params long[] values)
        {
            return new PvGenEnum(name, value, values.Select(v => new PvGenEnumEntry(v.ToString(), v)).ToArray());
        }

        internal static long ToNumber(string address)
        {
            if (!IPAddress.TryParse(address, out var parsed))
            {
                throw new PvException(PvResultCode.INVALID_PARAMETER, address + " is not an IP address");
            }

            var bytes = parsed.GetAddressBytes();
            return (long)bytes[0] << 24 | (long)bytes[1] << 16 | (long)bytes[2] << 8 | bytes[3];
        }

        private static string ToAddress(long number)
        {
            return $"{(number >> 24) & 0xFF}.{(number >> 16) & 0xFF}.{(number >> 8) & 0xFF}.{number & 0xFF}";
        }

        private static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
