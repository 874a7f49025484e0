/*
 * Relays partition name and partition list change notifications: calling PartitionNameChange or
 * PartitionListChange raises the matching event with the caller's sender, and does nothing when no
 * handler is attached.
 */
using System;

using Fenreria.Interfaces.Events;
using Fenreria.Result.UI.Interfaces;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.UI.Routers
{
    internal class ResultWindowManagerChangeRouter : IResultWindowManagerChange, IServerChange, IUniqueKey
    {
        public event Void_Object PartitionNameChanged;
        public event Void_Object PartitionListChanged;

        public void PartitionNameChange(object sender)
        {
            if (PartitionNameChanged != null) { PartitionNameChanged(sender); }
        }

        
        public void PartitionListChange(object sender)
        {
            if (PartitionListChanged != null) { PartitionListChanged(sender); }
        }

        public String UniqueKey
        {
            get
            {
                return this._uniqueKey;
            }
        }
        /// <summary>
        /// Set once per instance from a new GUID, so each router instance reports its own key.
        /// </summary>
        private String _uniqueKey = Guid.NewGuid().ToString();
    }
}
