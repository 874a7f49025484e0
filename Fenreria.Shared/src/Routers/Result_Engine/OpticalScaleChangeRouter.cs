/*
 * Relays optical scale changes: EnableChanged and ScaleValueChanged raise EnableChange and
 * ScaleValueChange with the sender when handlers exist.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.Result_Engine
{
    /// <inheritdoc />
    public class OpticalScaleChangeRouter : IOpticalScaleChange
    {
        #region Private fields

        /// <summary>
        /// Backs UniqueKey; one Guid string per router, set once and never reassigned.
        /// </summary>
        private readonly string _callbackKey = Guid.NewGuid().ToString();

        #endregion //Private fields


        #region IOpticalScaleChange

        /// <inheritdoc />
        public event Void_Object EnableChange;

        /// <inheritdoc />
        public event Void_Object ScaleValueChange;

        /// <inheritdoc />
        public void EnableChanged(object sender)
        {
            if (EnableChange != null)
                EnableChange(sender);
        }

        /// <inheritdoc />
        public void ScaleValueChanged(object sender)
        {
            // A scale value change with no subscriber is dropped, not stored.
            if (ScaleValueChange != null)
                ScaleValueChange(sender);
        }

        #endregion //IOpticalScaleChange


        #region IStringKey

        /// <inheritdoc />
        public string UniqueKey
        {
            get { return _callbackKey; }
        }

        #endregion //IStringKey
    }
}
