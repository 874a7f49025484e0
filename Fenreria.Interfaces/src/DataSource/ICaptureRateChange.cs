/*
 * One-way notification that passes the new capture rate as a frame count instead of the sender.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface ICaptureRateChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void RateChanged(int frames);
    }
}
