/*
 * Relays gamma changes to subscribers through one event, holding the client name and a
 * per-instance GUID key.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class GammaRouter : SingletonRefObject, IGammaChange, IServerChange, IUniqueKey, IRouterChange
    {
        private readonly string _callbackKey;
        private readonly string _clientName;

        public GammaRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void GammaChanged(object sender)
        {
            // Synchronous: the caller waits for every handler, and an exception from one handler
            // stops the rest.
            GammaChange?.Invoke(sender);
        }

        public string UniqueKey => _callbackKey;

        public string ClientName => _clientName;

        public event Void_Object GammaChange;
    }
}
