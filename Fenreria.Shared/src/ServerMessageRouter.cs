/*
 * Relays server messages to subscribers. MessageChanged raises MessageChange synchronously with
 * the given sender, and the router also reports the client name it was built with.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using IServerChange = Fenreria.TreePattern.Interfaces.IServerChange;

namespace Fenreria.Shared
{
    public class ServerMessageRouter :
        SingletonRefObject,
        IServerMessageChange,
        IServerChange,
        IRouterChange
    {
        /// <summary>
        /// Set by the field initializer, so it is in place before the constructor body stores the
        /// name; the name plays no part in it.
        /// </summary>
        private readonly string _callbackKey = Guid.NewGuid().ToString();
        private readonly string _clientName;

        public event Void_Object MessageChange;

        public ServerMessageRouter(string name)
        {
            _clientName = name;
        }

        public void MessageChanged(object sender)
        {
            if (MessageChange != null)
            {
                MessageChange(sender);
            }
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;
    }
}
