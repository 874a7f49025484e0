/*
 * One-way notifications that a frame was served, the buffer was resized, or the ultracal or
 * reference special frame was set.
 */
using System.Runtime.Remoting.Messaging;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    public interface IFrameBufferChange : IServerChange, IUniqueKey
    {
        [OneWay]
        void FrameServed(object sender);

        [OneWay]
        void BufferSized(object sender);

        [OneWay]
        void UltracalSet(object sender);

        [OneWay]
        void ReferenceSet(object sender);
    }
}
