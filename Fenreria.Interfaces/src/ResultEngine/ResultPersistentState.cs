/*
 * Names the parts of the result engine that have persistent state, seventeen members valued 0 to
 * 16 by position.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum ResultPersistentState
    {
        CURSOR,
        CROSSHAIR,
        PROGRAMMABLE_SETTINGS_MANAGER,
        PROGRAMMABLE_SETTINGS_CONTAINER,
        MASTER_STATISTIC,
        RESULT_ENGINE,
        RESULT_TRANSLATOR,
        RESULT_UI,
        MANUAL_APERTURE,
        AUTO_APERTURE,
        BEAM_WIDTH_APERTURE,
        MASTER_PASSFAIL,
        ENERGY_MONITOR,
        FLOATING_RESULTS,
        PARTITION_MANAGER,
        CROSSHAIR_MANAGER,
        /// <summary>
        /// CALCULATIONS is last at 16, so a member added after it takes 17 and moves no other
        /// value.
        /// </summary>
        CALCULATIONS
    }
}
