/*
 * One callback for a partition crosshair change, given the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IPartitionCrosshairChange : IServerChange
    {
        void PartitionCrosshairChanged(object sender);  
    }
}
