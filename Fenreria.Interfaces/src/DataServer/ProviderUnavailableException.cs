using System;
using System.Runtime.Serialization;

namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// Defines the exception that is thrown when a requested provider 
    /// (data source, data server, etc) is not accessible.
    /// </summary>
    [Serializable]
    public class ProviderUnavailableException : InvalidOperationException
    {
        /// <summary>
        /// Raised when a data source, data server or other provider can't be reached. It is the
        /// base type for MultipleLikeDataSourcesException.
        /// </summary>
        public ProviderUnavailableException()
            : base()
        {
        }

        public ProviderUnavailableException(string message)
            : base(message)
        {
        }

        public ProviderUnavailableException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// This constructor rebuilds the exception when it is deserialized.
        /// </summary>
        public ProviderUnavailableException(SerializationInfo info,
                                    StreamingContext context) : base(info, context)
        { }
    }
}
