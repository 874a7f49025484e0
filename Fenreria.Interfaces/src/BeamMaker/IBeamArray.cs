/*
 * Settings of a beam array laid out as MRows by NCols, with X and Y centroid deltas and offsets;
 * every settable property has a matching range query.
 */
namespace Fenreria.Interfaces.BeamMaker
{
  public interface IBeamArray
  {
    double CentroidDeltaX { get; set; }
    double CentroidDeltaY { get; set; }
    int MRows { get; set; }
    int NCols { get; set; }
    double OffsetX { get; set; }
    double OffsetY { get; set; }
    /// <summary>
    /// Each range method reports minimum, maximum and default through out parameters: integers for
    /// the row and column counts, doubles for the rest.
    /// </summary>
    void GetCentroidDeltaXRange(out double dMin, out double dMax, out double dDefault);
    void GetCentroidDeltaYRange(out double dMin, out double dMax, out double dDefault);
    void GetMRowsRange(out int iMin, out int iMax, out int iDefault);
    void GetNColsRange(out int iMin, out int iMax, out int iDefault);
    void GetOffsetXRange(out double dMin, out double dMax, out double dDefault);
    void GetOffsetYRange(out double dMin, out double dMax, out double dDefault);
  }
}
