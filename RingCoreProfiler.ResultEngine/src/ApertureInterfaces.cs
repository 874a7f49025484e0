using Fenreria.Interfaces.ResultEngine;

namespace RingCoreProfiler.ResultEngine
{
    /// <summary>
    /// The core aperture of the ring-core engine (CORE_APERTURE): a manual aperture that, in auto mode, follows the
    /// separation results.
    /// </summary>
    public interface ICoreAperture : IManualAperture
    {
    }

    /// <summary>
    /// The ring aperture of the ring-core engine (RING_APERTURE): a manual aperture that, in auto mode, follows the
    /// fitted ring.
    /// </summary>
    public interface IRingAperture : IManualAperture
    {
    }
}
