/*
 * Relays software trigger setting changes to subscribers: SWTriggerEnabledChanged and
 * SWTriggerRateChanged each raise their own event with the caller's sender object. The constructor
 * fixes the client name and a GUID key for each instance, and the router-change members return
 * both unchanged.
 */
namespace Fenreria.Shared
{
    using System;

    using Fenreria.Interfaces.Events;
    using Fenreria.Interfaces.RawDataSource.Config;

    public class SWTriggerRouter : TreePattern.SingletonRefObject, ISWTriggerChange
    {
        #region member data

        private readonly string _callbackKey;

        // Keep track of the client name, this will allow us to prevent updates from going
        // back to the client who initiated them.
        private readonly string _clientname;

        #endregion

        #region Events

        public event Void_Object SWTriggerEnabledChange;
        public event Void_Object SWTriggerRateChange;

        #endregion

        #region Construction

        public SWTriggerRouter(string name)
        {
            _clientname = name;
            // Generated once here, so UniqueKey returns this same string for the life of the
            // router.
            _callbackKey = Guid.NewGuid().ToString();
        }

        #endregion

        public void SWTriggerEnabledChanged(object sender)
        {
            // With no handlers attached the event is null, so the notification is simply dropped.
            if (this.SWTriggerEnabledChange != null)
            {
                this.SWTriggerEnabledChange(sender);
            }
        }

        public void SWTriggerRateChanged(object sender)
        {
            if (this.SWTriggerRateChange != null)
            {
                this.SWTriggerRateChange(sender);
            }
        }

        #region IRouterChange Members

        public string UniqueKey => _callbackKey;

        public string ClientName => _clientname;

        #endregion
    }
}
