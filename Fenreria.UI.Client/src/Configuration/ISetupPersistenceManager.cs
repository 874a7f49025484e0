/*
 * Setup file persistence that exposes its broadcaster and data source controller, saves data
 * source state and compares the setup with a file.
 */
using EvsaLix.UI.Configuration;
using Fenreria.UI.Client.Controllers;


namespace Fenreria.UI.Client.Configuration
{
    public interface ISetupPersistenceManager : IFileProxy
    {
        IStateBroadcaster StateBroadcaster { get; }
        IDataSourceController DataSourceController { get; }
        void SaveDataSourceState();
        bool SetupDiffersFrom(string file);
    }
}
