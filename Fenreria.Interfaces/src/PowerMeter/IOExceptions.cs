/*
 * Declares three serializable power meter exceptions, each with a serialization constructor so
 * that it can be rebuilt from stored data. Two derive from InvalidOperationException and the third
 * derives from ArgumentException, so catch blocks written for either base type also catch them.
 */
using System;

using System.Runtime.Serialization;

namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// Because it derives from InvalidOperationException, a handler for that base type also catches
    /// it.
    /// </summary>
    [Serializable]
    public class PowerMeterNotSelectedException : InvalidOperationException
    {
        public PowerMeterNotSelectedException()
            : base()
        { }

        public PowerMeterNotSelectedException(string message)
            : base(message)
        { }

        public PowerMeterNotSelectedException(string message, Exception inner)
            : base(message, inner)
        { }

        public PowerMeterNotSelectedException(SerializationInfo info,
                                    StreamingContext context)
            : base(info, context)
        { }
    }


    /// <summary>
    /// It shares its base type with the exception above, so only a catch on the exact type
    /// separates the two.
    /// </summary>
    [Serializable]
    public class PowerMeterUnavailableException : InvalidOperationException
    {
        public PowerMeterUnavailableException()
            : base()
        { }

        public PowerMeterUnavailableException(string message)
            : base(message)
        { }

        public PowerMeterUnavailableException(string message, Exception inner)
            : base(message, inner)
        { }

        public PowerMeterUnavailableException(SerializationInfo info,
                                    StreamingContext context)
            : base(info, context)
        { }
    }


    [Serializable]
    public class PowerMeterArgumentException : ArgumentException
    {
        public PowerMeterArgumentException()
            : base()
        { }

        /// <summary>
        /// Passing only a message leaves ArgumentException's ParamName null.
        /// </summary>
        public PowerMeterArgumentException(string message)
            : base(message)
        { }

        public PowerMeterArgumentException(SerializationInfo info,
                                    StreamingContext context)
            : base(info, context)
        { }
    }
}
