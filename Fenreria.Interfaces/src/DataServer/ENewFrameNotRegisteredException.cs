using System;


namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// Exception describing the warning that an operation was performed before
    /// the data server registered for a callback. 
    /// </summary>
    [Serializable]
    public class ENewFrameNotRegisteredException : InvalidOperationException
    {
        /// <summary>
        /// Raised when an operation runs before the data server has registered its new-frame
        /// callback.
        /// </summary>
        public ENewFrameNotRegisteredException()
            : base()
        {
        }

        public ENewFrameNotRegisteredException(string message)
            : base(message)
        {
        }

        public ENewFrameNotRegisteredException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
