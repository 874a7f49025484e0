/*
 * Relays unplug notifications: UnplugArrived raises UnplugArrivedEvent with the given sender, but
 * only when a handler is attached. Unlike the routers built with a client name, this one takes no
 * constructor arguments and exposes only a GUID for each instance as its UniqueKey.
 */
namespace Fenreria.Shared
{
    using System;

    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.PowerMeter;
    using Fenreria.TreePattern.Interfaces;

    public class UnplugArrivedRouter : TreePattern.SingletonRefObject, IUnplugArrived
    {
        #region member data

        private readonly string _callbackKey;

        #endregion

        #region Events

        public event Void_Object UnplugArrivedEvent;

        #endregion

        #region Construction

        public UnplugArrivedRouter()
        {
            // Each router instance gets its own key string.
            _callbackKey = Guid.NewGuid().ToString();
        }

        #endregion

        public void UnplugArrived(object sender)
        {
            if (this.UnplugArrivedEvent != null)
            {
                this.UnplugArrivedEvent(sender);
            }
        }

        #region IRouterChange Members

        public string UniqueKey => _callbackKey;

        #endregion
    }
}
