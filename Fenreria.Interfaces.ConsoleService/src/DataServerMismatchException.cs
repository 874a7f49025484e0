using System;
using System.Runtime.Serialization;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// An exception indicating a request for a Data Server encountered an unexpected version mismatch
    /// </summary>
    [Serializable]
    public class DataServerMismatchException : Exception
    {
        /// <summary>
        /// Creates a new instance of <see cref="DataServerMismatchException"/>
        /// </summary>
        public DataServerMismatchException(string applicationName, Version applicationVersion)
        {
            // This constructor keeps the base default message, so the name and version are
            // reachable only through these properties.
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        /// <inheritdoc />
        public DataServerMismatchException(string applicationName, Version applicationVersion, string message)
            : base(message)
        {
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        /// <inheritdoc />
        public DataServerMismatchException(
            string applicationName,
            Version applicationVersion,
            string message,
            Exception inner)
            : base(message, inner)
        {
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        /// <inheritdoc />
        public DataServerMismatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The application name
        /// </summary>
        public string ApplicationName { get; }

        /// <summary>
        /// The application version
        /// </summary>
        public Version ApplicationVersion { get; }
    }
}
