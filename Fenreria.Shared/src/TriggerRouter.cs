/*
 * Relays trigger input, output and type changes: each Changed method raises the matching event
 * with the sender it receives, and does nothing when no handler is attached. The constructor sets
 * a client name and a GUID key, and the router-change members return them; the name is not
 * checked, so a null name passes through as it is.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;

namespace Fenreria.Shared
{
    using System;

    public class TriggerRouter : TreePattern.SingletonRefObject, ITriggerChange
    {
        #region member data

        public string _callbackKey;

        // Keep track of the client name, this will allow us to prevent updates from going
        // back to the client who initiated them.
        private readonly string _clientName;

        #endregion

        #region Events

        public event Void_Object TriggerInChange;
        public event Void_Object TriggerOutChange;
        public event Void_Object TriggerTypeChange;

        #endregion

        #region Construction

        public TriggerRouter(string name)
        {
            _clientName = name;
            // A new GUID for each instance keeps UniqueKey distinct between routers that share a
            // client name.
            _callbackKey = Guid.NewGuid().ToString();
        }

        #endregion

        public void TriggerInChanged(object sender)
        {
            if (this.TriggerInChange != null)
            {
                this.TriggerInChange(sender);
            }
        }

        public void TriggerOutChanged(object sender)
        {
            if (this.TriggerOutChange != null)
            {
                this.TriggerOutChange(sender);
            }
        }

        public void TriggerTypeChanged(object sender)
        {
            if (this.TriggerTypeChange != null)
            {
                this.TriggerTypeChange(sender);
            }
        }

        #region IRouterChange Members

        public string UniqueKey => _callbackKey;

        public string ClientName => _clientName;

        #endregion
    }
}
