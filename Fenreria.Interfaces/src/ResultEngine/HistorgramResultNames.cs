/*
 * Holds the result name "Histogram" as a compile-time constant.
 */
namespace Fenreria.Interfaces.ResultEngine
{
  public static class HistorgramResultNames
  {
    public const string HISTOGRAM = "Histogram";   
  }
}
