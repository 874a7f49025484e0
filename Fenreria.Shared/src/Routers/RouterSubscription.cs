using System;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Extensions;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Automatically registers/unregisters the provided router on construction and destruction respectively.
    /// </summary>
    /// <typeparam name="TRouter">Router type.</typeparam>
    public sealed class RouterSubscription<TRouter> : DisposableBase where TRouter : IServerChange
    {
        /// <summary>
        /// Kept so that Refresh and Dispose reach the same server the router was registered with.
        /// </summary>
        private readonly ISupportServerChange _server;

        internal RouterSubscription(ISupportServerChange server, Func<TRouter> routerCreator)
        {
            // The creator is checked before the server so a null creator is reported first, even
            // when both arguments are null.
            if (routerCreator == null) throw new ArgumentNullException(nameof(routerCreator));

            _server = server ?? throw new ArgumentNullException(nameof(server));
            // The router is created only after the server has passed its null check, so a bad
            // server never leads to a router being built.
            Router = routerCreator();
            // Registration happens inside the constructor, so the router is live as soon as this
            // object exists and stays registered until disposal.
            server.AddCallback(Router);
        }

        /// <summary>
        /// Router protected by this instance.
        /// </summary>
        public TRouter Router { get; }

        /// <summary>
        /// Triggers a refresh callback.
        /// </summary>
        public void Refresh() => _server.EventRefresh(Router);

        #region DisposableBase

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The base class runs first, and only then is the router unregistered.
            base.Dispose(disposing);

            // Unregistering is done only on an explicit Dispose, not on the finalizer path.
            if (disposing)
            {
                // The Safe variant of the removal is used on the way out of the subscription.
                _server.RemoveCallbackSafe(Router);
            }
        }

        #endregion
    }
}
