/*
 * Relays translator state changes for the power/energy quantifier and for beam width, divergence
 * angle and distance units. Each method raises the matching event with the sender, and does
 * nothing when no handler is attached. Apart from the events, the router keeps only a per-instance
 * UniqueKey.
 */
using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Router for <see cref="ITranslatorStateChange"/> events.
    /// </summary>
    public class TranslatorStateRouter : ITranslatorStateChange
    {
        /// <summary>
        /// Set once from a new Guid and returned unchanged by UniqueKey.
        /// </summary>
        private readonly string _uniqueKey = Guid.NewGuid().ToString();

        #region Implementation of ITranslatorStateChange

        /// <inheritdoc />
        public event Void_Object PowerEnergyQuantifierChange;

        /// <inheritdoc />
        public event Void_Object BeamWidthUnitsChange;

        /// <inheritdoc />
        public event Void_Object DivergenceAngleUnitsChange;

        /// <inheritdoc />
        public event Void_Object DistanceUnitsChange;

        /// <inheritdoc />
        public void PowerEnergyQuantifierChanged(object sender)
        {
            if (PowerEnergyQuantifierChange != null) PowerEnergyQuantifierChange(sender);
        }

        /// <inheritdoc />
        public void BeamWidthUnitsChanged(object sender)
        {
            if (BeamWidthUnitsChange != null) BeamWidthUnitsChange(sender);
        }

        /// <inheritdoc />
        public void DistanceUnitsChanged(object sender)
        {
            // Distance and divergence units have separate events, so a handler on one is not
            // called for the other.
            if (DistanceUnitsChange != null) DistanceUnitsChange(sender);
        }

        /// <inheritdoc />
        public void DivergenceAngleUnitsChanged(object sender)
        {
            if (DivergenceAngleUnitsChange != null) DivergenceAngleUnitsChange(sender);
        }

        #endregion

        /// <inheritdoc />
        public string UniqueKey
        {
            get { return _uniqueKey; }
        }
    }
}
