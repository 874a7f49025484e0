/*
 * Relays lens notices to subscribers: which lens is set and whether it is enabled, each through
 * its own event. The router holds a client name and a per-instance GUID key.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class LensRouter : SingletonRefObject, ILensChange, IServerChange, IUniqueKey, IRouterChange
    {
        private readonly string _callbackKey;
        private readonly string _clientName;

        public LensRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void LensChanged(object sender)
        {
            LensChange?.Invoke(sender);
        }

        public void EnabledChanged(object sender)
        {
            // This is kept apart from LensChange, so a subscriber to the lens itself is not called
            // when only the enabled state changes.
            EnabledChange?.Invoke(sender);
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;

        public event Void_Object LensChange;
        public event Void_Object EnabledChange;
    }
}
