/*
 * Crosshair position, both absolute and as a percentage, plus its tracking mode, using the WPF
 * Point type.
 */
using System.Windows;

namespace Fenreria.Automation
{
    public enum ATrackingTypes { DISABLED, PEAK, MANUAL, CENTROID }
    public interface IACrosshair
    {
        Point Center { get; set; }
        Point PercentageCenter { get; set; }
        ATrackingTypes Tracking { get; set; }
    }
}
