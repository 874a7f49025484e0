/*
 * Builds an IChart from a unique name and a display name, the two names IChart exposes.
 */
namespace Fenreria.Interfaces.Charts
{
    public interface ICreateStripCharts
    {
        IChart CreateChart( string uniqueName, string displayName );
    }
}
