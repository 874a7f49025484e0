/*
 * Decides which data sources support user-controlled smear correction. The coordinator uses it as
 * its matcher.
 */
namespace Fenreria.DataSource;

using Fenreria.Interfaces.DataSource;

public sealed class SmearCorrectionDataSourceFilter : IDataSourceMatcher
{
    /// <summary>
    /// The only test is the source model reported by dsInfo. No other property is checked.
    /// </summary>
    public bool IsMatch(IDSInfo dsInfo) => dsInfo.IsSP920() ||
                                           dsInfo.IsSP920s() ||
                                           dsInfo.IsSP920g() ||
                                           dsInfo.IsSP300() ||
                                           dsInfo.IsSP907() ||
                                           dsInfo.IsSP928() ||
                                           dsInfo.IsLt665() ||
                                           dsInfo.IsL11059() ||
                                           dsInfo.IsFileConsole();
}
