/*
 * Declares a single check: whether the driver is installed for the given device info.
 */
namespace Fenreria.Interfaces.Pleora
{
    public interface IPleoraDriverCheck
    {
        bool ProDriverInstalled(IPleoraDeviceInfo deviceInfo);
    }
}
