/*
 * Declares an exception type with no members of its own beyond passing the message and inner
 * exception to Exception, so callers can catch it apart from other exceptions.
 */
namespace Fenreria.Source.Vimba
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class VMBException : Exception
    {
        public VMBException()
        {
        }

        public VMBException(
            String message
        )
            : base(message)
        {
        }

        public VMBException(
            String message,
            Exception innerException
        )
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data; together with [Serializable], this lets the
        /// base Exception state round-trip through formatter-based serialization.
        /// </summary>
        protected VMBException(
            SerializationInfo info,
            StreamingContext context
        )
            : base(info, context)
        {
        }
    }
}
