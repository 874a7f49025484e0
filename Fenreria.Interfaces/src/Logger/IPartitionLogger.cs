/*
 * Selects the logged partitions by id, or all at once. LogPartition(id) alone switches logging on.
 */
using System.Collections.Generic;

namespace Fenreria.Interfaces.Logger
{
    public interface IPartitionLogger
    {
        void LogPartition(string pID, bool OnOff = true);
        IList<string> LoggingPartitions { get; }
        bool LogAllPartitions { set; }
    }
}
