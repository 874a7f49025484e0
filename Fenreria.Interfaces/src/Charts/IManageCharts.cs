/*
 * Manages strip charts: DockSite is write-only, StripChartWindows holds at most one WPF UIElement
 * per IChart because dictionary keys are unique, and AddChart runs asynchronously from a chart
 * name and a result interface name.
 */
namespace Fenreria.Interfaces.Charts
{
  using Fenreria.TreePattern.Interfaces;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using System.Windows;

  public interface IManageCharts : ISupportServerChange
  {
    object DockSite { set; }
    IDictionary<IChart, UIElement> StripChartWindows { get; }
    int StripChartCount { get; }
    Task AddChart( string chartName, string resultInterfaceName );
  }
}
