/*
 * Relays two subscription-rate notifications, one for whether the rate is valid and one for the
 * rate itself. Each is raised only by its own method, with the caller's sender.
 */
using System;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class SubscriptionRateRouter :
         SingletonRefObject,
        ISubscriptionRateChange,
        IServerChange
    {
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        public string UniqueKey => _uniqueKey;

        public event Void_Object SubscriptionRateValidChange;
        public void SubscriptionRateValidChanged(object sender)
        {
            if (SubscriptionRateValidChange != null)
            {
                SubscriptionRateValidChange(sender);
            }
        }

        public event Void_Object SubscriptionRateChange;
        /// <summary>
        /// Does not raise SubscriptionRateValidChange, so a caller whose change also affects
        /// validity must call both methods.
        /// </summary>
        public void SubscriptionRateChanged(object sender)
        {
            if (SubscriptionRateChange != null)
            {
                SubscriptionRateChange(sender);
            }
        }
    }
}
