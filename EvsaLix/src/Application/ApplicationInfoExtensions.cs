using System.Text.RegularExpressions;

namespace EvsaLix.Application
{
    public static class ApplicationInfoExtensions
    {
        /// <summary>
        /// Expects text like "1.2.3-beta.4+12.Branch.dev.Sha.abc"; groups are version, prerelease,
        /// count, branch and hash.
        /// </summary>
        private static readonly Regex InformationalVersionRegex =
            new Regex(
                @"(\d+\.\d+\.\d+)-?(.*)\+(\d+)\.Branch\.(.*)\.Sha\.(.*)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Same text as the major.minor.patch form; kept separate so the server version can change
        /// on its own.
        /// </summary>
        public static string GetDataServerVersion(this IApplicationInfo applicationInfo)
        {
            return $"{applicationInfo.VersionInfo.Version.Major}.{applicationInfo.VersionInfo.Version.Minor}.{applicationInfo.VersionInfo.Version.Build}";
        }
        /// <summary>
        /// Patch is shown only when nonzero, e.g. 2.1.0 shows as "2.1" and 2.1.3 as "2.1.3".
        /// </summary>
        public static string GetDisplayVersion(this IApplicationInfo applicationInfo)
        {
            return applicationInfo.VersionInfo.Version.Build > 0
                ? applicationInfo.GetMajorMinorPatchVersion()
                : applicationInfo.GetMajorMinorVersion();
        }

        public static string GetFullVersion(this IApplicationInfo applicationInfo)
        {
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
            // A failed match still has group 0, so the count is below 6 and nothing is returned.
            if (match.Groups.Count < 6)
            {
                return string.Empty;
            }

            var prerelease = match.Groups[2].Value;
            if (string.IsNullOrEmpty(prerelease))
            {
                return string.Empty;
            }

            // Digits and edge dots are removed, so "beta.4" becomes "beta"; release and hotfix
            // builds show no tag.
            prerelease = Regex.Replace(prerelease, @"[0-9]", string.Empty).Trim('.');
            return (prerelease.Equals("release") || prerelease.Equals("hotfix"))
                ? string.Empty
                : prerelease;
        }
    }
}
