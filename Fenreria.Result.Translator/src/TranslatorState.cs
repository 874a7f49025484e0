/*
 * Holds the persisted unit settings the translators share and broadcasts their changes. Each of
 * the four change events from PersistedTranslationSettings is forwarded to every registered
 * ITranslatorStateChange listener. EventRefresh replays all four to one listener so it can
 * initialize. Translators register routers here in their constructors and read the units back
 * through ITranslatorState.
 */
#region using

using EvsaLix.Results.Translation;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

#endregion

namespace Fenreria.Result.Translator
{
    public class TranslatorState : PersistedTranslationSettings, ITranslatorState
    {

        #region private

        private readonly ServerChangeCollection<ITranslatorStateChange> _callbacks = new ServerChangeCollection<ITranslatorStateChange>();

        #endregion

        #region Constructors

        public TranslatorState()
        {
            // Each lambda passes this, so handlers read the new value through ITranslatorState;
            // PowerUnits has no forwarded event here.
            BeamWidthsUnitsChanged += (sender, args) => _callbacks.CallAll(cb=>cb.BeamWidthUnitsChanged(this));
            DistanceUnitsChanged += (sender, args) => _callbacks.CallAll(cb => cb.DistanceUnitsChanged(this));
            DivergenceAngleUnitsChanged += (sender, args) => _callbacks.CallAll(cb => cb.DivergenceAngleUnitsChanged(this));
            PowerEnergyQuantifierChanged += (sender, args) => _callbacks.CallAll(cb => cb.PowerEnergyQuantifierChanged(this));
        }

        #endregion

        #region ISupportServerChange

        public bool AddCallback(IServerChange callback)
        {
            // Only ITranslatorStateChange listeners can be notified by this collection.
            var cb = callback as ITranslatorStateChange;
            return _callbacks.AddCallback(cb);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            var cb = callback as ITranslatorStateChange;
            return _callbacks.RemoveCallback(cb);
        }

        public void EventRefresh(IServerChange callback)
        {
            // Fixed order: quantifier, beam width, divergence, then distance, so a listener that
            // depends on several sees them in that sequence.
            var cb = callback as ITranslatorStateChange;
            if (cb != null)
            {
                cb.PowerEnergyQuantifierChanged(this);
                cb.BeamWidthUnitsChanged(this);
                cb.DivergenceAngleUnitsChanged(this);
                cb.DistanceUnitsChanged(this);
            }
        }

        #endregion

        #region ITranslatorState

        /// <summary>
        /// Explicit interface members forward to the base properties, so reads and writes through
        /// ITranslatorState reach the persisted settings.
        /// </summary>
        EnergyUnitQuantifier ITranslatorState.PowerEnergyQuantifier { get => PowerEnergyQuantifier; set => PowerEnergyQuantifier = value; }

        LengthUnits ITranslatorState.BeamWidthUnits { get => BeamWidthUnits; set => BeamWidthUnits = value; }

        AngleUnits ITranslatorState.DivergenceAngleUnits { get => DivergenceAngleUnits; set => DivergenceAngleUnits = value; }

        LengthUnits ITranslatorState.DistanceUnits { get => DistanceUnits; set => DistanceUnits = value; }

        PowerUnits ITranslatorState.PowerUnits { get => PowerUnits; set => PowerUnits = value; }

        #endregion

    }

}
