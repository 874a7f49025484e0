/*
 * Names the result engine's interfaces, from RESULT_PROCESSOR at 0 to LEGACY_ORIENTATION at 30; no
 * member sets a value, so each value is its position.
 */
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Inserting a member before others shifts the numbers of all that follow it, while adding one
    /// at the end leaves the existing values as they are.
    /// </summary>
    public enum ResultEngineInterfaces
    {
        RESULT_PROCESSOR,
        STATISTIC,
        RESULT,
        MASTER_STATISTIC,
        RESULT_FACTORY,
        OFF_AXIS_INDICATOR,
        PARTITION,
        PROCESSOR_MONITOR,
        DATA_SOURCE_TRUNK,
        RESULT_TRANSLATOR,
        RESULT_ENGINE,
        RESULT_SETTINGS,
        RESULT_SETTINGS_CONTAINER,
        ENERGY_MONITOR,
        CURSOR,
        CROSSHAIR,
        AUTO_APERTURE,
        AUTO_APERTURE_MANAGER,
        MANUAL_APERTURE,
        BEAM_WIDTH_APERTURE,
        COMPUTATIONS_SETUP_LOADER,
        MASTER_PASSFAIL,
        TTL_MANAGER,
        PARTITION_MANAGER,
        CROSSHAIR_MANAGER,
        BEAM_WIDTH_MARKER_MANAGER,
        PARTITION_DELTA,
        PARTITION_DELTA_RESULT,
        SOURCE_START_STOP_MONITOR,
        CALCULATION_LOCKER,
        LEGACY_ORIENTATION
    }
}
