/*
 * Lets a beam maker be switched between using and not using a power meter through one read-write
 * flag.
 */
namespace Fenreria.Interfaces.BeamMaker
{
    public interface IBeamMakerWithPowerMeter
    {
        bool UsePowerMeter { get; set; }
    }
}
