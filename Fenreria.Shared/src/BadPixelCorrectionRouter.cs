/*
 * Forwards bad-pixel correction notices (list current, on/off and lock) to subscribers, one event
 * per notice, passing the sender through unchanged. The client name and key are fixed at
 * construction and never change.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class BadPixelCorrectionRouter : SingletonRefObject, IBadPixelCorrectionChange, IServerChange, IUniqueKey, IRouterChange
    {
        private readonly string _clientName;
        private readonly string _uniqueKey;

        /// <summary>
        /// Each instance gets its own GUID key, and the name is kept as given.
        /// </summary>
        public BadPixelCorrectionRouter(string name)
        {
            _clientName = name;
            _uniqueKey = Guid.NewGuid().ToString();
        }

        public void BadPixelListIsCurrent(object sender)
        {
            // Raised synchronously. With no subscribers the notice is lost, not queued.
            BadPixelListCurrent?.Invoke(sender);
        }

        public event Void_Object BadPixelListCurrent;

        public void OnOffChanged(object sender)
        {
            OnOffChange?.Invoke(sender);
        }

        public event Void_Object OnOffChange;

        public string UniqueKey => _uniqueKey;
        public string ClientName => _clientName;

        public void LockChanged(object sender)
        {
            LockChange?.Invoke(sender);
        }

        public event Void_Object LockChange;
    }
}
