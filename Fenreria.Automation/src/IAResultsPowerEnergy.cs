/*
 * Pulse power, efficiency and density results added to the base power and energy members.
 */
namespace Fenreria.Automation
{
    public interface IAResultsPowerEnergy : IAResultsPowerEnergyBase
    {
        double PeakPulsePower { get; }
        double AveragePulsePower { get; }
        double AveragePowerDensity { get; }
        double Effeciency { get; }
        double PercentInAperture { get; }

    }
}
