/*
 * Holds one shared string naming the network search list section.
 */
namespace Fenreria.DataSource.UI
{
    internal static class DataSourceDefine
    {
        public static string NETWORK_SEARCH_LIST_SECTION = "NetworkSearchList";
    }
}
