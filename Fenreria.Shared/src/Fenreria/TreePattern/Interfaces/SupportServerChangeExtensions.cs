/*
 * Creates a router and lets the caller configure it and register cleanup items. It then adds the
 * router as a server callback and, if asked, triggers a refresh. The returned disposable both
 * removes the callback and disposes the caller's items.
 */
using System;
using System.Reactive.Disposables;
using Fenreria.Shared.Routers;

namespace Fenreria.TreePattern.Interfaces
{
  public static class SupportServerChangeExtensions
  {
    public static IDisposable AttachRouter<TRouter>(this ISupportServerChange serverChange, Action<TRouter, CompositeDisposable> configureRouter, bool refresh = true)
      where TRouter : IServerChange, new()
    {
      if (serverChange == null)
      {
        throw new ArgumentNullException(nameof(serverChange));
      }
      if (configureRouter == null)
      {
        throw new ArgumentNullException(nameof(configureRouter));
      }

      var disposables = new CompositeDisposable();

      var router = new TRouter();
      // Configuration runs before AddCallback, so handlers are attached before the router can
      // receive any event.
      configureRouter(router, disposables);
      serverChange.AddCallback(router);
      disposables.Add(Disposable.Create(() => serverChange.RemoveCallbackSafe(router)));
      if (refresh)
      {
        // Refreshes only after registration, so the router is already a callback when current
        // values are pushed to it.
        serverChange.EventRefresh(router);
      }

      return disposables;
    }
  }
}
