/*
 * Callbacks for changes in partition count, partition name and active partition, each given only
 * the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IPartitionsChange : IServerChange
    {
        void NumPartitionsChanged(object sender);
        void PartitionNameChanged(object sender);
        void ActivePartitionChanged(object sender);
    }
}
