/*
 * Relays changes to the translated results list: TranslatedResultsListChanged raises
 * TranslatedResultsListChange with the sender when a handler is attached.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers
{
    /// <inheritdoc />
    public class TranslatedResultListRouter : ITranslatedResultsListChange
    {
        /// <summary>
        /// Backs UniqueKey; a Guid string fixed per instance.
        /// </summary>
        private readonly string _callbackKey = Guid.NewGuid().ToString();

        #region ITranslatedResultsListChange

        /// <inheritdoc />
        public event Void_Object TranslatedResultsListChange;

        /// <inheritdoc />
        public void TranslatedResultsListChanged(object sender)
        {
            if (TranslatedResultsListChange != null)
                TranslatedResultsListChange(sender);
        }

        #endregion //ITranslatedResultsListChange


        #region IStringKey

        /// <inheritdoc />
        public string UniqueKey
        {
            get { return _callbackKey; }
        }

        #endregion //IStringKey


    }
}
