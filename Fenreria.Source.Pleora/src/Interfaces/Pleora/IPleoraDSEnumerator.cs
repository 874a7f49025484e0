using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Pleora enumerator of raw data sources
    /// </summary>
    public interface IPleoraDSEnumerator : IRawDataSourceEnumerator
    {
        /// <summary>
        /// Get the device info for the given serial number
        /// </summary>
        IPleoraDeviceInfo GetDeviceInfo(string serialNumber);
    }
}
