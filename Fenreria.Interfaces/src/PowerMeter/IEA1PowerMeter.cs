/*
 * Adds connection control, a keep-alive setting, network addressing with optional DHCP, and
 * started or stopped periodic power readings to the range and wavelength settings of
 * IPowerMeterConfig.
 */
using System.Net;
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PowerMeter
{
    public enum EA1PowerMeterConfigurationState
    {
        KEEPALIVE
    }

    public interface IEA1PowerMeter : IPowerMeterConfig
    {
        bool IsConnected { get; }
        int KeepAlive { get; set; }
        void ConfigureNetwork(bool useDHCP, IPAddress newIPAddress, IPAddress netMask, IPAddress gateway);
        void StartPowerReadings(int readPeriod);
        void StopPowerReadings();
        void Connect();
        void Disconnect();
        void Reset();
    }
}
