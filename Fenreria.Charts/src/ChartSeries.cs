/*
 * Holds the result-interface name a chart series plots, and saves or restores it under
 * RESULT_INTERFACE. The name given to the constructor is also the key under which Chart stores
 * this series' state.
 */
using EvsaLix.Configuration;
using Fenreria.Interfaces.Charts;
using static Fenreria.Charts.ChartSeriesStateNames;

namespace Fenreria.Charts
{
    public class ChartSeries: IChartSeries, IPersistent
    {
        private string _resultInterface;

        public ChartSeries(string resultInterface)
        {
            _resultInterface = resultInterface;
        }

        public string ResultInterface
        {
            get
            {
                return _resultInterface;
            }
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes.ContainsKey(RESULT_INTERFACE.ToString()))
            {
                try
                {
                    // A stored value that is not a string becomes null here rather than keeping
                    // the old name.
                    _resultInterface = nodes[RESULT_INTERFACE.ToString()] as string;
                }
                catch
                {
                }
            }
        }

        public IPersistentStateDictionary GetState()
        {
            IPersistentStateDictionary nodes = new PersistentStateDictionary();
            nodes.Add(RESULT_INTERFACE.ToString(), _resultInterface);
            return nodes;
        }

    }
}
