using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;

namespace RingCoreProfiler.UI;

/// <summary>
/// Keeps the data source section of the last loaded setup so that the state of a source attached
/// later can still be found.
/// </summary>
public class RingCoreSetupPersistenceManager : SetupPersistenceManager
{
    private IPersistentStateDictionary _dataSourceState;

    public RingCoreSetupPersistenceManager(IPersistenceFactory persistenceFactory,
                                        IPersistSettings persister, 
                                        IDataSourceController dataSourceController,
                                        IStateBroadcaster stateBroadcaster) : base(persistenceFactory, persister, dataSourceController, stateBroadcaster)
    {
    }

    protected override IPersistentStateDictionary GetDataSourceStateToSave()
    {
        // Saving clears the cached state from the last load, so that later lookups fall back to
        // the base class.
        _dataSourceState = null;
        return base.GetDataSourceStateToSave();
    }

    protected override IPersistentStateDictionary GetSavedDataSourceState(IDSInfo dataSource)
    {
        // Looks up by data source name in the cached section. If nothing has been loaded or no
        // entry exists for that name, the base class lookup is used.
        var dataSourceState = _dataSourceState?[dataSource.DataSourceName] as IPersistentStateDictionary;
        if (dataSourceState != null)
        {
            return dataSourceState;
        }

        return base.GetSavedDataSourceState(dataSource);
    }


    // We need to re-save data source state in the setup because if that data source is attached after loading the setup, we won't be able to load the data source state from the setups new frame format
    // without having the frame data, but if we don't resave the data source state then we could save a setup where the configuration being saved will not load on the next attach.
    protected override IPersistentStateDictionary GetSavedState(string file)
    {
        var dataState = base.GetSavedState(file);

        // Caches the "DataSource" section on every load, replacing whatever was cached before.
        _dataSourceState = dataState.GetStateAtPath(SettingPath.Create("DataSource"));

        return dataState;
    }

    protected override IPersistentStateDictionary GetStateToSave()
    {
        var dataState = base.GetStateToSave();
        // With no current data source, the "DataSource" section from the last load is saved again.
        if (DataSourceController.CurrentDataSource != null)
        {
            var dsState = GetDataSourceStateToSave();
            if (dsState != null)
            {
                // Stores the state under "DataSource" and the source name, the same path that
                // GetSavedState reads back.
                dataState.SetKeyAtPath(SettingPath.Create("DataSource"), DataSourceController.CurrentDataSource.DataSourceName, dsState);
            }
        }
        else if (_dataSourceState != null)
        {
            dataState["DataSource"] = _dataSourceState;
        }
        return dataState;
    }
}
