/*
 * Lists nine named interfaces of the ring-core profiler, from the simulator to the result
 * partition info provider.
 */
namespace RingCoreProfiler.Interfaces
{
    /// <summary>
    /// Members have the implicit values 0 to 8, so reordering or inserting members renumbers them.
    /// </summary>
    public enum RingCoreInterfaces
    {
        RINGCORESIMULATOR,
        RING_APERTURE,
        CORE_APERTURE,
        DATA_PERSISTENCE,
        APP_SETTINGS,
        RING_CORE_APERTURE_SETTINGS,
        RING_CORE_ESTIMATOR,
        CROSS_SECTION,
        RESULT_PARTITION_INFO_PROVIDER
    }
}
