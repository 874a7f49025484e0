namespace Fenreria.DataServer
{
    using System;

    /// <summary>
    /// The arguments of an <see cref="ITimer.Tick"/>.
    /// </summary>
    public class TimerEventArgs : EventArgs
    {
    }
}
