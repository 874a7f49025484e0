// Stand-in for FlyCapture2Managed, the camera maker's .NET SDK for its USB3 cameras (not served; no camera is
// attached here): the bus manager, camera, image, properties, Format7 modes, trigger and registers that 103's
// PGR2API calls, over one plain camera (StandInCamera.cs). An SDK error is an FC2Exception with its ErrorType.
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace FlyCapture2Managed
{
    public enum ErrorType
    {
        Ok,
        Failed,
        NotConnected = 4,
        InvalidParameter = 7,
        InvalidSettings = 8,
        NotFound = 12,
        InvalidMode = 15,
        NotSupported = 17,
        Timeout = 18,
        PropertyNotPresent = 26,
        IsochAlreadyStarted = 31,
        IsochNotStarted = 32,
    }

    /// <summary> Serializable, as the SDK's error reaches the program from the data server over Remoting. </summary>
    [Serializable]
    public class FC2Exception : Exception
    {
        public FC2Exception(ErrorType type, string message) : base(message)
        {
            Type = type;
        }

        protected FC2Exception(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Type = (ErrorType)info.GetInt32(nameof(Type));
        }

        public ErrorType Type { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Type), (int)Type);
        }
    }

    public enum Mode { Mode0, Mode1, Mode2, Mode3, Mode4, Mode5, Mode6, Mode7 }

    public enum PixelFormat { PixelFormatMono8, PixelFormatMono16 }

    public enum PropertyType { Brightness, Shutter, Gain, FrameRate, TriggerDelay }

    /// <summary> A camera's identity on the bus. </summary>
    public struct ManagedPGRGuid
    {
        internal uint SerialNumber;
    }

    public class CameraInfo
    {
        public uint serialNumber;
        public string modelName;
        public string sensorInfo;
        public string sensorResolution;
    }

    public class CameraProperty
    {
        public CameraProperty(PropertyType type) { this.type = type; }
        public PropertyType type;
        public bool absControl;
        public float absValue;
        public uint valueA;
        public bool onOff;
        public bool autoManualMode;
    }

    public class CameraPropertyInfo
    {
        public CameraPropertyInfo(PropertyType type) { this.type = type; }
        public PropertyType type;
        public bool present;
        public float absMin;
        public float absMax;
        public uint min;
        public uint max;
        public string units;
    }

    public class Format7Info
    {
        public Mode mode;
        public uint maxWidth;
        public uint maxHeight;
        public uint offsetHStepSize;
        public uint offsetVStepSize;
        public uint imageHStepSize;
        public uint imageVStepSize;
    }

    public class Format7ImageSettings
    {
        public Mode mode;
        public uint offsetX;
        public uint offsetY;
        public uint width;
        public uint height;
        public PixelFormat pixelFormat;
    }

    public class Format7PacketInfo
    {
        public uint recommendedBytesPerPacket;
    }

    public class TriggerMode
    {
        public bool onOff;
        public uint polarity;
        public uint source;
        public uint mode;
    }

    public class ManagedImage
    {
        public uint rows;
        public uint cols;
        public PixelFormat pixelFormat;
        public byte[] data = new byte[0];
    }

    public class ManagedBusManager : IDisposable
    {
        /// <summary>
        /// Always reports one camera, whether or not any is attached; the SDK counts the cameras it
        /// finds on the bus.
        /// </summary>
        public uint GetNumOfCameras() => 1;

        public ManagedPGRGuid GetCameraFromIndex(uint index)
        {
            if (index != 0)
                throw new FC2Exception(ErrorType.NotFound, "No camera at index " + index);
            return new ManagedPGRGuid { SerialNumber = StandInCamera.Current.SerialNumber };
        }

        public ManagedPGRGuid GetCameraFromSerialNumber(uint serialNumber)
        {
            if (serialNumber != StandInCamera.Current.SerialNumber)
                throw new FC2Exception(ErrorType.NotFound, "No camera with serial number " + serialNumber);
            return new ManagedPGRGuid { SerialNumber = serialNumber };
        }

        public void Dispose()
        {
        }
    }

    public class ManagedCamera : IDisposable
    {
        private StandInCamera _camera;
        private bool _capturing;

        private StandInCamera Camera => _camera ?? throw new FC2Exception(ErrorType.NotConnected, "Camera is not connected");

        public void Connect(ManagedPGRGuid guid)
        {
            var camera = StandInCamera.Current;
            if (guid.SerialNumber != camera.SerialNumber)
                throw new FC2Exception(ErrorType.NotFound, "No camera with serial number " + guid.SerialNumber);
            _camera = camera;
        }

        public void Disconnect()
        {
            _capturing = false;
            _camera = null;
        }

        public bool IsConnected() => _camera != null;

        public CameraInfo GetCameraInfo()
        {
            return new CameraInfo
            {
                serialNumber = Camera.SerialNumber,
                modelName = Camera.Model,
                sensorInfo = Camera.Model + " sensor",
                sensorResolution = StandInCamera.SensorWidth + "x" + StandInCamera.SensorHeight,
            };
        }

        public CameraPropertyInfo GetPropertyInfo(PropertyType type) => Camera.Info(type);

        public CameraProperty GetProperty(PropertyType type) => Camera.Get(type);

        public void SetProperty(CameraProperty property) => Camera.Set(property);

        /// <summary> Modes 0 (the whole sensor) and 1 (2 by 2 binned) are there; the others are not. </summary>
        public Format7Info GetFormat7Info(Mode mode, out bool supported)
        {
            supported = mode <= Mode.Mode1;
            var binning = (uint)mode + 1;
            return new Format7Info
            {
                mode = mode,
                maxWidth = supported ? StandInCamera.SensorWidth / binning : 0,
                maxHeight = supported ? StandInCamera.SensorHeight / binning : 0,
                offsetHStepSize = 1, offsetVStepSize = 1, imageHStepSize = 1, imageVStepSize = 1,
            };
        }

        public Format7ImageSettings GetFormat7Configuration()
        {
            var settings = Camera.Format7;
            return new Format7ImageSettings { mode = settings.mode, offsetX = settings.offsetX, offsetY = settings.offsetY, width = settings.width, height = settings.height, pixelFormat = settings.pixelFormat };
        }

        /// <summary> A region is valid when it lies inside its mode's image. </summary>
        public Format7PacketInfo ValidateFormat7Settings(Format7ImageSettings settings, out bool valid)
        {
            var info = GetFormat7Info(settings.mode, out var supported);
            valid = supported && settings.width > 0 && settings.height > 0
                    && settings.offsetX + settings.width <= info.maxWidth && settings.offsetY + settings.height <= info.maxHeight;
            return new Format7PacketInfo { recommendedBytesPerPacket = valid ? settings.width * (settings.pixelFormat == PixelFormat.PixelFormatMono8 ? 1u : 2u) : 0 };
        }

        public void SetFormat7Configuration(Format7ImageSettings settings, uint packetSize)
        {
            ValidateFormat7Settings(settings, out var valid);
            if (!valid || packetSize == 0)
                throw new FC2Exception(ErrorType.InvalidSettings, "Invalid Format7 settings");
            if (_capturing)
                throw new FC2Exception(ErrorType.IsochAlreadyStarted, "Format7 settings cannot change while capturing");
            Camera.Format7 = settings;
        }

        public TriggerMode GetTriggerMode()
        {
            var trigger = Camera.Trigger;
            return new TriggerMode { onOff = trigger.onOff, polarity = trigger.polarity, source = trigger.source, mode = trigger.mode };
        }

        public void SetTriggerMode(TriggerMode trigger) => Camera.Trigger = trigger;

        public uint ReadRegister(uint address) => Camera.ReadRegister(address);

        public void WriteRegister(uint address, uint value) => Camera.WriteRegister(address, value);

        /// <summary> Reads consecutive 32 bit registers from the address on. </summary>
        public void ReadRegisterBlock(uint address, uint[] buffer)
        {
            for (uint i = 0; i < buffer.Length; i++)
                buffer[i] = Camera.ReadRegister(address + 4 * i);
        }

        public void WriteRegisterBlock(uint address, uint[] buffer)
        {
            for (uint i = 0; i < buffer.Length; i++)
                Camera.WriteRegister(address + 4 * i, buffer[i]);
        }

        public void StartCapture()
        {
            if (_capturing)
                throw new FC2Exception(ErrorType.IsochAlreadyStarted, "Capture has already started");
            Camera.StartTime = DateTime.UtcNow;
            _capturing = true;
        }

        public void StopCapture()
        {
            if (!_capturing)
                throw new FC2Exception(ErrorType.IsochNotStarted, "Capture has not started");
            _capturing = false;
        }

        /// <summary> Waits for the next frame at the camera's frame rate and hands it over. </summary>
        public void RetrieveBuffer(ManagedImage image)
        {
            if (!_capturing)
                throw new FC2Exception(ErrorType.IsochNotStarted, "Capture has not started");
            Thread.Sleep(Camera.WaitForNextFrame());
            Camera.Fill(image);
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
