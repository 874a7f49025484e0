/*
 * Declares a serializable InvalidOperationException subtype with the three usual constructors plus
 * one for deserialization.
 */
using System;

using System.Runtime.Serialization;
namespace Fenreria.Interfaces
{
    [Serializable]
    public class PreLoadFrameBufferException : InvalidOperationException
    {
        public PreLoadFrameBufferException()
            : base()
        {
        }

        public PreLoadFrameBufferException(string message)
            : base(message)
        {
        }
        public PreLoadFrameBufferException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// Runs on deserialization and restores the message and inner exception from the stored
        /// data.
        /// </summary>
        public PreLoadFrameBufferException(SerializationInfo info,
                                    StreamingContext context)
            : base(info, context)
        { }
    }
}
