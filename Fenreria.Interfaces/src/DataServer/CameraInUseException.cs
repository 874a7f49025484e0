using System;
using EvsaLix.Application;

namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// The data source asked for is held by another application, named by InUseApplication
    /// (039's ConsoleExceptionHelper finds it in the data server's message; 018 shows it).
    /// </summary>
    public class CameraInUseException : Exception
    {
        public CameraInUseException(ApplicationTypes inUseApplication)
            : base("Camera already in use: " + inUseApplication)
        {
            InUseApplication = inUseApplication;
        }

        public ApplicationTypes InUseApplication { get; }
    }
}
