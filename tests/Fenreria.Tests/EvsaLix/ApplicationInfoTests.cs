using System;
using System.IO;
using EvsaLix.Application;
using Xunit;

namespace Fenreria.Tests.EvsaLix
{
    public class ApplicationInfoTests
    {
        [Fact]
        public void FindApplicationInfo_GivesTheMainProgramsNameDataFolderAndVersion()
        {
            // As the main program (121 App) and the data server (014) find it: from Fenreria.Application.dll beside EvsaLix.dll.
            var info = EvsaLixApplication.FindApplicationInfo();

            Assert.Equal("BeamGage® Professional", info.DisplayName);
            Assert.Equal(ApplicationTypes.BeamGage, info.ApplicationType);
            // The data folder is BeamGage\Data under the Personal folder.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BeamGage", "Data"), info.DataFileInfo.DefaultDirectory);
            Assert.Equal("bgData", info.DataFileInfo.PrimaryExtension);
            Assert.Equal("bgSetup", info.SetupFileInfo.PrimaryExtension);
            Assert.Equal(new Version(1, 1), info.VersionInfo.FileVersion);
            // The full version is the assembly version's text, all four parts.
            Assert.Equal(info.VersionInfo.Version.ToString(), info.GetFullVersion());
        }

        /// <summary>
        /// Only version info is set and every other member is null, so the version texts need
        /// nothing else.
        /// </summary>
        private sealed class VersionOnly : IApplicationInfo
        {
            public VersionOnly(Version version, string informational) => VersionInfo = new ApplicationVersionInfo(version, informational, null);
            public ApplicationTypes ApplicationType => ApplicationTypes.None;
            public CompanyInfo CompanyInfo => null;
            public string DisplayName => null;
            public string Prefix => null;
            public ApplicationVersionInfo VersionInfo { get; }
            public string Copyright => null;
            public ApplicationFileInfo DataFileInfo => null;
            public ApplicationFileInfo SetupFileInfo => null;
            public ApplicationUserGuideInfo UserGuideInfo => null;
            public string ReadMeInfo => null;
            public ApplicationDirectoryInfo DirectoryInfo => null;
            public ApplicationGraphicsInfo GraphicsInfo => null;
        }

        [Theory]
        [InlineData("2.1.0.7", "2.1.0-beta.4+12.Branch.dev.Sha.abc", "2.1", "beta")]
        [InlineData("2.1.3.7", "2.1.3-release.2+5.Branch.release.Sha.abc", "2.1.3", "")]
        [InlineData("2.1.3.7", "2.1.3", "2.1.3", "")]
        public void VersionTexts_DropAZeroPatchAndShowOnlyAPrereleasesTag(string version, string informational, string display, string prerelease)
        {
            var info = new VersionOnly(new Version(version), informational);

            Assert.Equal(display, info.GetDisplayVersion());
            Assert.Equal(prerelease, info.GetPrereleaseVersion());
            Assert.Equal(version.Substring(0, version.LastIndexOf('.')), info.GetDataServerVersion());
        }

        [Fact]
        public void DirectoryInfo_MakesEachFolderOnFirstReadAndPutsLogsUnderTheApplicationData()
        {
            var root = ProgramRunner.NewTempFolder();
            // Arguments are the common, user and documents folders, none of which exist yet.
            var directories = new ApplicationDirectoryInfo(Path.Combine(root, "Common"), Path.Combine(root, "User"), Path.Combine(root, "Documents"));

            // Nothing is created up front; reading Logs makes Common\Logs.
            Assert.False(Directory.Exists(Path.Combine(root, "Common")));
            Assert.Equal(Path.Combine(root, "Common", "Logs"), directories.Logs);
            Assert.True(Directory.Exists(Path.Combine(root, "Common", "Logs")));
            // Documents appears only once UserDocuments is read.
            Assert.False(Directory.Exists(Path.Combine(root, "Documents")));
            Assert.Equal(Path.Combine(root, "Documents"), directories.UserDocuments);
            Assert.True(Directory.Exists(Path.Combine(root, "Documents")));
        }
    }
}
