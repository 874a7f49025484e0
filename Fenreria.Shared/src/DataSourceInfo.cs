/*
 * Serializable descriptor of one data source: machine, name, serial, model, file name, subnet,
 * gateway and options. ToString gives a tilde-separated identity string. FromString parses it
 * back, and CompareTo and Equals(object) compare by it. Equals(DataSourceInfo) compares fields
 * instead and includes ModelNumber, which neither the string form nor GetHashCode uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Fenreria.Interfaces.DataSource;

namespace Fenreria.Shared
{
    [Serializable]
    public class DataSourceInfo : IDSInfo, IComparable, IEquatable<DataSourceInfo>
    {

        public DataSourceInfo() : this(string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Null arguments become empty strings, the machine is the local machine name, and the file
        /// name is empty.
        /// </summary>
        public DataSourceInfo(string dataSourceName, string serialNumber, string modelNumber)
            : this(Environment.MachineName, dataSourceName ?? string.Empty, serialNumber ?? string.Empty, string.Empty, modelNumber ?? string.Empty)
        {
        }

        public DataSourceInfo(string machineName, string dataSourceName, string serialNumber, string fileName, string modelNumber)
        {
            MachineName = machineName;
            DataSourceName = dataSourceName;
            SerialNumber = serialNumber;
            ModelNumber = modelNumber;
            _options = DSOptions.None;
            FileName = fileName;
        }

        #region IDSInfo Members
    
        public string MachineName { get; set; }

        public string DataSourceName { get; set; }

        public string ModelNumber { get; set; }
        
        public string SerialNumber { get; set;
        }

        public string FileName { get; set; }
        
        public string SubnetMask { get; set;
        }

        public string Gateway { get; set;
        }

        private DSOptions _options;
        public DSOptions Options
        {
            get { return _options; }
            set { _options = value; }
        }

        #endregion

        /// <summary>
        /// Returns the name alone for the two built-in descriptors and otherwise appends " #" and
        /// the serial, e.g. "SP920 #1234"; an empty serial still gives a trailing " #".
        /// </summary>
        public string DisplayName(bool isNetworkQuery)
        {
            var buffer = new StringBuilder();

            if (DataSourceName != null)
            {
                buffer.Append(DataSourceName);
            }

            if (DataSourceName == KnownDataSources.BeamMaker.DataSourceName || DataSourceName == KnownDataSources.FileConsole.DataSourceName)
            {
                return buffer.ToString();
            }

            if (SerialNumber != null)
            {
                buffer.Append(" #" + SerialNumber);
            }

            return buffer.ToString();
        }


        #region IComparable Members

        /// <summary>
        /// Returns -2 for null and -1 for anything not an IDSInfo; otherwise compares the ToString
        /// forms ordinally, so two descriptors differing only in model number or subnet compare as
        /// equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return -2;

            if (obj is IDSInfo == false)
                return -1;

            if (ToString() != obj.ToString())
                return string.CompareOrdinal(ToString(), obj.ToString());

            return 0;
        }

        #endregion

        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Passed an object mirroring behavior of framework object.")]
        public override bool Equals(object o)
        {
            // Any IDSInfo whose string form matches counts as equal, whatever its concrete type.
            return CompareTo(o) == 0;
        }

        public override string ToString()
        {
            // Options appear only when ActiveOnNetwork, e.g.
            // "PC1~SP920~1234~Fenreria.Source.PGR2.dll", versus
            // "ActiveOnNetwork~PC1~SP920~1234~Fenreria.Source.PGR2.dll".
            return _options != DSOptions.ActiveOnNetwork
                ? MachineName + "~" + DataSourceName + "~" + SerialNumber + "~" + FileName
                : string.Format("{0}~{1}~{2}~{3}~{4}", _options, MachineName, DataSourceName, SerialNumber, FileName);
        }

        public bool Equals(DataSourceInfo other)
        {
            return other != null &&
                   MachineName == other.MachineName &&
                   DataSourceName == other.DataSourceName &&
                   ModelNumber == other.ModelNumber &&
                   SerialNumber == other.SerialNumber &&
                   FileName == other.FileName;
        }

        /// <summary>
        /// Accepts the five-part form with a leading option, parsed case-insensitively, or the
        /// four-part form without one; other part counts throw InvalidOperationException. The model
        /// number is set to the data source name, because the string does not carry the model.
        /// </summary>
        public static IDSInfo FromString(string dsInfo)
        {
            var parts = dsInfo.Split('~');

            DSOptions options = DSOptions.None;
            string machine, dsName, serialNumber, fileName;

            if (parts.Length == 5)
            {
                // An unparsable option leaves the enum's default value rather than throwing.
                Enum.TryParse(parts[0], true, out options);
                machine = parts[1];
                dsName = parts[2];
                serialNumber = parts[3];
                fileName = parts[4];
            }
            else if (parts.Length == 4)
            {
                machine = parts[0];
                dsName = parts[1];
                serialNumber = parts[2];
                fileName = parts[3];
            }
            else
            {
                throw new InvalidOperationException("The string was not in a recognized format.");
            }

            return new DataSourceInfo(machine, dsName, serialNumber, fileName, dsName)
            {
                Options = options
            };
        }

        /// <summary>
        /// Mixes only machine, name, serial and file name; null fields hash through the default
        /// comparer.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 357877619;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MachineName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DataSourceName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SerialNumber);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(FileName);
            return hashCode;
        }

    }
}
