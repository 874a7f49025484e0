using System.Runtime.Remoting.Messaging;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// An interface used for notifying if the data server died
    /// </summary>
    /// <remarks>
    /// Used to notify when the loaded data server process crashes and failed to deregister itself
    /// </remarks>
    public interface IDataServerLifetimeNotifier
    {
        /// <summary>
        /// Notifies the <see cref="IServiceAgent2"/> that the loaded data server process crashed
        /// </summary>
        [OneWay]
        void Crashed(DataServerRequest request);

        /// <summary>
        /// Notifies the <see cref="IServiceAgent2"/> that the loaded data server process exited
        /// </summary>
        [OneWay]
        void Exited(DataServerRequest request);
    }
}
