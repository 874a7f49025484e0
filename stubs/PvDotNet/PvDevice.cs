// Stand-in for PvDotNet's devices and their serial ports (the SDK is not served): a connection to the
// stand-in camera (StandInCamera) that reaches its parameters, lets it stream, and sets its address.
using System;
using System.Collections.Generic;

namespace PvDotNet
{
    public abstract class PvDevice : IDisposable
    {
        internal PvDevice(StandInCamera camera)
        {
            Camera = camera;
        }

        internal StandInCamera Camera { get; }

        /// <summary> Connects to the device at that address or MAC address. </summary>
        public static PvDevice CreateAndConnect(string connectionID)
        {
            var camera = StandInCamera.Find(connectionID) ?? throw new PvException(PvResultCode.NOT_FOUND, "No device answers at " + connectionID);
            return new PvDeviceGEV(camera);
        }

        public bool IsConnected { get; private set; } = true;

        /// <summary> The stand-in's link never drops, so this is never raised. </summary>
        public event Action<PvDevice> OnLinkDisconnected;

        public PvGenParameterArray Parameters => Connected().Features;

        public PvGenParameterArray CommunicationParameters { get; } = new PvGenParameterArray();

        public void StreamEnable() => Connected().Streaming = true;

        public void StreamDisable() => Connected().Streaming = false;

        public void Disconnect()
        {
            Connected().Streaming = false;
            IsConnected = false;
        }

        public void Dispose()
        {
            if (IsConnected)
            {
                Disconnect();
            }
        }

        internal StandInCamera Connected()
        {
            return IsConnected ? Camera : throw new PvException(PvResultCode.NOT_CONNECTED, "The device is not connected");
        }
    }

    public sealed class PvDeviceGEV : PvDevice
    {
        internal PvDeviceGEV(StandInCamera camera)
            : base(camera)
        {
        }

        internal string StreamDestinationAddress { get; private set; }

        internal ushort StreamDestinationPort { get; private set; }

        /// <summary> On the loopback every packet size fits; only the connection is needed. </summary>
        public void NegotiatePacketSize() => Connected();

        public void SetStreamDestination(string ipAddress, ushort port)
        {
            Connected();
            StreamDestinationAddress = ipAddress;
            StreamDestinationPort = port;
        }

        public void ResetStreamDestination() => SetStreamDestination(null, 0);

        /// <summary> Gives the device with that MAC address a new address, mask and gateway. </summary>
        public static void SetIPConfiguration(string macAddress, string ipAddress, string subnetMask, string defaultGateway)
        {
            var camera = StandInCamera.Find(macAddress) ?? throw new PvException(PvResultCode.NOT_FOUND, "No device has the MAC address " + macAddress);
            var address = StandInCamera.ToNumber(ipAddress);
            var mask = StandInCamera.ToNumber(subnetMask);
            var gateway = StandInCamera.ToNumber(defaultGateway);
            camera.Features.GetInteger("GevCurrentIPAddress").Value = address;
            camera.Features.GetInteger("GevCurrentSubnetMask").Value = mask;
            camera.Features.GetInteger("GevCurrentDefaultGateway").Value = gateway;
        }
    }

    /// <summary> A USB3 Vision device; the stand-in's one device is a GigE camera. </summary>
    public sealed class PvDeviceU3V : PvDevice
    {
        private PvDeviceU3V()
            : base(null)
        {
        }
    }

    /// <summary> In the order of 109's PleoraDeviceSerial, which is cast to it. </summary>
    public enum PvDeviceSerial
    {
        Serial0,
        Serial1,
        Bulk0,
        Bulk1,
        Bulk2
    }

    /// <summary>
    /// A serial port of the camera: what is written goes to the stand-in camera (StandInCamera.Answer), and
    /// its answers wait to be read; a read with no answer waiting times out.
    /// </summary>
    public sealed class PvDeviceSerialPort : IDisposable
    {
        private readonly Queue<byte[]> _answers = new Queue<byte[]>();
        private PvDevice _device;
        private PvDeviceSerial _port;

        public bool IsOpened => _device != null;

        public uint RxBufferSize { get; set; } = 2048;

        public void Open(PvDevice device, PvDeviceSerial port)
        {
            device.Connected();
            _device = device;
            _port = port;
        }

        public void Close()
        {
            _device = null;
            _answers.Clear();
        }

        public void FlushRxBuffer()
        {
            Opened();
            _answers.Clear();
        }

        public uint Write(byte[] bytes)
        {
            var answer = Opened().Answer(_port, bytes);
            if (answer != null)
            {
                _answers.Enqueue(answer);
            }

            return (uint)bytes.Length;
        }

        public byte[] Read(uint timeout)
        {
            Opened();
            return _answers.Count > 0 ? _answers.Dequeue() : throw new PvException(PvResultCode.TIMEOUT, $"Nothing was received within {timeout} ms");
        }

        public void Dispose() => Close();

        private StandInCamera Opened()
        {
            if (_device == null)
            {
                throw new PvException(PvResultCode.STATE_ERROR, "The serial port is not open");
            }

            return _device.Connected();
        }
    }
}
