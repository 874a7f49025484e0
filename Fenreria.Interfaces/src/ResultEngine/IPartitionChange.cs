/*
 * One callback for a changed partition format, given the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IPartitionChange : IServerChange
    {
        void FormatChanged(object sender);     
    }
}
