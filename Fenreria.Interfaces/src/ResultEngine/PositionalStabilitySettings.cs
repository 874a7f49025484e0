/*
 * Names thirteen positional stability settings; with no explicit values they number 0 to 12 in
 * declaration order.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum PositionalStabilitySettings
    {
        SAMPLE_SIZE,
        USE_SAMPLE_SIZE,
        PS_FRAME,
        PS_POINTS,
        PS_UNITS,
        PS_LAST_X,
        PS_LAST_Y,
        PS_CENTER_X,
        PS_CENTER_Y,
        PS_DELTA_S,
        PS_DELTA_X,
        PS_DELTA_Y,
        PS_AZIMUTH
    }
}
