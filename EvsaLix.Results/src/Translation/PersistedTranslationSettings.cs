/*
 * Saves and restores five unit choices from TranslationSettings: the power/energy quantifier and
 * base, the beam width unit, the distance unit and the divergence angle unit. They are stored in a
 * state dictionary whose keys are the names of the nested TranslatorStateNames members. GetState
 * writes all five keys. SetState reads each key back through its own typed TryApplyValue call.
 */
using EvsaLix.Configuration;

namespace EvsaLix.Results.Translation
{
    public class PersistedTranslationSettings : TranslationSettings
    {
        /// <summary>
        /// Each key is applied with the enum type named in its call, so the stored value for that
        /// key must be of that type.
        /// </summary>
        public override void SetState(IPersistentStateDictionary nodes)
        {
            nodes.TryApplyValue<EnergyUnitQuantifier>(
                nameof(TranslatorStateNames.PE_QUANTIFIER),
                v => PowerEnergyQuantifier = v,
                PowerEnergyQuantifier);

            nodes.TryApplyValue<LengthUnits>(
                nameof(TranslatorStateNames.BEAM_WIDTH_UNITS),
                v => BeamWidthUnits = v,
                BeamWidthUnits);

            nodes.TryApplyValue<LengthUnits>(
                nameof(TranslatorStateNames.DISTANCE_UNITS),
                v => DistanceUnits = v,
                DistanceUnits);

            nodes.TryApplyValue<AngleUnits>(
                nameof(TranslatorStateNames.DIVERGENCE_ANGLE_UNITS),
                v => DivergenceAngleUnits = v,
                DivergenceAngleUnits);

            nodes.TryApplyValue<EnergyUnitBase>(
                nameof(TranslatorStateNames.PE_BASE),
                v => PowerEnergyBase = v,
                PowerEnergyBase);
        }

        public override IPersistentStateDictionary GetState()
        {
            // GetState uses the same keys that SetState reads, so the dictionary it returns can be
            // passed back to SetState.
            var state = new PersistentStateDictionary
            {
                [nameof(TranslatorStateNames.PE_QUANTIFIER)] = PowerEnergyQuantifier,
                [nameof(TranslatorStateNames.BEAM_WIDTH_UNITS)] = BeamWidthUnits,
                [nameof(TranslatorStateNames.DISTANCE_UNITS)] = DistanceUnits,
                [nameof(TranslatorStateNames.DIVERGENCE_ANGLE_UNITS)] = DivergenceAngleUnits,
                [nameof(TranslatorStateNames.PE_BASE)] = PowerEnergyBase
            };

            return state;
        }

        /// <summary>
        /// Only the member names matter, because nameof turns them into keys. Reordering the
        /// members is harmless, but renaming one changes its key, and state saved under the old
        /// name would no longer match.
        /// </summary>
        public enum TranslatorStateNames
        {
            PE_QUANTIFIER,
            BEAM_WIDTH_UNITS,
            DIVERGENCE_ANGLE_UNITS,
            DISTANCE_UNITS,
            PE_BASE,
        }
    }
}
