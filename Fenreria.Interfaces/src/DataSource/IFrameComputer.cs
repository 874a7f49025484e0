/*
 * A frame receiver, registered through IManageFrameComputers, that carries a computing priority
 * and can be told to compute.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface IFrameComputer : IReceiveFrames, IServerChange, IUniqueKey
    {
        FrameComputingPriority ComputingPriority { get; }
        void ComputeFrame();
    }
}
