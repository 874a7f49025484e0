/*
 * Callbacks for changes to the optical scale value and to its enable flag.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IOpticalScaleChange : IServerChange
    {
        void ScaleValueChanged(object sender);
        void EnableChanged(object sender);
    }
}
