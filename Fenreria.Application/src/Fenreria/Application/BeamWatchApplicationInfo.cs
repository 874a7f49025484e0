/*
 * Supplies the BeamWatch-specific identity, folders, documents, images, file types and version
 * data to ApplicationInfoBase by overriding its identity properties and Build hooks. Folder paths
 * come from the machine-wide and per-user application data folders and the user's Documents
 * folder. The PDFs are resolved against the running directory, and the images are WPF pack URIs
 * into the BeamWatch assembly. The base class decides when each Build method runs, and
 * DefaultSetupPath reads the base's DirectoryInfo and SetupFileInfo.
 */
using System;
using System.IO;

using EvsaLix.Application;

using Environment = System.Environment;

namespace Fenreria.Application
{
    [Serializable]
    public class BeamWatchApplicationInfo : ApplicationInfoBase
    {
        /// <summary>
        /// Public so other code can refer to the data file extension; BuildDataFileInfo passes it
        /// as the last argument.
        /// </summary>
        public const string LBD_EXTENSION = "lbd";

        private const string APPLICATION_RELATIVE_PATH = @"Fenreria\BeamWatch";
        private const string FILE_TYPE_DISPLAY_NAME = "BeamWatch";

        /// <summary>
        /// Fixed at 1.1 and passed to every ApplicationVersionInfo no matter which application
        /// version is supplied.
        /// </summary>
        private static readonly Version FileVersion = new Version(1, 1);

        public string DefaultSetupPath
        {
            get
            {
                // The file name is "settings." plus the setup file's primary extension, placed in
                // the user settings folder.
                return Path.Combine (DirectoryInfo.UserSettings, $"settings.{SetupFileInfo.PrimaryExtension}");
            }
        }

        public override ApplicationTypes ApplicationType
        {
            get
            {
                return ApplicationTypes.BeamWatch;
            }
        }

        public override string DisplayName
        {
            get
            {
                return FILE_TYPE_DISPLAY_NAME;
            }
        }

        /// <summary>
        /// Prefix used for log files and temporary files. Example: LW or BM
        /// </summary>
        public override string Prefix
        {
            get
            {
                return "BW";
            }
        }

        protected override ApplicationDirectoryInfo BuildDirectoryInfo ()
        {
            // The first two paths put Fenreria\BeamWatch under the common and the per-user
            // application data folders, and the third uses only BeamWatch under Documents.
            return new ApplicationDirectoryInfo (Path.Combine (
                Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData),
                APPLICATION_RELATIVE_PATH),
                Path.Combine (
                    Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData),
                    APPLICATION_RELATIVE_PATH),
                Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), FILE_TYPE_DISPLAY_NAME),
                null);
        }

        protected override ApplicationUserGuideInfo BuildUserGuideInfo ()
        {
            // The same user guide PDF beside the program fills the first and fourth arguments, and
            // the middle two are null.
            return new ApplicationUserGuideInfo (
                new Uri (CombinePathWithRunningDirectory ("BeamWatch User Guide.pdf")),
                null,
                null,
                new Uri (CombinePathWithRunningDirectory ("BeamWatch User Guide.pdf")));
        }

        protected override string BuildReadMeInfo ()
        {
            return CombinePathWithRunningDirectory ("ReadMeBeamWatch.pdf");
        }

        protected override ApplicationFileInfo BuildDataFileInfo ()
        {
            // Data files default to a BeamWatch folder directly under Documents.
            return new ApplicationFileInfo (
                DisplayName,
                Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), FILE_TYPE_DISPLAY_NAME),
                "bwData",
                LBD_EXTENSION);
        }

        protected override ApplicationGraphicsInfo BuildGraphicsInfo ()
        {
            return new ApplicationGraphicsInfo (
                new Uri ("pack://application:,,,/BeamWatch;component/BeamWatch.ico"),
                new Uri ("pack://application:,,,/BeamWatch;component/Resources/Images/beam-watch-logo.png"),
                new Uri ("pack://application:,,,/BeamWatch;component/Resources/Images/beam-watch-splash.png"),
                null);
        }

        protected override ApplicationFileInfo BuildSetupFileInfo ()
        {
            // Setup folder nests the full Fenreria\BeamWatch path under Documents, unlike data
            // files which use only the display name.
            return new ApplicationFileInfo (
                DisplayName,
                Path.Combine (
                    Environment.GetFolderPath (Environment.SpecialFolder.Personal),
                    APPLICATION_RELATIVE_PATH,
                    "Setups"),
                "bwSetup");
        }

        /// <summary>
        /// Passes through the caller's version and informational string unchanged, adding only the
        /// fixed file version.
        /// </summary>
        protected override ApplicationVersionInfo BuildVersionInfo (Version applicationVersion, string informationalVersion)
        {
            return new ApplicationVersionInfo (applicationVersion, informationalVersion, FileVersion);
        }
    }
}
