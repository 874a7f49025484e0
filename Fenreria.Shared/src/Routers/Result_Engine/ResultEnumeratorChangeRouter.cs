/*
 * Relays display-name changes of a result enumerator. OnDisplayNamesChanged takes a sender but
 * raises the argument-less DisplayNamesChange, so handlers are told only that names changed.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.Result_Engine
{
    public class ResultEnumeratorChangeRouter : IOnEnumeratorChange
    {
        #region Private fields

        private readonly string _callbackKey = Guid.NewGuid().ToString();

        #endregion //Private fields


        #region IOnEnumeratorChange
        public event Void_Void DisplayNamesChange;

        /// <inheritdoc />
        public void OnDisplayNamesChanged(object sender)
        {
            // The sender is discarded here.
            if (DisplayNamesChange != null)
                DisplayNamesChange();
        }

        #endregion

        #region IStringKey

        /// <inheritdoc />
        public string UniqueKey
        {
            get { return _callbackKey; }
        }

        #endregion //IStringKey
    }
}
