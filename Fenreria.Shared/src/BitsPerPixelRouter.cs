/*
 * Relays two kinds of bit-depth notice to subscribers: a change of the current bits per pixel and
 * a change of the supported set. Each notice raises its own event synchronously with the caller's
 * sender.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using System;

namespace Fenreria.Shared
{
    public class BitsPerPixelRouter : SingletonRefObject, IBitsPerPixelChange, IServerChange, IUniqueKey, IRouterChange
    {
        private readonly string _callbackKey;
        private readonly string _clientName;

        public BitsPerPixelRouter(string name)
        {
            _clientName = name;
            _callbackKey = Guid.NewGuid().ToString();
        }

        public void BitsPerPixelChanged(object sender)
        {
            BitsPerPixelChange?.Invoke(sender);
        }

        public void SupportedBitsPerPixelChanged(object sender)
        {
            // This is separate from BitsPerPixelChange, so a subscriber to one event is not called
            // when the other is raised.
            SupportedBitsPerPixelChange?.Invoke(sender);
        }

        public string UniqueKey => _callbackKey;
        public string ClientName => _clientName;

        public event Void_Object BitsPerPixelChange;
        public event Void_Object SupportedBitsPerPixelChange;
    }
}
