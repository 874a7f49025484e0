namespace Fenreria.Shared
{
    using System;

    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.Events;

    /// <summary>
    /// Router for Ultracal state changes. A router is needed to allow this change data
    /// to be routed to other clients / servers.
    /// </summary>
    public class UltracalRouter : TreePattern.SingletonRefObject, IUltracalChange
    {
        public event Void_Object UltracalFailure;
        public event Void_Object StatusChanged;
        public event Void_Object FiveFrames;

        public void UltracalFailed(object sender)
        {
            if (UltracalFailure != null)
            {
                this.UltracalFailure(sender);
            }
        }

        public void StatusChange(object sender)
        {
            if (StatusChanged != null)
            {
                this.StatusChanged(sender);
            }
        }

        public void FiveFramesAveraged(object sender)
        {
            if (FiveFrames != null)
            {
                this.FiveFrames(sender);
            }
        }

        #region IRouterChange Members

        /// <summary>
        /// Returns the GUID set by the field initializer, which runs before any constructor body.
        /// </summary>
        public string UniqueKey => _uniqueKey;

        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        #endregion
    }
}
