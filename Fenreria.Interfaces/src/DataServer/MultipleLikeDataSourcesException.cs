using System;

using System.Runtime.Serialization;
namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// Exception describing a condition where multiple otherwise identical data sources are 
    /// discovered to be public.
    /// </summary>
    [Serializable]
    public class MultipleLikeDataSourcesException : ProviderUnavailableException
    {
        /// <summary>
        /// Derives from ProviderUnavailableException, so handlers for an unavailable provider also
        /// catch the case of duplicate data sources.
        /// </summary>
        public MultipleLikeDataSourcesException()
            : base()
        {
        }

        public MultipleLikeDataSourcesException(string message)
            : base(message)
        {
        }

        public MultipleLikeDataSourcesException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// This constructor rebuilds the exception when it is deserialized; it passes the data up
        /// to the base type's serialization constructor.
        /// </summary>
        public MultipleLikeDataSourcesException(SerializationInfo info,
                                    StreamingContext context) 
            : base(info, context)
        { }
    }
}
