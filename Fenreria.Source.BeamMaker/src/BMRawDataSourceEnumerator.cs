/*
 * Reports a single available raw data source, KnownDataSources.BeamMaker, in a new one-item list
 * on each call.
 */
using System.Collections.Generic;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Shared;
using Fenreria.TreePattern;

namespace Fenreria.Source.BeamMaker
{
    class BMRawDataSourceEnumerator : SingletonRefObject, IRawDataSourceEnumerator
    {
        public IList<IDSInfo> EnumerateDataSources()
        {
            return new List<IDSInfo>{ KnownDataSources.BeamMaker};
        }
    }
}
