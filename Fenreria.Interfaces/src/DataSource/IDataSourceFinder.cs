/*
 * Finds data sources, locally or on a named computer, and computers in a network domain; the last
 * enumerated list stays readable, and model filter strings are exposed.
 */
using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{

    public interface IDataSourceFinder : ISupportServerChange
    {
        IReadOnlyList<IDSInfo> LastEnumeratedDataSources { get; }
        IList<string> EnumerateComputersOnNetwork(string domain);
        IList<IDSInfo> EnumerateDataSources();
        IList<IDSInfo> EnumerateDataSources(string computer);
        IList<string> ModelFilter();
    }
}
