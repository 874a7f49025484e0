using System;

namespace Fenreria.Interfaces.Pyrocam.III
{
    /// <summary>
    /// Exception describing warnings arising from talking to the PyrocamIII
    /// </summary>
    [Serializable]
    public class PyrocamIIIException : Exception
    {
        /// <summary>
        /// Raised for warnings from PyrocamIII communication.
        /// </summary>
        public PyrocamIIIException()
        {
        }

        public PyrocamIIIException(string message)
            : base(message)
        {
        }

        public PyrocamIIIException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
