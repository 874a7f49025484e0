/*
 * Names three threshold power and energy settings, valued 0 to 2 in declaration order.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum ThresholdPowerEnergySettings
    {
        USE_PERCENT,
        PERCENT_CLIP,
        ENERGY_CLIP
    }
}
