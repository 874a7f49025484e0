/*
 * Relays the data-driven aperture's enable change: EnableChanged raises EnableChange with the
 * sender, or does nothing when no handler is attached.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.Result_Engine
{
    public class DataDrivenApertureChangeRouter : IDataDrivenApertureChange
    {
        #region IDataDrivenApertureChange

        /// <inheritdoc />
        public event Void_Object EnableChange;

        /// <inheritdoc />
        public void EnableChanged(object sender)
        {
            EnableChange?.Invoke(sender);
        }
        #endregion //IDataDrivenApertureChange

        #region IStringKey

        /// <inheritdoc />
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #endregion //IStringKey
    }
}
