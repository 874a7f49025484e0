/*
 * Immutable pair of a text label and a numeric chart value, both fixed by the constructor and
 * exposed read-only through IChartLabel.
 */
using Fenreria.Interfaces.BeamProfile;

namespace Fenreria.Shared
{
  public class ChartLabel : IChartLabel
  {
    private readonly string _label;
    private readonly double _value;

    public ChartLabel(string label, double value)
    {
      _label = label;
      _value = value;
    }

    public string Label
    {
      get { return _label; }
    }

    public double Value
    {
      get { return _value; }
    }
  }
}
