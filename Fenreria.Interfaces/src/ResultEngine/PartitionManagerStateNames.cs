/*
 * One state key, for the partition manager's active partition.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum PartitionManagerStateNames
    {
        ACTIVE_PARTITION
    }
}
