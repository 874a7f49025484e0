/*
 * Relays changes in a partition's result count: NumResultsChanged raises NumResultsChange with the
 * sender and does nothing when no handler is attached. UniqueKey is a Guid string fixed per
 * instance.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.ResultEngine
{
    public class PartitionDeltaChangeRouter : IPartitionDeltaChange
    {
        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        #region IPartitionDeltaChange
        /// <inheritdoc />
        public event Void_Object NumResultsChange;

        /// <inheritdoc />
        public void NumResultsChanged(object sender)
        {
            if (NumResultsChange != null)
                NumResultsChange(sender);
        }
        #endregion //IPartitionDeltaChange

        #region ISource
        /// <inheritdoc />
        public string UniqueKey
        {
            get
            {
                return _uniqueKey;
            }
        }
        #endregion
    }
}
