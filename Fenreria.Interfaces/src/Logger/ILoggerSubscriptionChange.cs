/*
 * One-way callbacks telling listeners that the log subscription was changed or updated; senders do
 * not wait on them.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Logger
{
    public interface ILoggerSubscriptionChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void LogSubscriptionChanged(object sender);

        [OneWay]
        void LogSubscriptionUpdated(object sender);
    }
}
