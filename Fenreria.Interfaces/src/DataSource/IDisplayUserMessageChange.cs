/*
 * One-way callback carrying a message for the user as an untyped object.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface IDisplayUserMessageChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void DisplayUserMessage(object message);
    }
}
