using System.Linq;
using EvsaLix.Configuration;
using Fenreria.Charts;
using Fenreria.Interfaces.Charts;
using Fenreria.Tests.Shared;
using Xunit;

namespace Fenreria.Tests.Charts
{
    public class ChartTests
    {
        /// <summary>
        /// A strip chart of two results, made by the chart engine as the charts manager (083) asks
        /// it: its saved state holds each series under the result it plots, where the manager
        /// looks for them, and a chart restored from it plots the same results in their order.
        /// </summary>
        [Fact]
        public void A_charts_series_are_saved_under_their_results_and_restored_in_order()
        {
            var engine = new ChartEngineCLT(new MainProgramTrunk());
            var chart = engine.CreateChart("RESULT.CentroidX", "Centroid X");
            chart.AddSeries("RESULT.CentroidX");
            chart.AddSeries("RESULT.CentroidY");

            var state = chart.GetState();

            var series = (IPersistentStateDictionary)state[ChartStateNames.SERIES_LIST.ToString()];
            Assert.Equal("RESULT.CentroidY", ((IPersistentStateDictionary)series["RESULT.CentroidY"])[ChartSeriesStateNames.RESULT_INTERFACE.ToString()]);
            var restored = engine.CreateChart("RESULT.CentroidX", "Centroid X");
            restored.SetState(state);
            Assert.Equal(new[] { "RESULT.CentroidX", "RESULT.CentroidY" }, restored.SeriesList.Select(s => s.ResultInterface));
        }
    }
}
