using System;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.DataSourceManager
{
    /// <summary>
    /// Paused is 0, so it is the default value of an unset status.
    /// </summary>
    public enum DataSourceStatus { Paused, Running, Unavailable,
        // The status during which the Quabevel user interface (101) disables its panels.
        Recording,
        // A report being printed, during which the ultracal buttons (087) are disabled.
        Printing,
        // A source on its way to a stop, which the second program's ring-core processor (034) waits out.
        Stopping,
        // A source whose device lost its connection, and one being taken away (the second program's screens, 022).
        DeviceConnectionError,
        Ejecting }

    /// <summary>
    /// Starts and stops the source. Exception holds the error raised by the source.
    /// </summary>
    public interface ISourceStartStop : ISupportServerChange
    {
        void Start();
        void Stop();
        DataSourceStatus Status { get; }
        Exception Exception { get; }
    }
}
