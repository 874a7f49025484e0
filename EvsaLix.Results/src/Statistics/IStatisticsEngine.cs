using System.Threading.Tasks;

namespace EvsaLix.Results.Statistics
{
    /// <summary>
    /// Adds the statistics of the calculated values to the collection.
    /// </summary>
    public interface IStatisticsEngine
    {
        Task Calculate(IResultValueCollection resultValues);
    }
}
