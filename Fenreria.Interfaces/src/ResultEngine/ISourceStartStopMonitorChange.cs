/*
 * One callback for a data source status change, given the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ISourceStartStopMonitorChange : IServerChange
    {
        void DataSourceStatusChange( object sender );
    }
}
