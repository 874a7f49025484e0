/*
 * Cursor change callbacks. Only the position change carries values, the new point and the
 * rotation. The data, tracking, zoom and profile callbacks pass just the sender.
 */
using System.Windows;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface ICursorChange : IServerChange
    {
        void CursorPositionChanged(Point location, double rotation);
        void CursorTrackingChanged(object sender);
        void DataChanged(object sender);
        void ZoomToCursorChanged(object sender);
        void ShowProfilesChanged(object sender);
        void ShowRefProfilesChanged(object sender);
    }
}
