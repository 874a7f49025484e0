/*
 * Turns on-axis notices into bool events. Each method casts the sender to IIndicateOnAxis and
 * passes only its OnAxis value, so handlers receive the flag, not the sender.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <summary>
    /// Router for 'on axis' events.
    /// </summary>
    public class AxisChangeRouter : IOnAxisChange
    {
        #region Implementation of IOnAxisChange

        /// <inheritdoc />
        public event Void_Bool AxisChange;

        /// <inheritdoc />
        public event Void_Bool AxisChangeDistributed;

        /// <inheritdoc />
        public void OnAxisChanged(object sender)
        {
            // The cast runs only when a handler is attached, since ?.Invoke skips its arguments on
            // null. With handlers, a sender that isn't IIndicateOnAxis throws
            // InvalidCastException, and a null sender throws NullReferenceException.
            AxisChange?.Invoke(((IIndicateOnAxis)sender).OnAxis);
        }

        /// <inheritdoc />
        public void OnAxisChangedDistributed(object sender)
        {
            AxisChangeDistributed?.Invoke(((IIndicateOnAxis)sender).OnAxis);
        }

        #endregion

        #region Implementation of ISendStringKey

        /// <inheritdoc />
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #endregion
    }
}
