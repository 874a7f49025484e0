/*
 * Relays notices about the partition set: count, name and active partition. Each method raises its
 * like-named event with the sender when a handler is attached. UniqueKey is a per-instance Guid
 * string.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.Result_Engine
{
    public class PartitionsChangeRouter : IPartitionsChange
    {
        #region IPartitionsChange

        /// <inheritdoc />
        public event Void_Object NumPartitionsChange;

        /// <inheritdoc />
        public event Void_Object PartitionNameChange;

        /// <inheritdoc />
        public event Void_Object ActivePartitionChange;

        /// <inheritdoc />
        public void NumPartitionsChanged(object sender)
        {
            NumPartitionsChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void PartitionNameChanged(object sender)
        {
            PartitionNameChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void ActivePartitionChanged(object sender)
        {
            // Only forwards the notice; which partition became active must be read from the sender
            // or elsewhere.
            ActivePartitionChange?.Invoke(sender);
        }

        #endregion //IPartitionsChange

        #region IStringKey

        /// <inheritdoc />
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #endregion //IStringKey
    }
}
