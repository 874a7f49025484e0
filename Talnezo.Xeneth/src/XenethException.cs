/*
 * Defines exceptions that carry an XErrorCodes value alongside the message, with a subclass that
 * fixes both the message and the code for an invalid camera handle.
 */
using System;
using System.Runtime.Serialization;

namespace Talnezo.Xeneth
{
    [Serializable()]
    public class XenethException: Exception
    {
        public XenethException(string message, XErrorCodes errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Deserialization constructor that hands the stored state to the base Exception.
        /// </summary>
        protected XenethException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public XErrorCodes ErrorCode { get; set; }
    }

    public class InvalidHandleXenethException : XenethException
    {
        /// <summary>
        /// The message and the code are fixed here, so callers pass nothing.
        /// </summary>
        public InvalidHandleXenethException() : base("Invalid camera handle.", XErrorCodes.InvalidHandle)
        { }

        protected InvalidHandleXenethException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
