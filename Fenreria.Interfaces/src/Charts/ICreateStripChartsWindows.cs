/*
 * Asynchronously produces a window for a given chart, returned through a Task whose result is
 * typed only as object.
 */
namespace Fenreria.Interfaces.Charts
{
    using System.Threading.Tasks;

    public interface ICreateStripChartsWindows
    {
        Task<object> CreateStripChartWindow( IChart chart );
    }
}
