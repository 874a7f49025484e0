using System;
using System.Collections.Generic;
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Tests.Shared
{
    /// <summary>
    /// A data source selection service as the data source trunk's (033) keeps its listeners: in a
    /// ServerChangeCollection, told of each change and, on EventRefresh, of the current source.
    /// </summary>
    internal sealed class SourceSelection : ISourceSelectConnect, IPersistentUpdate
    {
        private readonly ServerChangeCollection<IDataSourceChange> _callbacks = new ServerChangeCollection<IDataSourceChange>();

        public IDSInfo DataSourceInfo { get; private set; }

        public IPersistentStateDictionary State { get; private set; } = new PersistentStateDictionary { ["Kept"] = true };

        public void SelectDataSource(IDSInfo info)
        {
            _callbacks.CallAll(cb => cb.DataSourceChanging(this));
            DataSourceInfo = info;
            _callbacks.CallAll(cb => cb.DataSourceChanged(this));
        }

        public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as IDataSourceChange);

        public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as IDataSourceChange);

        public void EventRefresh(IServerChange callback) => (callback as IDataSourceChange)?.DataSourceChanged(this);

        public IList<IDSInfo> CompatibleDataSources => new List<IDSInfo>();
        /// <summary> The selected source's trunk, as its data server holds it (none unless a test gives one). </summary>
        public ICoreLogicTrunk RawDataSourceTrunk { get; set; }
        public bool ProviderConnected => false;
        public bool Online => false;
        public void Dispose() { }

        public IPersistentStateDictionary GetState() => State;
        public void SetState(IPersistentStateDictionary nodes) => State = nodes;
        public void UpdateState(IPersistentStateDictionary nodes) { }
    }
}
