/*
 * One callback, EnableChanged, for data-driven aperture changes, given the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IDataDrivenApertureChange : IServerChange
    {
        void EnableChanged(object sender);
    }
}
