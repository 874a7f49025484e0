/*
 * Base exception for camera errors; each constructor just forwards its arguments to Exception.
 */
using System;

namespace Fenreria.Interfaces.Talnezo
{
    [System.Serializable()]
    public class TalnezoCameraException : Exception
    {
        public TalnezoCameraException():base() { }
        public TalnezoCameraException(string message) : base(message) { }
        /// <summary>
        /// errorCode is stored as the InnerException, not as a numeric code.
        /// </summary>
        public TalnezoCameraException(string message, Exception errorCode) : base(message, errorCode) { }
    }
}
