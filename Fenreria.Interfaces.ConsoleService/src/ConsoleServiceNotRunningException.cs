using System;
using System.Runtime.Serialization;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// An exception indicating the Console Service is not running
    /// </summary>
    public class ConsoleServiceNotRunningException : Exception 
    {
        /// <inheritdoc />
        public ConsoleServiceNotRunningException()
        {
        }

        /// <inheritdoc />
        public ConsoleServiceNotRunningException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public ConsoleServiceNotRunningException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <inheritdoc />
        protected ConsoleServiceNotRunningException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
