namespace Fenreria.DataServer
{
    using System;

    /// <summary>
    /// A one-shot timer that ContinuousEnumeratingDataServer re-arms after every tick.
    /// </summary>
    public interface ITimer : IDisposable
    {
        /// <summary>
        /// Raised once when the time given to <see cref="TickOnceAfter"/> has passed.
        /// </summary>
        event EventHandler<TimerEventArgs> Tick;

        /// <summary>
        /// True while a tick is pending.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Arms the timer to tick once after the given time.
        /// </summary>
        void TickOnceAfter(TimeSpan dueTime);
    }
}
