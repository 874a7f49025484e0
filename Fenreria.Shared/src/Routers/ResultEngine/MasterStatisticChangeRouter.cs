/*
 * Fans master statistic notices out to subscribers. Eight properties are covered: enable, reset,
 * frame count, capacity, mode, reset-on-start, time and elapsed time. For each one, an XChanged
 * method raises the matching XChange event with the sender it received. The ?.Invoke form reads
 * the delegate once, so the invocation list cannot turn null between the check and the call. Apart
 * from the events, the only state is UniqueKey, a Guid string made per instance.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.ResultEngine
{
    /// <summary>
    /// Router for <see cref="IMasterStatisticChange"/> events.
    /// </summary>
    public class MasterStatisticChangeRouter : IMasterStatisticChange
    {
        #region Implementation of IMasterStatisticChange

        /// <inheritdoc />
        public event Void_Object EnableChange;

        /// <inheritdoc />
        public event Void_Object ResetChange;

        /// <inheritdoc />
        public event Void_Object FrameCountChange;

        /// <inheritdoc />
        public event Void_Object CapacityChange;

        /// <inheritdoc />
        public event Void_Object ModeChange;

        /// <inheritdoc />
        public event Void_Object ResetOnStartChange;

        /// <inheritdoc />
        public event Void_Object TimeChange;

        /// <inheritdoc />
        public event Void_Object ElapsedTimeChange;

        /// <inheritdoc />
        public void EnableChanged(object sender)
        {
            EnableChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void ResetChanged(object sender)
        {
            // Only forwards the notice; resetting the statistic itself is left to whoever handles
            // ResetChange.
            ResetChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void FrameCountChanged(object sender)
        {
            FrameCountChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void CapacityChanged(object sender)
        {
            CapacityChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void ModeChanged(object sender)
        {
            ModeChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void ResetOnStartChanged(object sender)
        {
            ResetOnStartChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void TimeChanged(object sender)
        {
            TimeChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void ElapsedTimeChanged(object sender)
        {
            // ElapsedTimeChange is a separate event from TimeChange, so a handler on one is not
            // called for the other.
            ElapsedTimeChange?.Invoke(sender);
        }

        #endregion

        #region Implementation of ISendStringKey

        /// <inheritdoc />
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #endregion
    }
}
