/*
 * Relays partition format changes: FormatChanged raises FormatChange with the given sender when a
 * handler is attached. UniqueKey returns a Guid string fixed when the router is built.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.ResultEngine
{
    public class PartitionChangeRouter : IPartitionChange
    {
        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        #region IPartitionChange
        /// <inheritdoc />
        public event Void_Object FormatChange;

        /// <inheritdoc />
        public void FormatChanged(object sender)
        {
            if (FormatChange != null)
                FormatChange(sender);
        }
        #endregion //IPartitionChange

        #region ISource
        /// <inheritdoc />
        public string UniqueKey
        {
            get
            {
                // Returns the same string on every read, since the field is readonly and set at
                // construction.
                return _uniqueKey;
            }
        }
        #endregion
    }
}
