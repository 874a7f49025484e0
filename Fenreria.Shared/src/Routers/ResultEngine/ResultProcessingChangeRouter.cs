/*
 * Relays the start and end of result processing. ProcessingStarted raises ProcessingStart and
 * ProcessingFinished raises ProcessingFinish, each with the sender. The router does not check
 * order, so a finish can be raised with no start before it.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.ResultEngine
{
    public class ResultProcessingChangeRouter : IResultProcessingChange
    {
        #region Private fields

        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        #endregion

        #region IResultProcessingChange

        /// <summary>
        /// These two events are declared without doc comments, unlike the methods' inheritdoc
        /// markers.
        /// </summary>
        public event Void_Object ProcessingFinish;
        public event Void_Object ProcessingStart;

        public void ProcessingFinished(object sender)
        {
            ProcessingFinish?.Invoke(sender);
        }

        public void ProcessingStarted(object sender)
        {
            ProcessingStart?.Invoke(sender);
        }

        #endregion //IResultProcessingChange


        #region IStringKey

        /// <inheritdoc />
        public string UniqueKey
        {
            get { return _uniqueKey; }
        }

        #endregion //IStringKey
    }
}
