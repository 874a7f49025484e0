using PvDotNet;

namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Pleora implementation of the cross-platform IConnectionInformation interface.
    /// Used primarily as a holder class for the guts of the U3V driver device info.
    ///</summary>
    public interface IPleoraDeviceInfo
    {
        /// <summary>
        /// The underlying SDK device information.
        ///</summary>
        PvDeviceInfo DeviceInfo { get; }

        /// <summary> What's the company/arm's name of the device</summary>
        string VendorName { get; }

        /// <summary>What's the device's (short) name. (try to be unique)</summary>
        string ConnectionID { get; }

        /// <summary>Name of the attached camera</summary>
        string ModelName { get; }

        /// <summary>Unique - 32 char ident for the device - do we check the model number too?</summary>
        string SerialNumber { get; }

        /// <summary>
        /// Model of the device.
        ///</summary>
        string Model { get; }

        /// <summary>MAC</summary>
        string GetMACAddress { get; }

        /// <summary>SubnetMask of the connection if ConnectionIDPvDevice is true</summary>
        string ConnectionSubnetMask { get; }

        /// <summary>SubnetMask of the device</summary>
        string GetSubnetMask { get; }

        /// <summary>Gateway to use for routing</summary>
        string GetDefaultGateway { get; }

        /// <summary>
        /// Is the driver installed on the source device system?
        /// </summary>
        bool IsPleoraDriverInstalled { get; }

        /// <summary>
        /// Is the device configuration valid?
        /// </summary>
        bool ValidConfiguration { get; }

        /// <summary>
        /// Is the device info a U3V device info?
        /// </summary>
        bool isPvDeviceInfoU3V { get; }

        /// <summary>
        /// Is the device a SuperSpeed device?
        /// </summary>
        bool isSuperSpeed { get; }

        /// <summary>
        /// IP address of GigE Device
        /// </summary>
        string IPAddress { get; }

        /// <summary>
        /// Interface IP Address of GigE Device
        /// </summary>
        string InterfaceIPAddress { get; }

        /// <summary>
        /// Is the device info a GEV device info?
        /// </summary>
        bool isPvDeviceInfoGEV { get; }
    }
}
