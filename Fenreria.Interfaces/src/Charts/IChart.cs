/*
 * Describes a persistent chart with a unique name, a display name and a list of series; AddSeries
 * takes a result interface name and returns an IChartSeries, which exposes a ResultInterface
 * string.
 */
namespace Fenreria.Interfaces.Charts
{
    using System.Collections.Generic;
    using EvsaLix.Configuration;

    public interface IChart: IPersistent
    {
        string UniqueName { get; }
        string DisplayName { get; }
        IChartSeries AddSeries( string resultInterface );
        IList<IChartSeries> SeriesList { get; }
    }

    public interface IChartSeries : IPersistent
    {
        string ResultInterface { get; }
    }
}
