/*
 * Write-only property naming the partition whose results a persister writes.
 */
namespace Fenreria.Interfaces.Logger
{
    public interface IResultsPersister
    {
        string PartitionID { set; }
    }
}
