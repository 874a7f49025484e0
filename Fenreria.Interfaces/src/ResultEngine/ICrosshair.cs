/*
 * A crosshair with an absolute center point, a percentage center point, a tracking mode and a
 * partition, all settable. ICursor extends it.
 */
using Fenreria.TreePattern.Interfaces;
using System.Windows;
using EvsaLix.Results;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ICrosshair : ISupportServerChange
    {
        Point Center { get; set; }
        Point PercentageCenter { get; set; }
        CrosshairTracking Tracking { get; set; }
        IPartition Partition { get; set; }
    }
}
