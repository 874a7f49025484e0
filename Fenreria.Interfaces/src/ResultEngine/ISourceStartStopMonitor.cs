/*
 * Exposes the read-only DataSourceStatus of the data source.
 */
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSourceManager;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ISourceStartStopMonitor : ISupportServerChange
    {
        DataSourceStatus Status { get;  }
    }
}
