using EvsaLix.Application;
using Fenreria.Interfaces.Setup;
using Fenreria.Setup;

namespace Fenreria.BeamGage
{
    public static class ApplicationInfoExtensions
    {
        /// <summary>
        /// Gets an ISettingsHelper associated with the given application.
        /// </summary>
        /// <param name="applicationInfo">The application info.</param>
        /// <returns>An ISettingsHelper.</returns>
        public static ISettingsHelper GetSettingsHelperForApplication(this IApplicationInfo applicationInfo)
        {
            // A new helper is built on every call over the user settings folder.
            ISettingsHelper settingsHelper = new SettingsHelper(applicationInfo.DirectoryInfo.UserSettings);
            return settingsHelper;
        }
        
        /// <summary>
        /// Checks to see if the application's ApplicationType is BeamGage or BeamGageP
        /// </summary>
        /// <param name="applicationInfo">IApplicationInfo instance of the application</param>
        /// <returns>A bool determining if the application is BeamGage/BeamGageP or not.</returns>
        public static bool IsBeamGageProduct(this IApplicationInfo applicationInfo)
        {
            ApplicationTypes currentAppType = applicationInfo.ApplicationType;

            if (currentAppType == ApplicationTypes.BeamGage || currentAppType == ApplicationTypes.BeamGageP)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the product type's installed version is strictly greater than its line's
        /// threshold; any other ApplicationType returns false whatever its version.
        /// </summary>
        public static bool IsPost511VersionOfBeamGage(this IApplicationInfo applicationInfo)
        {
            switch (applicationInfo.ApplicationType)
            {
                case ApplicationTypes.BeamGage:
                case ApplicationTypes.BeamGageP:
                     {
                        // System.Version compares component by component, so "5.11" means minor
                        // 11: 5.2 is older, and 5.11 itself and 5.11.0 both fail. Note "5.11"
                        // leaves build and revision undefined (-1), so both sides are padded with zeros.
                        return IsNewerThan(applicationInfo.VersionInfo.Version, 5, 11);
                     }
                case ApplicationTypes.EBeamGage:
                     {
                        // EBeamGage has its own numbering, so it is checked against 1.11 instead
                        // of 5.11.
                        return IsNewerThan(applicationInfo.VersionInfo.Version, 1, 11);
                     }

                default:
                    return false;
            }
        }

        private static bool IsNewerThan(System.Version version, int major, int minor)
        {
            System.Version padded = new System.Version(version.Major, version.Minor,
                System.Math.Max(version.Build, 0), System.Math.Max(version.Revision, 0));
            return padded > new System.Version(major, minor, 0, 0);
        }
    }
}
