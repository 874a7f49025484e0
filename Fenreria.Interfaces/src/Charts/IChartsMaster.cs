/*
 * Holds the EnableSampleSize flag, the sample size and a reset-on-start flag, with ResetAllCharts
 * as an on-demand action; IChartsMasterChange has a notification for each.
 */
namespace Fenreria.Interfaces.Charts
{
    using EvsaLix.Configuration;
    using Fenreria.TreePattern.Interfaces;
    using System.Runtime.Remoting.Messaging;

    public interface IChartsMaster: ISupportServerChange, IPersistent
    {
        bool EnableSampleSize { get; set; }
        void ResetAllCharts();
        bool ResetChartsOnStart { get; set; }
        int SampleSize { get; set; }
    }
}
