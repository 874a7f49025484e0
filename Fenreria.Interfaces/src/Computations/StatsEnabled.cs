/*
 * Numbers the four statistics switches MAX, MIN, MEAN and STDDEV as 0 to 3.
 */
namespace Fenreria.Interfaces.Computations
{
    public enum StatsEnabled
    {
        MAX_ENABLED,
        MIN_ENABLED,
        MEAN_ENABLED,
        STDDEV_ENABLED,
    }
}
