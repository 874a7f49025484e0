/*
 * Routes programmable calculation notices to subscribers. Eleven settings methods each raise a
 * Void_Object event carrying the sender. The positional-stability and distribution calls raise
 * events whose names differ from the methods': SettingsDistributed raises SettingsDistribute,
 * ResetCalled raises PositionalStabilityReset, SaveCalled raises PositionalStabilitySaveMap, and
 * LoadCalled raises PositionalStabilityLoadMap. Reset, save and distribute use Void_Void events
 * and so pass no sender. Every method skips the call when no handler is attached, and the router
 * keeps no state except its per-instance UniqueKey.
 */
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using System;

namespace Fenreria.Shared.Routers.ResultEngine
{
    /// <summary>
    /// Router for <see cref="IProgrammableCalculationChange"/> events.
    /// </summary>
    public class ProgrammableCalculationChangeRouter : IProgrammableCalculationChange
    {
        #region Implementation of IProgrammableCalculationChange
        /// <inheritdoc />
        public event Void_Object BeamWidthBasisSettingsChange;
        /// <inheritdoc />
        public event Void_Object SmallestApertureSettingsChange;
        /// <inheritdoc />
        public event Void_Object KnifeEdgeSettingsChange;
        /// <inheritdoc />
        public event Void_Object MovingSlitSettingsChange;
        /// <inheritdoc />
        public event Void_Object PercentPeakSettingsChange;
        /// <inheritdoc />
        public event Void_Object PercentTotalSettingsChange;
        /// <inheritdoc />
        public event Void_Object PulseWidthSettingsChange;
        /// <inheritdoc />
        public event Void_Object PulseRateSettingsChange;
        /// <inheritdoc />
        public event Void_Object EfficiencySettingsChange;
        /// <inheritdoc />
        public event Void_Object OpticalScaleSettingsChange;
        /// <inheritdoc />
        public event Void_Void PositionalStabilityReset;
        /// <inheritdoc />
        public event Void_Object PositionalStabilitySettingsChange;
        /// <inheritdoc />
        public event Void_Void PositionalStabilitySaveMap;
        /// <inheritdoc />
        public event Void_Object PositionalStabilityLoadMap;
        /// <inheritdoc />
        public event Void_Void SettingsDistribute;

        /// <inheritdoc />
        public void CalibrationOffsetSettingsChanged(object sender)
        {
            // CalibrationOffsetSettingsChange is declared at the bottom of the class; it behaves
            // like the other settings events.
            CalibrationOffsetSettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void BeamWidthBasisSettingsChanged(object sender)
        {
            BeamWidthBasisSettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void SmallestApertureSettingsChanged(object sender)
        {
            SmallestApertureSettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void KnifeEdgeSettingsChanged(object sender)
        {
            KnifeEdgeSettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void MovingSlitSettingsChanged(object sender)
        {
            MovingSlitSettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void PercentPeakSettingsChanged(object sender)
        {
            PercentPeakSettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void PercentTotalSettingsChanged(object sender)
        {
            PercentTotalSettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void PulseRateSettingsChanged(object sender)
        {
            // PulseRate and PulseWidth appear here in the reverse order of their event
            // declarations, which has no effect on behavior.
            PulseRateSettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void PulseWidthSettingsChanged(object sender)
        {
            PulseWidthSettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void EfficiencySettingsChanged(object sender)
        {
            EfficiencySettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void OpticalScaleSettingsChanged(object sender)
        {
            OpticalScaleSettingsChange?.Invoke(sender);
        }
        /// <inheritdoc />
        public void SettingsDistributed()
        {
            // SettingsDistribute is a Void_Void event, so handlers learn only that distribution
            // happened, not which object caused it.
            SettingsDistribute?.Invoke();
        }

        /// <inheritdoc />
        public void PositionalStabilitySettingsChanged(object sender)
        {
            PositionalStabilitySettingsChange?.Invoke(sender);
        }

        /// <inheritdoc />
        public void PositionalStabilityResetCalled()
        {
            // Raises the reset event without a sender; a handler needing the source must obtain it
            // some other way.
            PositionalStabilityReset?.Invoke();
        }

        /// <inheritdoc />
        public void PositionalStabilitySaveCalled()
        {
            // The method is named SaveCalled but raises PositionalStabilitySaveMap, again with no
            // arguments.
            PositionalStabilitySaveMap?.Invoke();
        }

        /// <inheritdoc />
        public void PositionalStabilityLoadCalled(object sender)
        {
            // Unlike reset and save, loading forwards the sender, because
            // PositionalStabilityLoadMap is a Void_Object event.
            PositionalStabilityLoadMap?.Invoke(sender);
        }

        #endregion

        #region Implementation of ISendStringKey

        /// <inheritdoc />
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #endregion

        /// <inheritdoc />
        public event Void_Object CalibrationOffsetSettingsChange;
    }
}
