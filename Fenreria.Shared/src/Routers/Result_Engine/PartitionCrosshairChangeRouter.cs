/*
 * Relays partition crosshair changes: PartitionCrosshairChanged raises PartitionCrosshairChange
 * with the sender, or does nothing when no handler is attached.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <inheritdoc />
    public class PartitionCrosshairChangeRouter : IPartitionCrosshairChange
    {
        #region Implementation of IPartitionCrosshairChange

        /// <inheritdoc />
        public event Void_Object PartitionCrosshairChange;

        /// <inheritdoc />
        public void PartitionCrosshairChanged(object sender)
        {
            PartitionCrosshairChange?.Invoke(sender);
        }

        #endregion

        #region Implementation of ISendStringKey

        /// <inheritdoc />
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #endregion
    }
}
