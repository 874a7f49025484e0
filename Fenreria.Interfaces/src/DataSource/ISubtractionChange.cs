/*
 * One-way notification that a subtraction changed, passing only the sender.
 */
using System.Runtime.Remoting.Messaging;
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface ISubtractionChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void SubtractionChanged(object sender);
    }
}
