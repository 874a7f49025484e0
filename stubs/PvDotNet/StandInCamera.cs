// The one device of the PvDotNet stand-in (no camera is attached here): a GigE camera on this machine's
// loopback adapter. Its vendor, model name and serial come from PVDOTNET_VENDOR, PVDOTNET_MODEL and
// PVDOTNET_SERIAL, its first address from PVDOTNET_ADDRESS (README); they are read each time the SDK looks
// for devices, so that a test can present each camera kind in turn. Its parameters are held as set, and
// while it acquires, each frame is a ramp of the size and bit depth that they set.
using System;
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
                new PvGenInteger("GevPersistentDefaultGateway", 0, 0, uint.MaxValue, 1));
        }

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
