namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// V5 data reader.
    /// </summary>
    public interface ILoadDataServer
    {
        /// <summary>
        /// Cleanly shuts down the V5 Data Server process.
        /// </summary>
        void ShutDown();
    }
}
