/*
 * Names the one user interface state of a statistic, PASSFAIL, valued 0.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum StatisticUIStateNames
    {
        PASSFAIL
    }
}
