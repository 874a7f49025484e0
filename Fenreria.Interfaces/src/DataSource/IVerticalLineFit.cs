/*
 * Takes a write-only Frame and a sample size, and answers a slope increment and an offset for each
 * line index.
 */
namespace Fenreria.Interfaces.DataSource
{
  public interface IVerticalLineFit
  {
    IFrame Frame { set; }
    int SampleSize { get; set; }
    double GetSlopeIncrement(int lineIndex);
    double GetOffset(int lineIndex);
  }
}
