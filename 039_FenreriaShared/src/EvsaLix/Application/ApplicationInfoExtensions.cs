using System.IO;

namespace EvsaLix.Application
{
    /// <summary>
    /// Extension helpers that derive version text and user folders from IApplicationInfo.
    /// </summary>
    public static class ApplicationInfoExtensions
    {
        /// <summary>
        /// Gets the name of the data server version.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>The major.minor.build string.</returns>
        public static string GetDataServerVersion(this IApplicationInfo applicationInfo)
        {
            // Only three parts are used, so version 2.5.1234.7 gives "2.5.1234" and the revision
            // is dropped.
            return string.Format(
                "{0}.{1}.{2}",
                applicationInfo.VersionInfo.Version.Major,
                applicationInfo.VersionInfo.Version.Minor,
                applicationInfo.VersionInfo.Version.Build);
        }

        public static string GetCustomCalculationsDirectory(this IApplicationInfo applicationInfo)
        {
            // Returns an empty string when no user documents folder is set, so callers must check
            // before using the path.
            return string.IsNullOrEmpty(applicationInfo.DirectoryInfo.UserDocuments) ? string.Empty :
                Path.Combine(applicationInfo.DirectoryInfo.UserDocuments, "CustomCalculations");
        }
    }
}
