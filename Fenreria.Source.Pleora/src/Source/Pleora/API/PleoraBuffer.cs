using System;
using PvDotNet;
using Fenreria.Interfaces.Pleora;

namespace Fenreria.Source.Pleora.API
{
    /// <summary>
    /// This is wrapper class for PvDotNet.PvBuffer
    /// </summary>
    public sealed class PleoraBuffer : IPleoraBuffer
    {
        /// <summary>
        /// Either created here or supplied by the caller; Dispose disposes it in both cases.
        /// </summary>
        private readonly PvBuffer _buffer;

        /// <summary>
        /// Wraps the default constructor
        /// </summary>
        public PleoraBuffer()
        {
            _buffer = new PvBuffer();
        }

        /// <summary>
        /// Wraps the constructor that takes an existing buffer
        /// </summary>
        /// <param name="buf"></param>
        public PleoraBuffer(PvBuffer buf)
        {
            // Takes ownership of the given buffer, which Dispose will later release, even if it
            // came from a retrieve.
            _buffer = buf;
        }

        /// <summary>
        /// Wraps the PvBuffer attach buffer and attaches a caller buffer to this object (you are responsible for memory
        /// management of the buffer)
        /// </summary>
        /// <param name="buffer">the buffer data to attach</param>
        /// <param name="size">the size of the buffer to attach</param>
        /// <returns>a result (may be torn out or null if no error)</returns>
        public IPleoraResult Attach(IntPtr buffer, uint size)
        {
            return PleoraErrorHelper.ExecuteAndWrap(() =>
            {
                unsafe
                {
                    // The SDK writes frames straight into this memory, so it must stay pinned and
                    // alive until the buffer is detached.
                    _buffer.Attach((byte*) buffer, size);
                }
                return new PleoraResult(new PvResult(PvResultCode.OK));
            });
        }

        /// <summary>
        /// Wraps the PvBuffer ID property that is the retrieved state and the roll over count
        /// </summary>
        public ulong ID
        {
            get => _buffer.ID;
            set => _buffer.ID = value;
        }

        /// <summary>
        /// Returns the wrapped buffer object
        /// </summary>
        public PvBuffer Buffer => _buffer;

        /// <summary>
        /// Wraps the DetachAndDispose method
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Detach comes first so disposing the buffer does not touch caller-owned memory;
                // if nothing was attached, the throw is ignored.
                _buffer?.Detach();
            }
            catch { /* ignored, may already be detached */ }
            _buffer?.Dispose();
        }
    }
}
