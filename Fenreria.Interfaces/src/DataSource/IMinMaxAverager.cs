/*
 * Values are fed through write-only AddNumber; Min and Max read back the extremes.
 */
namespace Fenreria.Interfaces.DataSource
{
    public interface IMinMaxAverager
    {
        double AddNumber { set; }
        double Min { get; }
        double Max { get; }
    }
}
