namespace Fenreria.Charts
{
    /// <summary>
    /// Keys of the chart engine's saved state: the charts master's settings, the histogram's, and
    /// the charts that the charts manager (083) keeps beside them.
    /// </summary>
    public enum ChartEngineStateNames
    {
        CHARTS_MASTER,
        HISTOGRAM,
        CHARTS
    }

    /// <summary>
    /// Key of a chart's saved state: its series, each under the result interface it plots.
    /// </summary>
    public enum ChartStateNames
    {
        SERIES_LIST
    }

    /// <summary>
    /// Key of a chart series' saved state: the result interface it plots.
    /// </summary>
    public enum ChartSeriesStateNames
    {
        RESULT_INTERFACE
    }
}
