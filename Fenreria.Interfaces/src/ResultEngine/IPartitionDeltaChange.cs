/*
 * One callback for a change in the number of partition delta results. Because it is OneWay, a
 * remoting caller does not wait for it to finish.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    public interface IPartitionDeltaChange : IServerChange
    {
        [OneWay]
        void NumResultsChanged(object sender);
    }
}
