using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <summary>
    /// Relays aperture changes: dimensions, shape and enabled state each map to one method that
    /// raises the matching event with the sender when a handler is attached.
    /// </summary>
    public class ApertureChangeRouter : IApertureChange
    {
        #region Private fields

        /// <summary>
        /// Backs UniqueKey despite its name; one Guid string per router, readonly, so the key never
        /// changes after construction.
        /// </summary>
        private readonly string _callbackKey = Guid.NewGuid().ToString();

        #endregion //Private fields


        #region IApertureChange

        /// <inheritdoc />
        public event Void_Object DimensionsChange;

        /// <inheritdoc />
        public event Void_Object ShapeChange;

        /// <inheritdoc />
        public event Void_Object IsEnabledChange;

        /// <inheritdoc />
        public void DimensionsChanged(object sender)
        {
            if (DimensionsChange != null)
                DimensionsChange(sender);
        }

        /// <inheritdoc />
        public void ShapeChanged(object sender)
        {
            if (ShapeChange != null)
                ShapeChange(sender);
        }

        /// <inheritdoc />
        public void IsEnabledChanged(object sender)
        {
            // With no subscriber the notice is dropped, as in the two methods above.
            if (IsEnabledChange != null)
                IsEnabledChange(sender);
        }

        #endregion //IApertureChange


        #region IStringKey

        /// <inheritdoc />
        public string UniqueKey
        {
            get { return _callbackKey; }
        }

        #endregion //IStringKey
    }
}
