/*
 * One-way notification that a data source enumeration is done; only the sender is passed, not the
 * list.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface IDataSourceFinderChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void NotifyDataSourcesEnumerated(object sender);
    }
}
