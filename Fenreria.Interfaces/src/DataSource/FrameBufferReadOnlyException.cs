/*
 * Declares a serializable InvalidOperationException subtype with no data of its own, so callers
 * can tell it apart only by its type.
 */
using System;

namespace Fenreria.Interfaces.DataSource
{
    [Serializable]
    public class FrameBufferReadOnlyException : InvalidOperationException
    {
        public FrameBufferReadOnlyException()
            : base()
        {
        }

        public FrameBufferReadOnlyException(string message)
            : base(message)
        {
        }
        public FrameBufferReadOnlyException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
