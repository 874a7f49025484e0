/*
 * Builds a strip chart window for a chart, attaches it to the charts trunk given at construction,
 * then adds the chart's series and returns the window as a plain object.
 */
using System.Threading.Tasks;
using Fenreria.Interfaces.Charts;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Charts.UI
{
    public class StripChartWindowCreator : ICreateStripChartsWindows
    {
        private readonly ISupportGetInterfaceX _chartsTrunk;

        public StripChartWindowCreator(ISupportGetInterfaceX chartsTrunk)
        {
            _chartsTrunk = chartsTrunk;
        }

        public async Task<object> CreateStripChartWindow(IChart chart)
        {
            var chartWindow = new StripChartWindow(chart);
            await chartWindow.Attach(_chartsTrunk);

            // Series are added one at a time in list order, and each add finishes before the next
            // starts.
            foreach(var series in chart.SeriesList)
                await chartWindow.AddSeries(series.ResultInterface);

            return chartWindow;
        }
    }
}
