/*
 * One-way ultracal notifications for failure, status change, and five frames averaged, the last
 * named like IProcessorChange's.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface IUltracalChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void UltracalFailed(object sender);

        [OneWay]
        void StatusChange(object sender);

        [OneWay]
        void FiveFramesAveraged(object sender);
    }
}
