using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;

namespace Fenreria.Shared
{
    /// <summary>
    /// A router to handle changes done to the settings of ISWCorrection interface member. A router is needed
    /// to allow this change data to be routed to other clients / servers as well as the local client.
    /// </summary>
    public class SWCorrectionChangeRouter : TreePattern.SingletonRefObject, ISWCorrectionChange
    {
        /// <summary>
        /// The name is stored as given and never checked, so a null or empty client name passes
        /// through unchanged.
        /// </summary>
        private readonly string _clientName;
        private readonly string _uniqueKey;

        public event Void_Object DataChange;
        public event Void_Object SWCorrectionChange;
        public event Void_Object SWModeChange;
        public event Void_Object CreationFailure;
        public event Void_Object ReadFailure;

        public SWCorrectionChangeRouter(string clientName)
        {
            _clientName = clientName;
            // A fresh GUID per instance gives each router its own key, so two routers for the same
            // client still stay apart.
            _uniqueKey = System.Guid.NewGuid().ToString();
        }

        public void DataChanged(object sender)
        {
            // The null test covers the case with no subscribers, where raising the event would
            // throw a NullReferenceException.
            if (DataChange != null)
            {
                // Handlers run on the caller's thread and in subscription order; an exception from
                // one stops the rest.
                DataChange(sender);
            }
        }

        public void SWCorrectionChanged(object sender)
        {
            if (SWCorrectionChange != null)
            {
                SWCorrectionChange(sender);
            }
        }

        public void SWModeChanged(object sender)
        {
            if (SWModeChange != null)
            {
                SWModeChange(sender);
            }
        }

        public void TableCreationFailed(object sender)
        {
            if (CreationFailure != null)
            {
                CreationFailure(sender);
            }
        }

        public void FileReadFailed(object sender)
        {
            if (ReadFailure != null)
            {
                ReadFailure(sender);
            }
        }

        #region IRouterChange Members

        /// <summary>
        /// The key is fixed at construction and never changes for the life of the router.
        /// </summary>
        public string UniqueKey => _uniqueKey;

        public string ClientName => _clientName;

        #endregion
    }
}
