/*
 * Names four statistic modes valued 1 to 4, so the default value 0 matches no member.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum StatisticMode
    {
        Frames = 1,
        RunningWindow = 2,
        Time = 3,
        Continuous = 4,
    }
}
