using System.Collections.Generic;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;

namespace Fenreria.Source.FileConsole
{
    /// <summary>
    /// Implementation of the interface IRawDataSourceEnumerator from Fenreria.Interfaces.RawDataSource.IRawDataSourceEnumerator
    /// </summary>
    public class FCRawDataSourceEnumerator : SingletonRefObject, IRawDataSourceEnumerator
    {
        /// <summary>
        /// Method of the interface IRawDataSourceEnumerator
        /// </summary>
        public IList<IDSInfo> EnumerateDataSources()
        {
            // This source only ever reports the FileConsole entry; a new list is built on each
            // call, so callers may change it without affecting later calls.
            return new List<IDSInfo>()
            {
                KnownDataSources.FileConsole,
            };
        }
    }
}
