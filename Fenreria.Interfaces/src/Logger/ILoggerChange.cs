/*
 * Four one-way callbacks telling listeners that logging settings, partitions or file names
 * changed, or that a logging error occurred.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Logger
{
    public interface ILoggerChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void LoggingChanged(object sender);

        [OneWay]
        void PartitionChanged(object sender);

        [OneWay]
        void LoggingNameChanged(object sender);

        [OneWay]
        void LoggingError(object sender);
    }

}
