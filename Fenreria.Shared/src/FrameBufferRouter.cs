/*
 * Relays frame buffer notices to subscribers: frame served, buffer sized, ultracal set and
 * reference set. Unlike the other routers it derives from no base class and implements only the
 * change and key interfaces.
 */
using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.Events;

namespace Fenreria.Shared
{
    public class FrameBufferRouter : IFrameBufferChange, IServerChange, IUniqueKey
    {
        public void FrameServed(object sender)
        {
            // This can fire once per served frame, and handlers run synchronously on the caller's
            // thread.
            FrameServe?.Invoke(sender);
        }

        public void BufferSized(object sender)
        {
            BufferSize?.Invoke(sender);
        }

        public void UltracalSet(object sender)
        {
            // UltracalSet raises UltracalAvailable and ReferenceSet raises ReferenceAvailable, so
            // the event names differ from the method names.
            UltracalAvailable?.Invoke(sender);
        }

        public void ReferenceSet(object sender)
        {
            ReferenceAvailable?.Invoke(sender);
        }

        public event Void_Object FrameServe;

        public event Void_Object BufferSize;

        public event Void_Object UltracalAvailable;

        public event Void_Object ReferenceAvailable;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();
    }
}
