/*
 * Holds one shared trace helper over the "Fenreria.DataSource.Trace" trace source, built by the
 * static constructor, and writes a data source's name fields as one line of trace text.
 */
using System.Text;

using EvsaLix.Diagnostics;

using Fenreria.Interfaces.DataSource;

namespace Fenreria.DataSource
{
    public static class DataSourceTrace
    {
        static DataSourceTrace()
        {
            Helper = new TraceHelper(new System.Diagnostics.TraceSource("Fenreria.DataSource.Trace"));
        }
        public static TraceHelper Helper { get; private set; }

        public static void AddDataSourceToTrace(StringBuilder traceBuilder, IDSInfo dsInfo)
        {
            traceBuilder.AppendLine("name=" + dsInfo.DataSourceName + ";serial=" + dsInfo.DataSourceName);
        }

    }
}
