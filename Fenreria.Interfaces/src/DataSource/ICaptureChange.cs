/*
 * One-way capture notifications for priority and processing-count changes and for the end of a
 * frame distribution; callers do not wait for receivers.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface ICaptureChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void PriorityChanged(object sender);

        [OneWay]
        void NumToProcessChanged(object sender);

        [OneWay]
        void DistributeFrameFinished(object sender);
    }
}
