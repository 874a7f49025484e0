namespace Fenreria.DataServer
{
    /// <summary>
    /// Creates the timers that ContinuousEnumeratingDataServer is handed.
    /// </summary>
    public interface ITimerFactory
    {
        ITimer CreateTimer();
    }
}
