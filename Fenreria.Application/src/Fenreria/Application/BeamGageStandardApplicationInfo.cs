/*
 * Describes the BeamGage Standard application to the shared application framework by overriding
 * builder hooks from ApplicationInfoBase. Each Build method creates and returns a new descriptor:
 * file and folder locations, embedded image resources, user guide and read-me paths, and version
 * data. Folder locations are formed from Windows special folders plus the constants below. No
 * state is kept between calls apart from the shared static file version.
 */
using System;
using System.IO;

using EvsaLix.Application;

namespace Fenreria.Application
{
    public class BeamGageStandardApplicationInfo : ApplicationInfoBase
    {
		#region Private Fields

        /// <summary>
        /// This path is placed under both the machine-wide and the per-user roaming application
        /// data folders in BuildDirectoryInfo.
        /// </summary>
        private const string APPLICATION_RELATIVE_PATH = @"Fenreria\BeamGage";
        /// <summary>
        /// This constant is both the display name and the folder name under the Personal
        /// (Documents) folder for data, setups and the documents root.
        /// </summary>
        private const string FILE_TYPE_DISPLAY_NAME    = @"BeamGage";

        /// <summary>
        /// This is the file format version. It is kept apart from the application version that
        /// callers pass into BuildVersionInfo.
        /// </summary>
        private static readonly Version FileVersion = new Version(1, 1);

        #endregion

        #region Public Properties

        public override ApplicationTypes ApplicationType => ApplicationTypes.BeamGage;

        public override String DisplayName => "BeamGage® Standard";

        public override String Prefix => "BGS";

        #endregion

        #region Protected Methods

        protected override ApplicationFileInfo BuildDataFileInfo()
        {
            var result = new ApplicationFileInfo(FILE_TYPE_DISPLAY_NAME, Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                                                       FILE_TYPE_DISPLAY_NAME,
                                                                                       "Data"),
                                                 "bgData");
            return result;
        }

        protected override ApplicationDirectoryInfo BuildDirectoryInfo()
        {
            // The arguments are common application data, roaming application data,
            // Documents\BeamGage, and null for the fourth.
            var result = new ApplicationDirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), APPLICATION_RELATIVE_PATH),
                                                      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),       APPLICATION_RELATIVE_PATH),
                                                      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),              FILE_TYPE_DISPLAY_NAME),
                                                      null);
            return result;
        }

        protected override ApplicationGraphicsInfo BuildGraphicsInfo()
        {
            // These pack URIs refer to resources inside the Fenreria.Version5 assembly. The same
            // splash screen image fills both the second and third arguments.
            var result = new ApplicationGraphicsInfo(new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/mivelin.ico"),
                                                     new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/Images/splashscreen.png"),
                                                     new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/Images/splashscreen.png"),
                                                     new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/Images/mivelin32.png"));
            return result;
        }

        protected override ApplicationFileInfo BuildSetupFileInfo()
        {
            // This follows BuildDataFileInfo but uses a Setups subfolder and the "bgSetup" string.
            var result = new ApplicationFileInfo(FILE_TYPE_DISPLAY_NAME, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                                                       FILE_TYPE_DISPLAY_NAME,
                                                                                       "Setups"),
                                                       "bgSetup");
            return result;
        }

        protected override ApplicationUserGuideInfo BuildUserGuideInfo()
        {
            // The English, Japanese and Chinese guides are found beside the running program. The
            // fourth guide slot is null.
            var result = new ApplicationUserGuideInfo(new Uri(CombinePathWithRunningDirectory("BeamGage User Guide.pdf")),
                                                      new Uri(CombinePathWithRunningDirectory("BeamGage User Guide Japanese.pdf")),
                                                      new Uri(CombinePathWithRunningDirectory("BeamGage User Guide Chinese.pdf")),
                                                      null);
            return result;
        }

        protected override String BuildReadMeInfo()
        {
            // The read-me is returned as a plain path string, unlike the user guides, which are
            // wrapped in Uri objects.
            var result = CombinePathWithRunningDirectory("ReadMeBeamGageStandard.pdf");

            return result;
        }

        protected override ApplicationVersionInfo BuildVersionInfo(Version applicationVersion, String informationalVersion)
        {
            // This pairs the caller's application and informational versions with the fixed file
            // version 1.1.
            var result = new ApplicationVersionInfo(applicationVersion, informationalVersion, FileVersion);
            return result;
        }

        #endregion
    }
}
