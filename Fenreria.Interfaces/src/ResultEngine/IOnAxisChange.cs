/*
 * Two on-axis change callbacks, a plain one and a distributed one, each given the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IOnAxisChange : IServerChange
    {
        void OnAxisChanged(object sender);
        void OnAxisChangedDistributed(object sender);
    }
}
