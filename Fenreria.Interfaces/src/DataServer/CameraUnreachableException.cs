using System;

namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// The data source asked for does not answer (a network camera that cannot be reached); its message says why
    /// (018 shows it).
    /// </summary>
    public class CameraUnreachableException : Exception
    {
        public CameraUnreachableException(string message)
            : base(message)
        {
        }
    }
}
