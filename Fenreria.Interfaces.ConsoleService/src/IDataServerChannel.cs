namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// An interface for interacting with a data server instance
    /// </summary>
    public interface IDataServerChannel 
    {
        /// <summary>
        /// Gets the IAcquireDataServer handle from the sub-process in version 5
        /// </summary>
        object GetDataServer();
    }
}
