using System.Diagnostics;
using System.IO;
using Xunit;

namespace Fenreria.Tests.SetupHelpers
{
    /// <summary>
    /// The setup helpers run as a user runs them: the built exe copied into a folder with its
    /// installer package, and the msiexec stand-in (stubs/msiexec) on PATH, answering with the
    /// exit code that a test gives it (under 256: Linux keeps only an exit code's low byte).
    /// </summary>
    public class SetupHelperTests
    {
        private static string MsiexecFolder => Path.Combine(ProgramRunner.RepositoryRoot, "stubs", "msiexec");

        private static (string Folder, string Exe, string Package) Install(string exeName, bool withPackage = true)
        {
            var folder = ProgramRunner.NewTempFolder();
            var exe = Path.Combine(folder, exeName);
            File.Copy(Path.Combine(ProgramRunner.BinFolder, exeName), exe);
            var package = Path.Combine(folder, "Driver_x64.msi");
            if (withPackage) File.WriteAllBytes(package, new byte[0]);
            return (folder, exe, package);
        }

        private static void WithStandIn(ProcessStartInfo info, int exitCode)
        {
            info.EnvironmentVariables["PATH"] = MsiexecFolder + Path.PathSeparator + info.EnvironmentVariables["PATH"];
            info.EnvironmentVariables["MSIEXEC_EXIT_CODE"] = exitCode.ToString();
        }

        [Fact]
        public void QuabevelSetup_InstallsThePackageAndReturnsTheInstallersCode()
        {
            var (folder, exe, package) = Install("QuabevelSetup.exe");

            var (code, output) = ProgramRunner.Run(exe, "", folder, i => WithStandIn(i, 43));

            Assert.Equal(43, code);
            Assert.Contains($"msiexec /i {package}", output);
        }

        [Fact]
        public void QuabevelSetup_WithoutAPackage_SaysWhyAndReturns2002()
        {
            var (folder, exe, _) = Install("QuabevelSetup.exe", withPackage: false);

            var (code, output) = ProgramRunner.Run(exe, "", folder, i => WithStandIn(i, 0));

            // A process exit code keeps only its low byte on Linux.
            Assert.Equal(2002 & 0xFF, code);
            Assert.Contains("no 64-bit installer file found", output);
        }

        [Fact]
        public void PowerMeterSetup_InstallsQuietlyAndLogsIntoTheGivenFolder()
        {
            var (folder, exe, package) = Install("PowerMeterSetup.exe");
            var logFolder = ProgramRunner.NewTempFolder();

            var (code, output) = ProgramRunner.Run(exe, $"\"{logFolder}\"", folder, i => WithStandIn(i, 17));

            Assert.Equal(17, code);
            Assert.Contains($"msiexec /i {package} /quiet /l*v {Path.Combine(logFolder, Path.GetFileName(folder))}-", output);
        }

        [Fact]
        public void WelroTro_PassesItsFeatureList()
        {
            var (folder, exe, package) = Install("WelroTro.exe");

            var (code, output) = ProgramRunner.Run(exe, "", folder, i => WithStandIn(i, 0));

            Assert.Equal(0, code);
            Assert.Contains($"msiexec /qb /i {package} ADDLOCAL=PGR1394Drivers,PGRUsbDriver,PGRGigEDriver,Executables USINGFIREWIRE=1", output);
        }
    }
}
