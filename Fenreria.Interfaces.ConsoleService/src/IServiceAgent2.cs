using System.Collections.Generic;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// V5 data server agent interface.
    /// </summary>
    public interface IServiceAgent2
    {
        /// <summary>
        /// A list of active data servers
        /// </summary>
        IReadOnlyList<DataServerInstance> ActiveDataServers { get; }

        /// <summary>
        /// Gets the data server instance associated with the given <paramref name="request"/>. The service agent
        /// will attempt to the load the data server in-process, if possible.  In the case where the data server
        /// is not available in-process (e.g. not running in EAM mode), the function will attempt to load the data
        /// server in V5 mode (if <paramref name="request"/>.<see cref="DataServerRequest.AppVersion"/> == "5.0")
        /// </summary>
        /// <param name="request">The identification or camera enumerator.</param>
        /// <returns>If V5 mode, returns a data server implementing <code>IDataServer</code>, otherwise returns a data server algorithm implementing <code>ILoadDataServer</code>.</returns>
        object RequestDataServer(DataServerRequest request);
        /// <summary>
        /// Gets the data server instance associated with the given <paramref name="request"/>. The service agent
        /// will attempt to the load the data server in-process, if possible.  In the case where the data server
        /// is not available in-process (e.g. not running in EAM mode), the function will attempt to load the data
        /// server in V5 mode (if <paramref name="request"/>.<see cref="DataServerRequest.AppVersion"/> == "5.0")
        /// </summary>
        /// <param name="request">The identification or camera enumerator.</param>
        /// <param name="lifetimeNotifier">Used to notify the channel if the sub-process server exits</param>
        /// <returns>If V5 mode, returns a data server implementing <code>IDataServer</code>, otherwise returns a data server algorithm implementing <code>ILoadDataServer</code>.</returns>
        object RequestDataServer(DataServerRequest request, IDataServerLifetimeNotifier lifetimeNotifier);
    }
}
