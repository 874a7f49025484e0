/*
 * One callback reporting that capacity was filled, given the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IStatisticChange : IServerChange
    {
        void CapacityFilled(object sender);
    }   
}
