/*
 * Selects one of the compatible data sources and exposes its info, raw data source trunk,
 * connection and online state; it is disposable, so its owner must dispose it.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;
using System.Collections.Generic;

namespace Fenreria.Interfaces.DataSource
{
    public interface ISourceSelectConnect : IDisposable, ISupportServerChange
    {
        IList<IDSInfo> CompatibleDataSources { get; }
        void SelectDataSource(IDSInfo info);
        ICoreLogicTrunk RawDataSourceTrunk { get; }
        IDSInfo DataSourceInfo { get; }
        bool ProviderConnected { get; }
        bool Online { get; }
    }
}
