using System;
using EvsaLix.Diagnostics;
using Fenreria.DataSource;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Source.TalnezoCamera
{
    static class TalnezoTrace
    {
        internal static TraceHelper Helper { get { return DataSourceTrace.Helper; } }
        /// <summary>
        /// Builds a multi-line trace message tagged datasource=talnezo, with the data source line
        /// only when dsInfo is given. Trim drops the trailing newline left by AppendLine.
        /// </summary>
        internal static string GetTalnezoTrace(string message, IDSInfo dsInfo = null)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(message);
            sb.AppendLine("\tdatasource=talnezo");
            if (dsInfo != null)
            {
                sb.Append("\t"); DataSourceTrace.AddDataSourceToTrace(sb, dsInfo);
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Same layout as GetTalnezoTrace plus a final property=...;value=... line. The values go in
        /// as given, without escaping.
        /// </summary>
        internal static string GetTalnezoPropertyTrace(string message, string property, string value,
                                                          IDSInfo dsInfo = null)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(message);
            sb.AppendLine("\tdatasource=talnezo");
            if (dsInfo != null)
            {
                sb.Append("\t"); DataSourceTrace.AddDataSourceToTrace(sb, dsInfo);
            }
            sb.Append("\tproperty=" + property + ";" + "value=" + value);
            return sb.ToString().Trim();
        }
    }
}
