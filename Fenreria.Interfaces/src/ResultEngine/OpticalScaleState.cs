/*
 * State keys for the optical scale's enable flag and its value.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum OpticalScaleState
    {
        ENABLED,
        SCALE_VALUE
    }
}
