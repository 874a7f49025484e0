/*
 * Crosshair change callbacks: a position change passes the new Point, while a tracking change
 * passes only the sender.
 */
using System.Windows;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ICrosshairChange : IServerChange
    {
        void CrosshairPositionChanged(Point location);
        void CrosshairTrackingChanged(object sender);
    }
}
