using System;
using System.Runtime.Serialization;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// An exception indicating that a data server exited unexpectedly
    /// </summary>
    [Serializable]
    public class DataServerUnexpectedExitException : Exception
    {
        /// <inheritdoc />
        public DataServerUnexpectedExitException()
        {
        }

        /// <inheritdoc />
        public DataServerUnexpectedExitException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        protected DataServerUnexpectedExitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <inheritdoc />
        public DataServerUnexpectedExitException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
