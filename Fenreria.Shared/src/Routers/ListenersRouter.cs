/*
 * HandleHasListenersChange passes a listener-presence flag on to subscribers of
 * HasListenersChange, using the caller's sender. The key is a new GUID for each instance.
 */
using System;
using Fenreria.Interfaces;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Shared.Routers
{
    public sealed class ListenersRouter : IListenerChange, IServerChange, IUniqueKey
    {
       public string UniqueKey { get; } = Guid.NewGuid().ToString();

       public void HandleHasListenersChange(object sender, bool hasListeners)
       {
          // The bool is wrapped twice, so a handler reads it from the inner args inside the outer
          // args.
          if (HasListenersChange != null)
             HasListenersChange.Invoke(sender, new ServerChangeEventArgs<ServerChangeEventArgs<bool>>(new ServerChangeEventArgs<bool>(hasListeners)));
       }

		 public event ServerChangeEventHandler<ServerChangeEventArgs<bool>> HasListenersChange;
    }
}
