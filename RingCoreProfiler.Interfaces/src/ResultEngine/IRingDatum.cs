/*
 * Declares the read-only measurements of a ring segment that lies between a start angle and an end
 * angle.
 */
namespace RingCoreProfiler.Interfaces.ResultEngine
{
    public interface IRingDatum
    {
        double StartAngle { get; }
        double EndAngle { get; }
        double PeakIntensity { get; }
        double PeakRadius { get; }
        double RingCentroidRadius { get; }
        double RingWidthR4Sigma { get; }
        double EnergyDensity { get; }
    }
}
