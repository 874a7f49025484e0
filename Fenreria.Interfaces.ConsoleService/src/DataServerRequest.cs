using System;
using System.Collections.Generic;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// A request for a data server instance
    /// </summary>
    [Serializable]
    public class DataServerRequest : IEquatable<DataServerRequest>
    {
        private const string ENUMERATOR_DS_NAME = "enumerator";
        private const string FILE_CONSOLE_DS_NAME = "FileConsole";
        private const string BEAMMAKER_DS_NAME = "BeamMaker";

        private DataServerRequest(string dsInfo, string appPrefix, Version appVersion)
        {
            DsInfo = dsInfo;
            // Example: "_BGP_" is stored as "BGP". Equality and hashing use this trimmed form, and
            // a null prefix throws here.
            AppPrefix = appPrefix.Trim('_');
            AppVersion = appVersion;

            // Computed once at construction from DsInfo; the public setter can override it
            // afterwards. Empty info, or info containing FileConsole or BeamMaker
            // case-insensitively, needs its own server.
            RequiresOwnDataServer = string.IsNullOrEmpty(dsInfo)
                                    || IsDataSourceMatch(FILE_CONSOLE_DS_NAME)
                                    || IsDataSourceMatch(BEAMMAKER_DS_NAME);
        }

        /// <summary>
        /// The requested DS name
        /// </summary>
        public string DsInfo { get; }

        /// <summary>
        /// The requested application prefix
        /// </summary>
        public string AppPrefix { get; }

        /// <summary>
        /// The requested application version
        /// </summary>
        public Version AppVersion { get; }

        /// <summary>
        /// Whether the request requires a data server of its own
        /// </summary>
        public bool RequiresOwnDataServer { get; set; }

        /// <inheritdoc />
        public bool Equals(DataServerRequest other)
        {
            // RequiresOwnDataServer is left out of equality and hashing, so requests differing
            // only in that flag count as the same key.
            return other != null
                   && DsInfo == other.DsInfo
                   && AppPrefix == other.AppPrefix
                   && EqualityComparer<Version>.Default.Equals(AppVersion, other.AppVersion);
        }

        /// <summary>
        /// Creates a new instance of <see cref="DataServerRequest"/>
        /// </summary>
        public static DataServerRequest CreateForDataSource(string dsInfo, string appName, Version appVersion)
        {
            return new DataServerRequest(dsInfo, appName, appVersion);
        }

        /// <summary>
        /// Creates a new instance of <see cref="DataServerRequest"/>
        /// </summary>
        public static DataServerRequest CreateForEnumeration(string appName, Version appVersion)
        {
            return new DataServerRequest(ENUMERATOR_DS_NAME, appName, appVersion);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as DataServerRequest);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash combines exactly the fields Equals compares, keeping equal requests on
            // equal hashes. Overflow wraps because the project's default is unchecked arithmetic.
            var hashCode = 300321412;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DsInfo);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AppPrefix);
            hashCode = hashCode * -1521134295 + EqualityComparer<Version>.Default.GetHashCode(AppVersion);
            return hashCode;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // A null or empty DsInfo would leave a leading dash, which is trimmed. Example:
            // "-BGP-5.0" becomes "BGP-5.0".
            return $"{DsInfo}-{AppPrefix}-{AppVersion}".TrimStart('-');
        }

        private bool IsDataSourceMatch(string dataSourceName)
        {
            return DsInfo?.IndexOf(dataSourceName, StringComparison.OrdinalIgnoreCase) > -1;
        }
    }
}
