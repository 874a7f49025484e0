/*
 * Relays smear-correction enabled and supported flags, wrapping each bool in a new
 * ServerChangeEventArgs<bool> and passing it along with the sender.
 */
using System;
using Fenreria.Interfaces;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared
{
    public class SmearCorrectionRouter :
        SingletonRefObject,
        ISmearCorrectionChange
    {
        public void NotifyEnabled(object sender, bool enabled)
        {
            // With ?.Invoke, the arguments are evaluated only when a handler exists, so no args
            // object is created when nobody is subscribed.
            EnabledChanged?.Invoke(sender, new ServerChangeEventArgs<bool>(enabled));
        }

        public void NotifySupported(object sender, bool supported)
        {
            IsSupportedChanged?.Invoke(sender, new ServerChangeEventArgs<bool>(supported));
        }

        public event ServerChangeEventHandler<bool> EnabledChanged;
        public event ServerChangeEventHandler<bool> IsSupportedChanged;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();
    }
}
