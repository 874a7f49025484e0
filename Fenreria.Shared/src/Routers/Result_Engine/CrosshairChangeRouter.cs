/*
 * Relays crosshair notices. CrosshairPositionChanged hands the System.Windows.Point location
 * itself to CrosshairPositionChange, while CrosshairTrackingChanged forwards the sender.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;
using System.Windows;

namespace Fenreria.Shared.Routers.Result_Engine
{
    public class CrosshairChangeRouter : ICrosshairChange
    {
        #region Implementation of ICrosshairChange

        /// <inheritdoc />
        public event Void_Point CrosshairPositionChange;

        /// <inheritdoc />
        public event Void_Object CrosshairTrackingChange;

        public void CrosshairPositionChanged(Point location)
        {
            // Point is a struct, so each handler receives its own copy and cannot alter the
            // caller's value.
            CrosshairPositionChange?.Invoke(location);
        }

        public void CrosshairTrackingChanged(object sender)
        {
            CrosshairTrackingChange?.Invoke(sender);
        }

        #endregion

        #region Implementation of ISendStringKey

        /// <inheritdoc />
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #endregion
    }
}
