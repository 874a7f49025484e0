using System;
using System.Runtime.Serialization;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// An exception indicating a problem with a V5 application server
    /// </summary>
    [Serializable]
    public class V5AppServerException : ArgumentException
    {
        /// <inheritdoc />
        public V5AppServerException()
        {
        }

        /// <inheritdoc />
        public V5AppServerException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public V5AppServerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <inheritdoc />
        protected V5AppServerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
