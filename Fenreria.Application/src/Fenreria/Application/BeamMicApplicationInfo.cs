/*
 * Describes the BeamMic application to its base class by overriding the base's build hooks, each
 * of which returns a new object made from constants and special-folder lookups. Install-side
 * documents are resolved beside the running directory. User data and setups live under
 * Documents\BeamMic. Version info pairs the version the caller passes in with a fixed file version
 * of 1.1.
 */
using System;
using System.IO;

using EvsaLix.Application;

namespace Fenreria.Application
{
    public class BeamMicApplicationInfo : ApplicationInfoBase
    {
        /// <summary>
        /// Fixed at 1.1 and handed to every ApplicationVersionInfo built here, whatever application
        /// version the caller supplies.
        /// </summary>
        private static readonly Version FileVersion = new Version(1, 1);

        /// <summary>
        /// Uses a Windows backslash separator, so both machine and roaming roots end in
        /// Fenreria\BeamMic.
        /// </summary>
        private const string APPLICATION_RELATIVE_PATH = @"Fenreria\BeamMic";
        /// <summary>
        /// Serves both as the display name in the file infos and as the Documents subfolder name.
        /// </summary>
        private const string FILE_TYPE_DISPLAY_NAME = "BeamMic";

        public override ApplicationTypes ApplicationType { get { return ApplicationTypes.BeamMic; } }
        public override string DisplayName { get { return "BeamMic™"; } }
        public override string Prefix { get { return "BM"; } }

        protected override ApplicationDirectoryInfo BuildDirectoryInfo()
        {
            // Three roots: machine-wide CommonApplicationData\Fenreria\BeamMic, per-user roaming
            // ApplicationData\Fenreria\BeamMic, and the user's Documents\BeamMic.
            return new ApplicationDirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), APPLICATION_RELATIVE_PATH),
                                                 Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APPLICATION_RELATIVE_PATH),
                                                 Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FILE_TYPE_DISPLAY_NAME));
        }

        protected override ApplicationUserGuideInfo BuildUserGuideInfo()
        {
            // The Uri constructor needs an absolute path here and throws UriFormatException
            // otherwise.
            return new ApplicationUserGuideInfo(new Uri(CombinePathWithRunningDirectory("BeamMic User Guide.pdf")));
        }

        protected override string BuildReadMeInfo()
        {
            return CombinePathWithRunningDirectory("ReadMeBeamMic.pdf");
        }

        protected override ApplicationFileInfo BuildDataFileInfo()
        {
            // Data files resolve to Documents\BeamMic\Data, tagged "bmData"; the setup hook
            // mirrors this with Setups and "bmSetup".
            return new ApplicationFileInfo(FILE_TYPE_DISPLAY_NAME, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FILE_TYPE_DISPLAY_NAME, "Data"), "bmData");
        }

        protected override ApplicationGraphicsInfo BuildGraphicsInfo()
        {
            // Pack URIs load from the Fenreria.Version5 assembly's resources; the same splash
            // image is passed in both the second and third positions.
            return new ApplicationGraphicsInfo(new Uri("pack://application:,,,/Fenreria.Version5;component/Resources/BeamMic.ico"),
                                            new Uri("pack://application:,,,/Fenreria.Version5;component/Resources/Images/BeamMic_splash.png"),
                                            new Uri("pack://application:,,,/Fenreria.Version5;component/Resources/Images/BeamMic_splash.png"),
                                            new Uri("pack://application:,,,/Fenreria.Version5;component/Resources/Images/BeamMic_32.png"));
        }

        protected override ApplicationFileInfo BuildSetupFileInfo()
        {
            return new ApplicationFileInfo(FILE_TYPE_DISPLAY_NAME, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FILE_TYPE_DISPLAY_NAME, "Setups"), "bmSetup");
        }

        protected override ApplicationVersionInfo BuildVersionInfo(Version applicationVersion, string informationalVersion)
        {
            // The caller's applicationVersion and informationalVersion pass through unchanged;
            // only the file version comes from this class.
            return new ApplicationVersionInfo(applicationVersion, informationalVersion, FileVersion);
        }
    }
}
