using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.UI.Interfaces
{
    /// <summary>
    /// Told by the results window's manager when the partitions' list or the shown partition
    /// changes; the results window (and its router) listen.
    /// </summary>
    public interface IResultWindowManagerChange : IServerChange, IUniqueKey
    {
        void PartitionNameChange(object sender);

        void PartitionListChange(object sender);
    }
}
