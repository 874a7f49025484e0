/*
 * Declares a single operation that calculates apertures from a frame and a line collection.
 */
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;

namespace RingCoreProfiler.Interfaces.ResultEngine
{
    public interface IRingEstimator
    {
        void CalculateApertures( IFrame frame, ILineCollection lines );
    }
}
