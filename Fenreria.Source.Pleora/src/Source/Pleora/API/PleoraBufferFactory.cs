using Fenreria.Interfaces.Pleora;
using System;
using System.Collections.Generic;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// The purpose of this class is to act as a buffer factory
    /// while also guaranteeing that the buffer memory matches
    /// the factory lifecycle.  Otherwise, a stale IPleoraBuffer
    /// could conceivably prevent the unmanaged memory from being
    /// released to the OS.  If that were to happen, then the
    /// next time somebody called NewBuffer, the GC would allocate
    /// yet another block (since it couldn't use the one that was
    /// still outstanding) and we'd end up with an
    /// unmanaged-memory leak.  I can't control
    /// when the GC will release the object instances, but at
    /// least we can use official methods to ensure the memory
    /// goes away on Dispose.
    /// </summary>
    public sealed class PleoraBufferFactory : IPleoraBufferFactory, IDisposable
    {
        /// <summary>
        /// Tracks every buffer handed out so Reset or Dispose can free them together, whether or
        /// not callers still hold references.
        /// </summary>
        private readonly List<PleoraBuffer> _buffers;
        private readonly Object _bufferLock = new Object();

        public PleoraBufferFactory() => _buffers = new List<PleoraBuffer>();

        public IPleoraBuffer NewBuffer
        {
            get
            {
                // The buffer is built outside the lock and only the list insertion is guarded.
                var b = new PleoraBuffer();
                lock (_bufferLock) _buffers.Add(b);
                return b;
            }
        }

        public void Reset() => DestroyBuffers();

        private void DestroyBuffers()
        {
            lock (_bufferLock)
            {
                // After Reset, buffers previously handed out are disposed and must not be reused
                // by callers.
                _buffers.ForEach(b => b.Dispose());
                _buffers.Clear();
            }
        }

        public void Dispose() => DestroyBuffers();
    }
}
