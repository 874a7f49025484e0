/*
 * Adds per-model flags to the PGR raw data source: IsSP300 and IsSP932 are read-only, and the
 * other model flags and Mode7 can be set.
 */
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PGRCamera;

public interface IPGR2RawDataSource : IPGRRawDataSource
{
    bool IsSP300 { get; }

    bool IsSP907 { get; set; }

    bool IsSP928 { get; set; }

    bool IsSP920 { get; set; }

    bool IsSP920s { get; set; }

    bool IsSP932 { get; }

    bool Mode7 { get; set; }
}
