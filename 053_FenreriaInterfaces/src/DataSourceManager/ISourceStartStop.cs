using System;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.DataSourceManager
{
    /// <summary>
    /// Paused is 0, so it is the default value of an unset status.
    /// </summary>
    public enum DataSourceStatus { Paused, Running, Unavailable,
        // A source on its way to a stop, which the second program's ring-core processor (034) waits out.
        Stopping,
        // A source whose device lost its connection, and one being taken away (the second program's screens, 022).
        DeviceConnectionError,
        Ejecting,
        // The names that 033's consumer sets and its ultracal and exposure setup read: no source is
        // online, or one is there and not running.
        Offline = Unavailable, Ready = Paused, Stopped = Paused,
        // The names that the second program's client (018, 022) uses.
        Started = Running, Capturing = Running, NotCapturing = Paused,
        // The names that the logger (052) uses.
        Connected = Running, DS_START = Running, DS_PAUSE = Paused, DS_STOP = Stopped, Disconnected = Unavailable }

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
