// Stand-in for PvDotNet's system, interfaces and device information (the SDK is not served): the system
// finds one network adapter, this machine's loopback, and on it the stand-in camera (StandInCamera).
using System;
using System.Collections.Generic;

namespace PvDotNet
{
    public sealed class PvSystem : IDisposable
    {
        private readonly List<PvInterface> _interfaces = new List<PvInterface>();

        public uint InterfaceCount => (uint)_interfaces.Count;

        public void Find()
        {
            _interfaces.Clear();
            _interfaces.Add(new PvNetworkAdapter(StandInCamera.Refresh()));
        }

        /// <summary> Looks again and gives the device whose connection ID or MAC address this is, or null. </summary>
        public PvDeviceInfo FindDevice(string deviceToFind)
        {
            Find();
            var info = (PvDeviceInfoGEV)_interfaces[0].GetDeviceInfo(0);
            return deviceToFind == info.ConnectionID || string.Equals(deviceToFind, info.MACAddress, StringComparison.OrdinalIgnoreCase) ? info : null;
        }

        public PvInterface GetInterface(uint index)
        {
            if (index >= _interfaces.Count)
            {
                throw new PvException(PvResultCode.INVALID_PARAMETER, $"There is no interface {index}");
            }

            return _interfaces[(int)index];
        }

        public void Dispose()
        {
            _interfaces.Clear();
        }
    }

    public abstract class PvInterface
    {
        private readonly List<PvDeviceInfo> _devices = new List<PvDeviceInfo>();

        internal PvInterface(string displayID)
        {
            DisplayID = displayID;
        }

        public string DisplayID { get; }

        public uint DeviceCount => (uint)_devices.Count;

        /// <summary> The device at that index, or null past the last one. </summary>
        public PvDeviceInfo GetDeviceInfo(uint index) => index < _devices.Count ? _devices[(int)index] : null;

        internal void Add(PvDeviceInfo device) => _devices.Add(device);
    }

    public sealed class PvNetworkAdapterIPConfig
    {
        internal PvNetworkAdapterIPConfig(string ipAddress, string subnetMask)
        {
            IPAddress = ipAddress;
            SubnetMask = subnetMask;
        }

        public string IPAddress { get; }

        public string SubnetMask { get; }
    }

    public sealed class PvNetworkAdapter : PvInterface
    {
        internal PvNetworkAdapter(StandInCamera camera)
            : base("Loopback " + StandInCamera.AdapterAddress)
        {
            IPConfigurations = new[] { new PvNetworkAdapterIPConfig(StandInCamera.AdapterAddress, StandInCamera.AdapterSubnetMask) };
            Add(new PvDeviceInfoGEV(camera));
        }

        public IList<PvNetworkAdapterIPConfig> IPConfigurations { get; }

        /// <summary> The SDK maker's network driver is not on this machine. </summary>
        public bool IsPleoraDriverInstalled => false;
    }

    /// <summary> What a device told the system when it was found. </summary>
    public abstract class PvDeviceInfo
    {
        internal PvDeviceInfo(string vendorName, string modelName, string serialNumber, string connectionID, bool isConfigurationValid)
        {
            VendorName = vendorName;
            ModelName = modelName;
            SerialNumber = serialNumber;
            ConnectionID = connectionID;
            IsConfigurationValid = isConfigurationValid;
        }

        public string VendorName { get; }

        public string ModelName { get; }

        public string SerialNumber { get; }

        public string ConnectionID { get; }

        /// <summary> Whether the device's address suits its adapter's subnet. </summary>
        public bool IsConfigurationValid { get; }
    }

    public sealed class PvDeviceInfoGEV : PvDeviceInfo
    {
        internal PvDeviceInfoGEV(StandInCamera camera)
            : base(camera.Vendor, camera.Model, camera.Serial, camera.Address, camera.InAdapterSubnet())
        {
            IPAddress = camera.Address;
            SubnetMask = camera.SubnetMask;
            DefaultGateway = camera.DefaultGateway;
        }

        public string IPAddress { get; }

        public string MACAddress => StandInCamera.MACAddress;

        public string SubnetMask { get; }

        public string DefaultGateway { get; }
    }

    public enum PvUSBSpeed
    {
        Super
    }

    /// <summary> A USB3 Vision device; the stand-in's one device is a GigE camera, so none is found. </summary>
    public sealed class PvDeviceInfoU3V : PvDeviceInfo
    {
        private PvDeviceInfoU3V()
            : base(null, null, null, null, false)
        {
        }

        public PvUSBSpeed Speed { get; }

        public bool IsPleoraDriverInstalled { get; }
    }
}
