/*
 * Joins two result interfaces and adds five read-only double measurements that callers can read
 * but not set.
 */
namespace Fenreria.Automation
{
  public interface IAResultsSpatial : IAResultsSpatialBase, IAResults
  {
    double Depsa_86Point5 { get; }
    double DepsaProgrammable { get; }
    double CrossSectionArea { get; }
    double CursorToCrosshair { get; }
    double CentroidToCrosshair { get; }
  }
}
