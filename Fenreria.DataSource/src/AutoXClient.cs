/*
 * Mirrors the AutoX state held by the current data source's EGB server for clients of the core
 * trunk. ConnectToServer follows CONSUMER to its raw data-source trunk and registers an
 * AutoXRouter with EGB_SERVER; it returns quietly when any link is missing, leaving the cached
 * flags as they were, and runs again on each data-source change. Router notifications update the
 * cached on and enabled flags and are re-broadcast to this object's own callbacks.
 */
using System;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource;

public class AutoXClient : IAutoXNotification, ISupportServerChange
{
    private ICoreLogicTrunk _coreObs;
    private AutoXRouter _autoXRouter;
    private string _uniqueKey;
    private ServerChangeCollection<IAutoXChange> _callbackImp;
    private bool _autoXOn;
    private bool _autoXEnabled;
    public AutoXClient(ICoreLogicTrunk coreTrunk)
    {
        Guid guid = Guid.NewGuid();
        _uniqueKey = guid.ToString();
        _callbackImp = new ServerChangeCollection<IAutoXChange>();
        _coreObs = coreTrunk;
        if (_coreObs.GetInterfaceX("SOURCE_SELECT_CONNECT") is not ISupportServerChange supportServerChange)
        {
            throw new AutoXException("AutoXClient is unable to register for Data Source changes");
        }
        DataSourceChangeRouter dataSourceChangeRouter = new DataSourceChangeRouter();
        dataSourceChangeRouter.DSChanged += DataSourceChanged;
        supportServerChange.AddCallback(dataSourceChangeRouter);
        _autoXRouter = new AutoXRouter();
        _autoXRouter.AutoXChanged += AutoXChanged;
        _autoXRouter.AutoXEnableChanged += AutoXEnableChanged;
        ConnectToServer();
    }
    private void ConnectToServer()
    {
        if (_coreObs.GetInterfaceX("CONSUMER") is not IConsumer consumer)
        {
            return;
        }
        ICoreLogicTrunk rawDataSourceTrunk = consumer.RawDataSourceTrunk;
        if (rawDataSourceTrunk == null)
        {
            return;
        }
        if (rawDataSourceTrunk.GetInterfaceX("EGB_SERVER") is not ISupportServerChange supportServerChange)
        {
            return;
        }
        supportServerChange.AddCallback(_autoXRouter);
        // Pushes the server's current state at once so the cached flags match before the next
        // change.
        supportServerChange.EventRefresh(_autoXRouter);
    }
    private void AutoXChanged(object sender)
    {
        // Callbacks run under the same lock that AddCallback and RemoveCallback take.
        _autoXOn = (sender as IAutoXNotification).AutoXInProcess;
        lock (_callbackImp)
        {
            _callbackImp.CallAll(delegate (IAutoXChange cb)
            {
                cb.AutoXChange(this);
            });
        }
    }
    private void AutoXEnableChanged(object sender)
    {
        _autoXEnabled = (sender as IAutoXNotification).AutoXEnabled;
        lock (_callbackImp)
        {
            _callbackImp.CallAll(delegate (IAutoXChange cb)
            {
                cb.AutoXEnableChange(this);
            });
        }
    }
    public bool AutoXInProcess
    {
        get
        {
            return _autoXOn;
        }
    }
    public bool AutoXEnabled
    {
        get
        {
            return _autoXEnabled;
        }
        set
        {
        }
    }
    public void DataSourceChanged(object sender)
    {
        ConnectToServer();
    }
    public bool AddCallback(IServerChange callback)
    {
        lock (_callbackImp)
        {
            return _callbackImp.AddCallback(callback as IAutoXChange);
        }
    }
    public bool RemoveCallback(IServerChange callback)
    {
        lock (_callbackImp)
        {
            return _callbackImp.RemoveCallback(callback as IAutoXChange);
        }
    }
    /// <summary>
    /// Only IAutoXChange callbacks receive the current state, on first, then enabled.
    /// </summary>
    public void EventRefresh(IServerChange callback)
    {
        if (callback is not IAutoXChange)
        {
            return;
        }
        (callback as IAutoXChange).AutoXChange(this);
        (callback as IAutoXChange).AutoXEnableChange(this);
    }
}
