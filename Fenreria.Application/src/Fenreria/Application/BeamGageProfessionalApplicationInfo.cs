/*
 * Supplies the fixed settings for BeamGage Professional to ApplicationInfoBase by overriding its
 * type, name, prefix and Build methods. Each Build method returns a new object. The folder
 * constants are shared, so the data, setup and Documents folders all sit under the same BeamGage
 * folder name. Help files are located relative to the running directory, and images come from pack
 * resource URIs.
 */
using System;
using System.IO;
using EvsaLix.Application;

namespace Fenreria.Application
{
    public class BeamGageProfessionalApplicationInfo : ApplicationInfoBase
    {
        private const string APPLICATION_RELATIVE_PATH = @"Fenreria\BeamGage";
        private const string FILE_TYPE_DISPLAY_NAME = "BeamGage";

        /// <summary>
        /// File format version, fixed at 1.1 whatever application version is passed to
        /// BuildVersionInfo.
        /// </summary>
        private static readonly Version FileVersion = new Version(1, 1);

        public override ApplicationTypes ApplicationType => ApplicationTypes.BeamGage;
        public override string DisplayName => "BeamGage® Professional";
        public override string Prefix => "BGP";

        protected override ApplicationFileInfo BuildDataFileInfo()
        {
            // Data files go in the user's Documents\BeamGage\Data folder and use the bgData
            // extension.
            return new ApplicationFileInfo(
                FILE_TYPE_DISPLAY_NAME,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FILE_TYPE_DISPLAY_NAME, "Data"),
                new string[] { "bgData" });
        }

        protected override ApplicationDirectoryInfo BuildDirectoryInfo()
        {
            // Both app-data paths end in Fenreria\BeamGage. The third path is the
            // Documents\BeamGage parent of the Data and Setups folders, and the last slot is null.
            return new ApplicationDirectoryInfo(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), APPLICATION_RELATIVE_PATH),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), APPLICATION_RELATIVE_PATH),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FILE_TYPE_DISPLAY_NAME),
                null);
        }

        protected override ApplicationGraphicsInfo BuildGraphicsInfo()
        {
            // The splash-screen image fills both the second and the third slot.
            return new ApplicationGraphicsInfo(
                new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/mivelin.ico"),
                new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/Images/splashscreen.png"),
                new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/Images/splashscreen.png"),
                new Uri(@"pack://application:,,,/Fenreria.Version5;component/Resources/Images/mivelin32.png"));
        }

        protected override ApplicationFileInfo BuildSetupFileInfo()
        {
            // Mirrors BuildDataFileInfo, but uses a Setups folder and the bgSetup extension.
            return new ApplicationFileInfo(
                FILE_TYPE_DISPLAY_NAME,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), FILE_TYPE_DISPLAY_NAME, "Setups"),
                new string[] { "bgSetup" });
        }

        protected override ApplicationUserGuideInfo BuildUserGuideInfo()
        {
            // English, Japanese and Chinese guides are resolved against the running directory, and
            // the fourth slot is left null.
            return new ApplicationUserGuideInfo(
                new Uri(CombinePathWithRunningDirectory("BeamGage User Guide.pdf")),
                new Uri(CombinePathWithRunningDirectory("BeamGage User Guide Japanese.pdf")),
                new Uri(CombinePathWithRunningDirectory("BeamGage User Guide Chinese.pdf")),
                null);
        }

        protected override string BuildReadMeInfo()
        {
            return CombinePathWithRunningDirectory("ReadMeBeamGageProfessional.pdf");
        }

        protected override ApplicationVersionInfo BuildVersionInfo(Version applicationVersion, string informationalVersion)
        {
            // Pairs the caller's application version with the fixed file version.
            return new ApplicationVersionInfo(applicationVersion, informationalVersion, FileVersion);
        }
    }
}
