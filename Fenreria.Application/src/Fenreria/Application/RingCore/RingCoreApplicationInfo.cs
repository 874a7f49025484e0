/*
 * Describes one application variant to the shared application-info base class. Each override
 * supplies one piece: the display name, prefix, directory layout, data and setup file types, image
 * resources, document paths and file-format version.
 */
using System;
using System.IO;

using EvsaLix.Application;

namespace Fenreria.Application.RingCore
{
    [Serializable]
    public class RingCoreApplicationInfo : ApplicationInfoBase
    {
        const string FILE_TYPE_DISPLAY_NAME = "BeamGage Ring-Core";
        const string APPLICATION_RELATIVE_PATH = @"Fenreria\BeamGage Ring-Core";
        /// <summary>
        /// The data-file format version, 1.2. It is kept separate from the running assembly's
        /// version and is passed alongside it in BuildVersionInfo.
        /// </summary>
        private static readonly Version FileVersion = new Version(1, 2);

        public override ApplicationTypes ApplicationType => ApplicationTypes.RingCore;
        /// <summary>
        /// Reads DirectoryInfo and SetupFileInfo from the base class, so the path is "settings."
        /// plus the setup file's primary extension, placed in the user-settings directory.
        /// </summary>
        public string DefaultSetupPath => Path.Combine(DirectoryInfo.UserSettings, "settings." + SetupFileInfo.PrimaryExtension);
        public override string DisplayName => FILE_TYPE_DISPLAY_NAME;
        public override string Prefix => "RC";

        protected override ApplicationFileInfo BuildDataFileInfo()
        {
            // Data files accept both the rcData and bgData extensions. Their folder sits directly
            // under Documents, named by the display-name constant, not by the two-level relative
            // path.
            return new ApplicationFileInfo(DisplayName, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), FILE_TYPE_DISPLAY_NAME), "rcData", "bgData");
        }

        protected override ApplicationDirectoryInfo BuildDirectoryInfo()
        {
            // The three roots, in order, are machine-wide common app data, per-user roaming app
            // data, and Documents. The first two share the relative path.
            return new ApplicationDirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), APPLICATION_RELATIVE_PATH), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APPLICATION_RELATIVE_PATH), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), FILE_TYPE_DISPLAY_NAME));
        }

        protected override ApplicationGraphicsInfo BuildGraphicsInfo()
        {
            return new ApplicationGraphicsInfo(new Uri("pack://application:,,,/RingCore.UI;component/RC.ico"), new Uri("pack://application:,,,/RingCore.UI;component/Resources/Images/ring-core-logo.png"), new Uri("pack://application:,,,/RingCore.UI;component/Resources/Images/ring-core-splash.png"));
        }

        protected override string BuildReadMeInfo()
        {
            return CombinePathWithRunningDirectory("ReadMeRingCoreAnalyzer.pdf");
        }

        protected override ApplicationFileInfo BuildSetupFileInfo()
        {
            // Setups live in a Setups subfolder under Documents plus the relative path, which is a
            // different folder from the data files.
            return new ApplicationFileInfo(DisplayName, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), APPLICATION_RELATIVE_PATH, "Setups"), "rcSetup");
        }

        protected override ApplicationUserGuideInfo BuildUserGuideInfo()
        {
            return new ApplicationUserGuideInfo(new Uri(CombinePathWithRunningDirectory("BeamGage Ring-Core User Guide.pdf")));
        }

        protected override ApplicationVersionInfo BuildVersionInfo(Version applicationVersion, string informationalVersion)
        {
            return new ApplicationVersionInfo(applicationVersion, informationalVersion, FileVersion);
        }
    }
}
