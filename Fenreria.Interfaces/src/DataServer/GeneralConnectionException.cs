/*
 * Declares a serializable exception that derives straight from Exception, so a handler for
 * InvalidOperationException does not catch it.
 */
using System;

using System.Runtime.Serialization;
namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// Exception describing connection server related errors.  Derived from the general connection exception.
    /// </summary>
    [Serializable]
    public class GeneralConnectionException : Exception
    {
        public GeneralConnectionException()
        {
        }

        public GeneralConnectionException(string message)
            : base(message)
        {
        }

        public GeneralConnectionException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// Rebuilds the exception from the stored data when it is deserialized.
        /// </summary>
        public GeneralConnectionException(SerializationInfo info,
                                    StreamingContext context) : base(info, context)
        { }
    }
}
