using System;
using System.Runtime.Serialization;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// An exception indicating that the requested data file was invalid
    /// </summary>
    [Serializable]
    public class InvalidDataSourceException : NullReferenceException
    {
        /// <inheritdoc />
        public InvalidDataSourceException()
        {
        }

        /// <inheritdoc />
        public InvalidDataSourceException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public InvalidDataSourceException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <inheritdoc />
        public InvalidDataSourceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
