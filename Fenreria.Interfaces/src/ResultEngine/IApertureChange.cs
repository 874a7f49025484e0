/*
 * Aperture change callbacks, one for dimensions, one for shape and one for the enable flag, each
 * given only the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IApertureChange : IServerChange
    {
        void DimensionsChanged(object sender);
        void ShapeChanged(object sender);
        void IsEnabledChanged(object sender);
    }
}
