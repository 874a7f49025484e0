using System.Collections.Generic;
using EvsaLix.Extensions;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;

namespace Fenreria.Interfaces.Talnezo
{
    /// <summary>
    /// Talnezo Data Source Enumerator interface
    /// </summary>
    public interface ITalnezoRawDataSourceEnumerator : IRawDataSourceEnumerator
    {
        /// <summary>
        /// Enumerates available data sources
        /// </summary>
        /// <param name="force">If FALSE, then an attempt to enumerate
        /// is made every second only. If TRUE, then an attempt to enumerate
        /// is made immediately</param>
        /// <returns>List of remaining data sources</returns>
        IList<IDSInfo> EnumerateDataSources(bool force);
    }
}
