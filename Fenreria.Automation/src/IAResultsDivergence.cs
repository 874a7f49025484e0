/*
 * Divergence angle and radiant intensity results for automation.
 */
namespace Fenreria.Automation
{
    public interface IAResultsDivergence : IAResults
    {
        double AngleXMajor { get; }
        double AngleYMinor { get; }
        double Angle { get; }
        double RadiantIntensity { get; }
    }
}
