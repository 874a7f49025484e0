/*
 * Declares two one-way notifications, one for the rate's validity and one for the rate itself,
 * each passing the sender.
 */
namespace Fenreria.Interfaces.DataServer
{
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;

    public interface ISubscriptionRateChange: IServerChange, IUniqueKey
    {
        [OneWay]
        void SubscriptionRateValidChanged(object sender);
        [OneWay]
        void SubscriptionRateChanged(object sender);
    }
}
