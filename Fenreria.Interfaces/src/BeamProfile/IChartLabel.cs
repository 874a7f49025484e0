/*
 * Pairs a read-only display label with a read-only numeric value.
 */
namespace Fenreria.Interfaces.BeamProfile
{
    public interface IChartLabel
    {
        string Label { get; }
        double Value { get; }
    }
}
