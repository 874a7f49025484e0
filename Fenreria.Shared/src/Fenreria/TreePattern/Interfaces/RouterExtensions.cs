/*
 * Creates a RouterSubscription for a server. The router is built either with its parameterless
 * constructor or with a supplied factory delegate, for router types that need constructor
 * arguments.
 */
using System;
using Fenreria.Shared.Routers;

namespace Fenreria.TreePattern.Interfaces
{
  public static class RouterExtensions
  {
    public static RouterSubscription<TRouter> GetRouterSubscription<TRouter>(this ISupportServerChange server)
        where TRouter : IServerChange, new()
    {
      return new RouterSubscription<TRouter>(server, () => new TRouter());
    }

    public static RouterSubscription<TRouter> GetRouterSubscription<TRouter>(this ISupportServerChange server, Func<TRouter> routerCreator)
      where TRouter : IServerChange
    {
      return new RouterSubscription<TRouter>(server, routerCreator);
    }
  }
}
