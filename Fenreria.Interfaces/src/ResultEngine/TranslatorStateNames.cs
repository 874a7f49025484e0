/*
 * Four state keys; declaration order sets their values 0 through 3.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum TranslatorStateNames
    {
        PE_QUANTIFIER,
        BEAM_WIDTH_UNITS,
        DIVERGENCE_ANGLE_UNITS,
        DISTANCE_UNITS
    }
}
