using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using RingCoreProfiler.Interfaces;

namespace RingCoreProfiler.DataSource
{
    /// <summary>
    /// The interface keys that the second program's data source trunk and simulator ask for, under the names that
    /// the trunks register them: the data source trunk's, the ring-core simulator's, and the simulated beam source's
    /// (its raw data source and beam, Laguerre and noise generators).
    /// </summary>
    internal static class IF
    {
        public const string CAPTURE = nameof(DataSourceInterfaces.CAPTURE);
        public const string DATA_SOURCE_FINDER = nameof(DataSourceInterfaces.DATA_SOURCE_FINDER);
        public const string CHANNEL_BUILDER = nameof(DataSourceInterfaces.CHANNEL_BUILDER);
        public const string BLOOMING_CORRECTION = nameof(DataSourceInterfaces.BLOOMING_CORRECTION);
        public const string SOURCE_SELECT_CONNECT = nameof(DataSourceInterfaces.SOURCE_SELECT_CONNECT);
        public const string RINGCORESIMULATOR = nameof(RingCoreInterfaces.RINGCORESIMULATOR);
        public const string RAW_DATA_SOURCE = nameof(RawDataSourceInterfaces.RAW_DATA_SOURCE);
        public const string BEAMMAKER = nameof(BeamMakerInterfaces.BEAMMAKER);
        public const string LAGUERRE = nameof(BeamMakerInterfaces.LAGUERRE);
        public const string NOISE = nameof(BeamMakerInterfaces.NOISE);
    }
}
