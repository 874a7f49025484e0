/*
 * Positional stability results for automation: centroid positions, orientation and per-axis
 * stability values.
 */
namespace Fenreria.Automation
{
    public interface IAResultsPositionalStability : IAResults
    {
        /// <summary>
        /// An integer because the implementation truncates the double result.
        /// </summary>
        int SampleSize { get; }
        double CenterX { get; }
        double CenterY { get; }
        double LastX { get; }
        double LastY { get; }
        double Azimuth { get; }
        double PositionalStabilityX { get; }
        double PositionalStabilityY { get; }
        double PositionalStability { get; }
    }
}
