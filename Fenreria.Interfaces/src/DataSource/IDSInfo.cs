/*
 * Describes one data source by name, file, machine, model, serial number, options and network
 * settings; IComparable lets lists of sources be sorted.
 */
using Fenreria.Interfaces.RawDataSource;
using System;

namespace Fenreria.Interfaces.DataSource
{
    public interface IDSInfo: IComparable
    {
        string DataSourceName { get; set; }
        string FileName { get; set; }
        string MachineName { get; set; }
        string ModelNumber { get; set; }
        string SerialNumber{ get; set; }
        DSOptions Options { get; set; }
        /// <summary>
        /// Takes whether the name is built for a network query, so the same source can be shown two
        /// ways.
        /// </summary>
        string DisplayName(bool isNetworkQuery);
        bool Equals(object o);

        string SubnetMask { get; set; }
        string Gateway { get; set; }
        string ToString();

    }
}
