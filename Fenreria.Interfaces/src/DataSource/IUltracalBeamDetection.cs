/*
 * One-way notification that ultracal beam detection changed; the sender is passed.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface IUltracalBeamDetection : IServerChange, IUniqueKey
    {
        [OneWay]
        void BeamDetectionChange(object sender);
    }
}
