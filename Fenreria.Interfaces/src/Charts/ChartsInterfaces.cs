/*
 * Names chart interfaces, privileges, UI interfaces and master state entries as enums numbered
 * from 0 in declaration order.
 */
namespace Fenreria.Interfaces.Charts
{
    public enum ChartsInterfaces
    {
        POSITIONAL_STABILITY,
        POSITIONAL_STABILITY_DISPLAY,
        CHART_ENGINE,
        CHART_MANAGER,
        CHARTS_MASTER,
        STRIP_CHART,
        HISTOGRAM_VIEW_MODEL
    }

    public enum ChartsPrivileges
    {
        POSITIONAL_STABILITY_PRIVILEGE_CONTROL,
        POSITIONAL_STABILITY_PRIVILEGE_DOCK,
        HISTOGRAM_PRIVILEGE_CONTROL,
        HISTOGRAM_PRIVILEGE_DOCK,
        STRIPCHART_PRIVILEGE_CONTROL
    }

    public enum ChartsUIInterfaces
    {
        CHART_UI_CREATOR,
        RIBBON_DOCK_UI
    }

    /// <summary>
    /// Members mirror IChartsMaster's EnableSampleSize, ResetChartsOnStart and SampleSize by name;
    /// SAMPLE_SIZE is 2.
    /// </summary>
    public enum ChartsMasterStateNames
    {
        ENABLE_SAMPLE_SIZE,
        RESET_CHARTS_ON_START,
        SAMPLE_SIZE
    }
}
