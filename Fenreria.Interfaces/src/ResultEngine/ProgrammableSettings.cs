/*
 * Names two programmable settings, valued 0 and 1 in declaration order.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum ProgrammableSettings
    {
        BLOOMING_CORRECTION_ENABLED,
        SOURCE_WAVELENGTH,
    }
}
