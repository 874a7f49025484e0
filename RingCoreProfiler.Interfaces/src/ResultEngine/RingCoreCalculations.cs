using Fenreria.Interfaces.ResultEngine;

namespace RingCoreProfiler.Interfaces.ResultEngine
{
    /// <summary>
    /// A calculation of the core: the core result processor keeps it apart and feeds it the lines
    /// inside the core aperture.
    /// </summary>
    public interface ICoreCalculation : ICalculation
    {
    }

    /// <summary>
    /// A calculation of the ring: it gets the ring's lines with the core's taken out.
    /// </summary>
    public interface IRingCalculation : ICalculation
    {
    }

    /// <summary>
    /// A calculation over ring and core together: it gets the apertured lines; the core processor
    /// refuses it.
    /// </summary>
    public interface IRingCoreCalculation : ICalculation
    {
    }
}
