/*
 * Holds a named chart as an ordered list of series, and saves or restores that list through the
 * persistence dictionaries. Series are created only through AddSeries, which builds and appends
 * them, and SetState reuses it so a restored chart is rebuilt the same way. GetState nests one
 * sub-dictionary per series under the SERIES_LIST key. Each is keyed by that series' result
 * interface, which is the shape SetState reads back.
 */
using System.Collections.Generic;
using EvsaLix.Configuration;
using Fenreria.Interfaces.Charts;
using static Fenreria.Charts.ChartEngineStateNames;
using static Fenreria.Charts.ChartSeriesStateNames;
using static Fenreria.Charts.ChartStateNames;

namespace Fenreria.Charts
{
    public class Chart: IChart, IPersistent
    {
        public IList<IChartSeries> SeriesList { get; } = new List<IChartSeries>();

        public Chart(string uniqueName, string displayName)
        {
            UniqueName = uniqueName;
            DisplayName = displayName;
        }

        public string UniqueName { get; }
        public string DisplayName { get; }

        public IChartSeries AddSeries(string resultInterface)
        {
            IChartSeries series = new ChartSeries(resultInterface);
            SeriesList.Add(series);
            return series;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // The list is emptied before reading, so restoring replaces earlier series rather than
            // appending to them. If the node is missing, or is not a dictionary (the caught null
            // dereference), the chart ends up with no series.
            SeriesList.Clear();
            if (nodes.ContainsKey(SERIES_LIST.ToString()))
            {
                try
                {
                    IPersistentStateDictionary state = nodes[SERIES_LIST.ToString()] as IPersistentStateDictionary;
                    foreach (string resultInterface in state.Keys)
                    {
                        IChartSeries series = AddSeries(resultInterface);
                        series.SetState(state[resultInterface] as IPersistentStateDictionary);
                    }
                }
                catch
                {
                }
            }
        }

        public IPersistentStateDictionary GetState()
        {
            var state = new PersistentStateDictionary();
            IPersistentStateDictionary series = new PersistentStateDictionary();
            for (int i = 0; i < SeriesList.Count; i++)
            {
                series.Add(SeriesList[i].ResultInterface,SeriesList[i].GetState());
            }

            state.Add(SERIES_LIST.ToString(), series);
            
            return state;
        }
    }
}
