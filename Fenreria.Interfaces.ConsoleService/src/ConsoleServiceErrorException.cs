using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// An exception indicating an unexpected problem was encountered with the Console Service
    /// </summary>
    [Serializable]
    public class ConsoleServiceErrorException : ExternalException
    {
        /// <inheritdoc />
        public ConsoleServiceErrorException()
        {
        }

        /// <inheritdoc />
        public ConsoleServiceErrorException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public ConsoleServiceErrorException(string message, Exception errorCode)
            : base(message, errorCode)
        {
        }

        /// <inheritdoc />
        public ConsoleServiceErrorException(string message, int errorCode)
            : base(message, errorCode)
        {
        }

        /// <inheritdoc />
        protected ConsoleServiceErrorException(
            SerializationInfo serializationInfo,
            StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
