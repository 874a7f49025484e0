/*
 * Enumerates five state keys for an energy monitor, from CALIBRATION through WAS_INTERPOLATED.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum EnergyMonitorStateNames
    {
        CALIBRATION,
        MULTIPLIER,
        STATUS,
        TYPE,
        WAS_INTERPOLATED
    }
}
