/*
 * One-way software correction notifications: data, setting or mode changes, and failures to create
 * a table or read a file.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface ISWCorrectionChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void DataChanged(object sender);

        [OneWay]
        void SWCorrectionChanged(object sender);

        [OneWay]
        void SWModeChanged(object sender);

        [OneWay]
        void TableCreationFailed(object sender);

        [OneWay]
        void FileReadFailed(object sender);
    }
}
