/*
 * Declares a serializable exception deriving directly from Exception, so handlers for
 * InvalidOperationException do not catch it.
 */
using System;
using System.Runtime.Serialization;


namespace Fenreria.Interfaces.Quabevel
{
    [Serializable]
    public class LucamAPIException : Exception
    {
        public LucamAPIException()
        {
        }

        public LucamAPIException(String message)
            : base(message)
        {
        }
        public LucamAPIException(String message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Because it is protected, only derived types and reflection-based deserialization can
        /// call it.
        /// </summary>
        protected LucamAPIException(SerializationInfo info,
                                    StreamingContext context) : base(info, context)
        { }
    }
}
