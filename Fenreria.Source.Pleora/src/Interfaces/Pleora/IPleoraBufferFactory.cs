using System;

namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// Factory for capture buffers
    /// </summary>
    public interface IPleoraBufferFactory : IDisposable
    {
        /// <summary>
        /// Allocate a new empty buffer
        /// </summary>
        IPleoraBuffer NewBuffer { get; }

        /// <summary>
        /// Reset the buffer factory
        /// </summary>
        void Reset();
    }
}
