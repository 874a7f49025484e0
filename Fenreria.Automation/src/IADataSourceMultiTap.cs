/*
 * Reports multi-tap support and enablement, and toggles multi-tap on the data source.
 */
namespace Fenreria.Automation
{
    public interface IADataSourceMultiTap
    {
        bool MultiTapSupported { get; }
        bool MultiTapEnabled { get; }
        bool MultiTap { get; set; }
    }
}
