/*
 * Relays two logger subscription notices, changed and updated, through separate events that carry
 * the sender.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Logger;
using System;

using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class LoggerSubscriptionRouter : SingletonRefObject, ILoggerSubscriptionChange, IServerChange, IUniqueKey
    {
        public void LogSubscriptionChanged(object sender)
        {
            LogSubscriptionChange?.Invoke(sender);
        }

        public void LogSubscriptionUpdated(object sender)
        {
            LogSubscriptionUpdate?.Invoke(sender);
        }

        public event Void_Object LogSubscriptionChange;

        public event Void_Object LogSubscriptionUpdate;

        /// <summary>
        /// A new GUID string per instance, fixed for its lifetime. This router has no ClientName.
        /// </summary>
        public string UniqueKey { get; } = Guid.NewGuid().ToString();
    }
}
