/*
 * Relays master pass/fail notices for enable, action trigger, TTL pulse, beep and stop. Each
 * method raises one event with the sender, skipping the call when nothing is subscribed. The three
 * IsXEnabledChanged methods raise DoXChange events, not events named after the method.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <summary>
    /// Track changes in the Properties related to the Master Pass/Fail.
    /// </summary>
    public class MasterPassFailChangeRouter : IMasterPassFailChange
    {
        /// <summary>
        /// Fixed per instance and returned by UniqueKey.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        /// <inheritdoc />
        public event Void_Object EnableChange;

        /// <inheritdoc />
        public event Void_Object ActionTriggerChange;

        /// <inheritdoc />
        public event Void_Object DoTTLPulseChange;

        /// <inheritdoc />
        public event Void_Object DoBeepChange;

        /// <inheritdoc />
        public event Void_Object DoStopChange;

        #region Implementation of IMasterPassFailChange

        /// <inheritdoc />
        public void EnableChanged(object sender)
        {
            EnableChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void ActionTriggerChanged(object sender)
        {
            ActionTriggerChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void IsTTLEnabledChanged(object sender)
        {
            // IsTTLEnabledChanged raises DoTTLPulseChange; subscribers attach by the event name,
            // not the method name.
            DoTTLPulseChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void IsBeepEnabledChanged(object sender)
        {
            DoBeepChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void IsStopEnabledChanged(object sender)
        {
            DoStopChange?.Invoke(sender);
        }

        #endregion

        #region Implementation of IStringKey

        /// <inheritdoc />
        public string UniqueKey
        {
            get { return _uniqueKey; }
        }
        #endregion
    }
}
