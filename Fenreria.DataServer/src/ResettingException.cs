/*
 * Exception carrying a message and an optional inner exception, with the protected serialization
 * constructor so it can be deserialized.
 */
using Fenreria.Interfaces.DataServer;
using System;
using System.Runtime.Serialization;

namespace Fenreria.DataServer
{
    public class ResettingException : Exception
    {
        public ResettingException() : base() { }
        public ResettingException(string message) : base(message) { }
        public ResettingException(string message, Exception innerException) : base(message, innerException) { }
        protected ResettingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
