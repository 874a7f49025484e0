/*
 * Describes the BeamPeek application to the shared application framework by overriding its
 * identity properties and its Build methods for data, setup, directory, graphics, user guide,
 * readme and version information. Folder paths are resolved at call time from the machine-wide and
 * per-user application data folders and the user's Documents folder. Icons and splash images are
 * addressed by pack URIs into the BeamPeek.UI assembly. DefaultSetupPath reads the inherited
 * DirectoryInfo and SetupFileInfo, so it relies on those being available.
 */
#region Using Directives

using System;
using System.IO;

using EvsaLix.Application;

#endregion Using Directives

namespace BeamPeek.UI.Composition
{
    [Serializable]
    public class BeamPeekApplicationInfo : ApplicationInfoBase
    {
        #region Private Fields

        /// <summary>
        /// Joined with relative resource paths in BuildGraphicsInfo, so those files must be
        /// compiled as resources of the BeamPeek.UI assembly.
        /// </summary>
        private const string BP_UI_PREFIX = "pack://application:,,,/BeamPeek.UI;component";

        /// <summary>
        /// Passed as the file version in BuildVersionInfo, independent of the application version
        /// the caller supplies.
        /// </summary>
        private static readonly Version FileVersion = new Version(1, 1);

        private const string APPLICATION_RELATIVE_PATH = @"Fenreria\BeamPeek"; //when building path need to look like: %PROGRAMDATA%\Fenreria\BeamPeek

        /// <summary>
        /// Serves as DisplayName and as the setup file type name, so changing it moves the BeamPeek
        /// folder under Documents.
        /// </summary>
        private const string FILE_TYPE_DISPLAY_NAME = "BeamPeek";

        #endregion Private Fields

        #region Public Constructors

        public BeamPeekApplicationInfo()
        { }

        #endregion Public Constructors

        #region Public Properties

        public override ApplicationTypes ApplicationType
        {
            get { return ApplicationTypes.BeamPeek; }
        }

        /// <summary>
        /// Gets the default path of the settings file in the user settings directory.
        /// </summary>
        public string DefaultSetupPath
        {
            get
            {
                // For example, with a primary extension of bgSetup the file name becomes
                // settings.bgSetup inside the user settings directory.
                var path =
                    Path.Combine(
                        DirectoryInfo.UserSettings,
                        $"settings.{SetupFileInfo.PrimaryExtension}");
                return path;
            }
        }

        public override string DisplayName
        {
            get { return FILE_TYPE_DISPLAY_NAME; }
        }

        public override string Prefix
        {
            get {
                return "BP";
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Builds the data file information.
        /// </summary>
        protected override ApplicationFileInfo BuildDataFileInfo()
        {
            // Data files live in Documents\BeamPeek with the bpData extension; this goes through
            // the virtual DisplayName, unlike the setup info below.
            return new ApplicationFileInfo(
                DisplayName,
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal), //user My Documents path
                    DisplayName),
                new string[] { "bpData" }
            );
        }

        /// <summary>
        /// Builds the directory information.
        /// </summary>
        protected override ApplicationDirectoryInfo BuildDirectoryInfo()
        {
            var commonPath =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    APPLICATION_RELATIVE_PATH);
            var userPath =
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    APPLICATION_RELATIVE_PATH);
            // The cached path is the same Documents\BeamPeek folder used for data files.
            var cachedPath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    DisplayName);
            return new ApplicationDirectoryInfo(commonPath, userPath, cachedPath, null);
        }

        /// <summary>
        /// Builds the graphics information.
        /// </summary>
        protected override ApplicationGraphicsInfo BuildGraphicsInfo()
        {
            return new ApplicationGraphicsInfo(
               new Uri($"{BP_UI_PREFIX}/Resources/BeamPeek-Start-SansMivelin.ico"),
                new Uri($"{BP_UI_PREFIX}/BeamPeek_splash.png"),
                null,
                null);
        }

        /// <summary>
        /// Builds the setup file information.
        /// </summary>
        protected override ApplicationFileInfo BuildSetupFileInfo()
        {
            // Setups sit one level below the data folder, in Documents\BeamPeek\Setups, and use
            // the constant so a different DisplayName would not move them.
            return new ApplicationFileInfo(
                FILE_TYPE_DISPLAY_NAME,
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal), //user My documents path
                    FILE_TYPE_DISPLAY_NAME, //relative to My Documents path
                    "Setups"), //relative to My Documents & Beam folder path
                new string[] { "bgSetup" }
            );
        }

        /// <summary>
        /// Builds the user guide information.
        /// </summary>
        protected override ApplicationUserGuideInfo BuildUserGuideInfo()
        {
            // The same PDF URI fills the first and fourth slots; new Uri throws if
            // CombinePathWithRunningDirectory returns a relative path.
            return new ApplicationUserGuideInfo(
                new Uri(CombinePathWithRunningDirectory(@"8J06011 BeamPeek User Guide.pdf")),
                null,
                null,
                new Uri(CombinePathWithRunningDirectory(@"8J06011 BeamPeek User Guide.pdf")));
        }

        protected override String BuildReadMeInfo()
        {
            // Null stands for no readme for this application.
            return null;
        }

        protected override ApplicationVersionInfo BuildVersionInfo(Version applicationVersion, string informationalVersion)
        {
            return new ApplicationVersionInfo(applicationVersion, informationalVersion, FileVersion);
        }

        #endregion Protected Methods
    }
}
