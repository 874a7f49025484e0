/*
 * One-way notifications that the source status changed or that the data source raised an
 * exception.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSourceManager
{
    public interface ISourceStartStopChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void SourceStatusChanged(object sender);

        [OneWay]
        void DataSourceExcepted(object sender);
    }
}
