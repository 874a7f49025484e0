namespace Fenreria.Interfaces.Pleora
{
    ///<summary>
    /// IPleoraInterface represents an adapter as reported by the data source's API, wrapping its
    /// internals into something that the higher level functions of the data source might need.
    /// </summary>
    public interface IPleoraInterface
    {
        ///<summary> Identifies attached devices of the given type.</summary>
        uint DeviceCount { get; }

        /// <summary>
        ///  Returns information about a device. Note that you do not need to explicitly close the device info handle.
        ///  It is not a reference returned by a function.
        ///</summary>
        IPleoraDeviceInfo GetDeviceInfo(uint index);

        ///<summary>
        /// IP address as a string in the format x.x.x.x. Returns an empty string if there
        /// is no adapter or no device. To retrieve the IP address of the device, see class
        /// PvDeviceInfoU3V method GetIPAddress.
        ///</summary>
        string IPAddress { get; }

        ///<summary>
        /// <para>Subnet mask as a string in the format x.x.x.x. Returns an empty string if there
        /// is no adapter or no device. To retrieve the subnet mask of the device, see class PvDeviceInfoGEV
        /// method GetSubnetMask.</para>
        /// </summary>
        string SubnetMask { get; }

        ///<summary> Gets the display name.  This name could be used to show friendly information
        /// about the interface in windows. It is equal to the GenICam DisplayName which could
        /// contain the IP address if there is a device connected, otherwise the friendly name
        /// from the registry is used (Network card name).
        ///</summary>
        string DisplayName { get; }
    }
}
