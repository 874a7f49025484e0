/*
 * One-way notifications around a data source switch (changing, changed, failed) and for the source
 * going online or offline; each passes only the sender.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{

    public interface IDataSourceChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void DataSourceChanging(object sender);

        [OneWay]
        void DataSourceChanged(object sender);

        [OneWay]
        void DataSourceChangeFailed(object sender);

        [OneWay]
        void DataSourceOnOfflineChanged(object sender);
    }
}
