
/*
 * Lists the outcomes a series-data load can report: success, an invalid name or units, or no data.
 */
namespace Fenreria.Charts.UI
{
    internal enum LoadSeriesDataResult
    {
        Success,

        InvalidNameOrUnits,

        NoData,
    }
}
