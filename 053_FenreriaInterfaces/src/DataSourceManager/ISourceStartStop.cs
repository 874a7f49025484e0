using System;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces.DataSourceManager
{
    /// <summary>
    /// Paused is 0, so it is the default value of an unset status.
    /// </summary>
    public enum DataSourceStatus
    {
        Paused, Running, Unavailable,

        // The names that the logger (052) uses; a stopped source is neither paused nor unavailable.
        Stopped,
        Connected = Running, DS_START = Running, DS_PAUSE = Paused, DS_STOP = Stopped, Disconnected = Unavailable,
    }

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
