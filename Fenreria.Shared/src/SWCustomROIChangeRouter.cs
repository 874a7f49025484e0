/*
 * Relays custom ROI change notifications: each of the four public methods raises its matching
 * event and passes the caller's sender object to every subscriber unchanged. The router holds a
 * client name supplied at construction and a key generated for each instance, and both are exposed
 * read-only through the IRouterChange members.
 */
namespace Fenreria.Shared
{
    using System;

    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.Events;

    /// <summary> A router for the custom ROI parameters. </summary>
    public class SWCustomROIChangeRouter : TreePattern.SingletonRefObject, ISWCustomROIChange
    {
        #region member data

        private readonly string _clientName;
        private readonly string _uniqueKey;

        #endregion

        #region Events

        public event Void_Object CustomROIOnChange;
        public event Void_Object CustomROIChange;
        public event Void_Object CustomROICenterXChange;
        public event Void_Object CustomROICenterYChange;

        #endregion

        public SWCustomROIChangeRouter(string clientName)
        {
            _clientName = clientName;
            // A fresh GUID string for each instance, so two routers built with the same client
            // name still report different UniqueKey values.
            _uniqueKey = Guid.NewGuid().ToString();
        }

        public void SWCustomROIOnChanged(object sender)
        {
            // Raising an event that has no subscribers would throw, so the call is skipped when
            // nothing is attached.
            if (this.CustomROIOnChange != null)
            {
                this.CustomROIOnChange(sender);
            }
        }

        public void SWROIChanged(object sender)
        {
            if (this.CustomROIChange != null)
            {
                this.CustomROIChange(sender);
            }
        }

        public void SWROICenterXChanged(object sender)
        {
            if (this.CustomROICenterXChange != null)
            {
                this.CustomROICenterXChange(sender);
            }
        }

        public void SWROICenterYChanged(object sender)
        {
            if (this.CustomROICenterYChange != null)
            {
                this.CustomROICenterYChange(sender);
            }
        }

        #region IRouterChange Members

        public string UniqueKey => _uniqueKey;

        public string ClientName => _clientName;

        #endregion
    }
}
