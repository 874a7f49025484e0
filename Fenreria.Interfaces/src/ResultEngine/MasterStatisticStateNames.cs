/*
 * Four master statistic state keys: mode, frame count, time and reset on start.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum MasterStatisticStateNames
    {
        MODE,
        FRAME_COUNT,
        TIME,
        RESET_ON_START
    }
}
