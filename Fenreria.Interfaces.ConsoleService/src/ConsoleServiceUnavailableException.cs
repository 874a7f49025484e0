using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// An exception indicating an operation with the console service could not be completed
    /// </summary>
    [Serializable]
    public class ConsoleServiceUnavailableException : ExternalException
    {
        /// <inheritdoc />
        public ConsoleServiceUnavailableException()
        {
        }

        /// <inheritdoc />
        public ConsoleServiceUnavailableException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public ConsoleServiceUnavailableException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <inheritdoc />
        public ConsoleServiceUnavailableException(string message, int errorCode)
            : base(message, errorCode)
        {
        }

        /// <inheritdoc />
        protected ConsoleServiceUnavailableException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
