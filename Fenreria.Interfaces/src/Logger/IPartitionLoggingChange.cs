/*
 * One-way callback telling listeners that the set of logged partitions changed.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Logger
{
    public interface IPartitionLoggingChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void PartitionLoggingChanged(object sender);
    }
}
