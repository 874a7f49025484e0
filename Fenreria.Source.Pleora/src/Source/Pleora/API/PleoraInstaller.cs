/*
 * Answers the driver check by reading the installation flag from the adapter behind a concrete
 * PleoraDeviceInfo.
 */
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    public class PleoraInstaller : IPleoraDriverCheck
    {
        public bool ProDriverInstalled(IPleoraDeviceInfo deviceInfo)
        {
            // The check only works for the concrete PleoraDeviceInfo type, because the flag is
            // read from its Adapter.
            PleoraDeviceInfo pdi = deviceInfo as PleoraDeviceInfo;
            return pdi.Adapter.IsPleoraDriverInstalled;
        }
    }
}
