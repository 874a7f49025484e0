/*
 * Formats the application's version numbers as display strings and pulls the pre-release label out
 * of the informational version. Each method reads VersionInfo afresh and builds a new string; no
 * results are stored.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace EvsaLix.Application
{
    public static class ApplicationInfoExtensions
    {
        /// <summary>
        /// Group 1 takes major.minor.patch, group 2 the optional pre-release label, and groups 3 to
        /// 5 the commit count, branch and hash. For "1.4.2-beta.3+17.Branch.develop.Sha.0f3e",
        /// group 2 is "beta.3".
        /// </summary>
        private static readonly Regex InformationalVersionRegex =
            new Regex(
                @"(\d+\.\d+\.\d+)-?(.*)\+(\d+)\.Branch\.(.*)\.Sha\.(.*)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Gets the name of the data server version.
        /// Same text as the major.minor.patch form; kept separate so the server version can change
        /// on its own.
        /// </summary>
        /// <param name="applicationInfo">The application information.</param>
        /// <returns>The major.minor.build string.</returns>
        public static string GetDataServerVersion(this IApplicationInfo applicationInfo)
        {
            return $"{applicationInfo.VersionInfo.Version.Major}.{applicationInfo.VersionInfo.Version.Minor}.{applicationInfo.VersionInfo.Version.Build}";
        }

        public static string GetCustomCalculationsDirectory(this IApplicationInfo applicationInfo)
        {
            // An empty string stands for no folder, since combining a missing user documents path
            // would give a relative path or throw.
            return string.IsNullOrEmpty(applicationInfo.DirectoryInfo.UserDocuments) ? string.Empty :
                Path.Combine(applicationInfo.DirectoryInfo.UserDocuments, "CustomCalculations");
        }
        public static string GetDisplayVersion(this IApplicationInfo applicationInfo)
        {
            return applicationInfo.VersionInfo.Version.Build > 0
                ? applicationInfo.GetMajorMinorPatchVersion()
                : applicationInfo.GetMajorMinorVersion();
        }

        public static string GetFullVersion(this IApplicationInfo applicationInfo)
        {
            // Revision is -1 when the version has fewer than four parts.
            return $"{applicationInfo.GetMajorMinorPatchVersion()}.{applicationInfo.VersionInfo.Version.Revision}";
        }

        public static string GetMajorMinorPatchVersion(this IApplicationInfo applicationInfo)
        {
            return $"{applicationInfo.VersionInfo.Version.Major}.{applicationInfo.VersionInfo.Version.Minor}.{applicationInfo.VersionInfo.Version.Build}";
        }

        public static string GetMajorMinorVersion(this IApplicationInfo applicationInfo)
        {
            return $"{applicationInfo.VersionInfo.Version.Major}.{applicationInfo.VersionInfo.Version.Minor}";
        }

        /// <summary>
        ///     Regex: Major.Minor.Patch-{Prerelease}+Count.Branch.{Branch}.Sha.{Hash}
        /// </summary>
        public static string GetPrereleaseVersion(this IApplicationInfo applicationInfo)
        {
            var match = InformationalVersionRegex.Match(applicationInfo.VersionInfo.InformationalVersion);
            if (match.Groups.Count < 6)
            {
                return string.Empty;
            }

            var prerelease = match.Groups[2].Value;
            // A failed match leaves group 2 empty, so an informational version without the
            // expected shape also returns empty here.
            if (string.IsNullOrEmpty(prerelease))
            {
                return string.Empty;
            }

            // Digits are dropped and outer dots trimmed, so "beta.3" becomes "beta" and
            // "release.2" becomes "release", which is then hidden. The comparison is
            // case-sensitive, so "Release.2" is returned as "Release".
            prerelease = Regex.Replace(prerelease, @"[0-9]", string.Empty).Trim('.');
            return (prerelease.Equals("release") || prerelease.Equals("hotfix"))
                ? string.Empty
                : prerelease;
        }
    }
}
