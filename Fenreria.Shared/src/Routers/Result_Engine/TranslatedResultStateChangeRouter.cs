/*
 * Relays result translator state changes: StateChanged raises StateChange with the sender when a
 * handler is attached. UniqueKey returns a Guid string fixed at construction.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.Result_Engine
{
    public class TranslatedResultStateChangeRouter : IResultTranslatorStateChange
    {
        #region IResultTranslatorStateChange

        public event Void_Object StateChange;

        public void StateChanged(object sender)
        {
            if (StateChange != null)
                StateChange(sender);
        }
        #endregion //IResultTranslatorStateChange

        #region IStringKey
        /// <summary>
        /// Declared beside UniqueKey, which only reads it.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();
        #endregion
        public string UniqueKey
        {
            get
            {
                return _uniqueKey;
            }
        }
    }
}
