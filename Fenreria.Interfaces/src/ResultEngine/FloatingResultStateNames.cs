/*
 * Four state keys for a floating result: statistics, location, display options and partition name.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum FloatingResultStateNames
    {
        Statistics,
        Location,
        DisplayOptions,
        PartitionName
    }
}
