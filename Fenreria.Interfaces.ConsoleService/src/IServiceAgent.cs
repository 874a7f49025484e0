using System.Collections.Generic;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// V5 data server agent interface.
    /// </summary>
    public interface IServiceAgent
    {
        /// <summary>
        /// A list of instantiated data servers in V5 mode.
        /// </summary>
        Dictionary<string, DataServerStruct> GetDataServers { get; }

        /// <summary>
        /// Gets the data server instance associated with the <paramref name="dsInfoString"/>. The service agent
        /// will attempt to the load the data server in-process, if possible.  In the case where the data server
        /// is not available in-process (e.g. not running in EAM mode), the function will attempt to load the data
        /// server in V5 mode (if <paramref name="version"/> == "5.0")
        /// </summary>
        /// <param name="dsInfoString">The identification or camera enumerator.</param>
        /// <param name="version">The identifier for the version being used when in in-process (EAM) mode; 5.0 to load in V5 mode, prior out-of-process versions for EAM mode.</param>
        /// <returns>If V5 mode, returns a data server implementing <code>IDataServer</code>, otherwise returns a data server algorithm implementing <code>ILoadDataServer</code>.</returns>
        object GetDataServer(string dsInfoString, string version);
    }
}
