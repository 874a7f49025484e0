using System;

namespace Fenreria.Interfaces.Pleora
{
    /// <summary>
    /// The interface to a captured piece of data.
    /// </summary>
    /// <methodology>
    /// Hides all dependencies such as PvBuffer for platform independence.
    /// </methodology>
    public interface IPleoraBuffer : IDisposable
    {
        /// <summary>
        /// Attach the given memory as the buffer.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        IPleoraResult Attach(IntPtr buffer, UInt32 size);
        /// <summary>
        /// Identifier of scan (set by the FEN)
        /// </summary>
        UInt64 ID { set; get; }
    }
}
