/*
 * One-way remoting callbacks for AutoX changes: the caller neither waits for the receiver nor sees
 * its exceptions.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface IAutoXChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void AutoXChange(object sender);

        [OneWay]
        void AutoXEnableChange(object sender);
    }
}
