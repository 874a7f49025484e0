namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// A class that writes to a logger that it is handed.
    /// </summary>
    public interface IAppLoggerConsumer
    {
        void UseLogger(IAppLogger logger);
    }
}
