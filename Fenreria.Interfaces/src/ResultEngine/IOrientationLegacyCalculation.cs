/*
 * Returns an orientation as a double, computed from centroid coordinates, a line collection and a
 * clip value.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public interface IOrientationLegacyCalculation
    {
        double Orientation(double centroidX, double centroidY, ILineCollection lines, long clip);
    }
}
