/*
 * Selects power meters and wavelengths by their display strings.
 */
namespace Fenreria.Automation
{
    public interface IAPowerMeter
    {
        string PowerMeter { get; set; }
        string[] PowerMeterList { get; }
        string WaveLength { get; set; }
        string[] AvailableWaveLengths { get; }
    }
}
