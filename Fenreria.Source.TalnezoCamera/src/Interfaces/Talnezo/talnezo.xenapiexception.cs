using System;

namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Catch blocks for TalnezoCameraException also catch this type, since it derives from it.
    /// </summary>
    [Serializable()]
    public class TalnezoAPIException : TalnezoCameraException
    {
        public TalnezoAPIException() : base() { }
        public TalnezoAPIException(string message) : base(message) { }
        public TalnezoAPIException(string message, Exception errorCode) : base(message, errorCode) { }
    }
}
