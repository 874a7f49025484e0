/*
 * One callback, OriginChanged, given the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IOriginChange : IServerChange
    {
        void OriginChanged(object sender);
    }
}
