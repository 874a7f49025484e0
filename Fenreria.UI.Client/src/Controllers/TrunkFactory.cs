using System;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// Finds the trunks under the program's instance trunk: the data source trunk, the result engine, and the raw
    /// data source trunk of the source that the data source trunk has selected.
    /// </summary>
    public class TrunkFactory : ITrunkFactory
    {
        public const string DataSourceTrunkKey = "DATA_SOURCE_TRUNK";
        public const string ResultEngineKey = "RESULT_ENGINE";
        public const string SourceSelectConnectKey = "SOURCE_SELECT_CONNECT";

        private readonly ICoreLogicTrunk _instanceTrunk;

        public TrunkFactory(ICoreLogicTrunk instanceTrunk)
        {
            _instanceTrunk = instanceTrunk ?? throw new ArgumentNullException(nameof(instanceTrunk));
        }

        public ICoreLogicTrunk GetTrunk(CoreLogicType type)
        {
            switch (type)
            {
                case CoreLogicType.DataSource:
                    return _instanceTrunk.GetInterface<ICoreLogicTrunk>(DataSourceTrunkKey);
                case CoreLogicType.ResultEngine:
                    return _instanceTrunk.GetInterface<ICoreLogicTrunk>(ResultEngineKey);
                case CoreLogicType.Observed:
                    return GetTrunk(CoreLogicType.DataSource)?.GetInterface<ISourceSelectConnect>(SourceSelectConnectKey)?.RawDataSourceTrunk;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        // The result engine is no trunk, so GetTrunk cannot hand it out; it is fetched by its own interface.
        public ISupportGetInterfaceX GetSupportInterface(CoreLogicType type) =>
            type == CoreLogicType.ResultEngine ? _instanceTrunk.GetInterface<ISupportGetInterfaceX>(ResultEngineKey) : GetTrunk(type);

        public ISupportServerChange GetSupportServer(CoreLogicType type) => GetTrunk(type);
    }
}
