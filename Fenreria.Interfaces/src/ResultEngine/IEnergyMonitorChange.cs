/*
 * Energy monitor change callbacks for the source, the power/energy value and the state, each given
 * only the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IEnergyMonitorChange : IServerChange
    {
        void SourceChanged(object sender);
        void PowerEnergyChanged(object sender);
        void StateChanged(object sender);
    }
}
