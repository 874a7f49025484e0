using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using EvsaLix.Application;
using Fenreria.BeamGage;
using Fenreria.BeamGage.UI;
using Xunit;

namespace Fenreria.Tests.MainProgram
{
    /// <summary>
    /// The main program's start (121) beneath its windows: the switches App reads from its command
    /// line, the art that its windows load, and the folders and shipped setups that the core's
    /// InstallSetup (004) installs.
    /// </summary>
    public class StartTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));

        public StartTests() => Directory.CreateDirectory(_folder);

        public void Dispose()
        {
            foreach (var file in Directory.GetFiles(_folder, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }

            Directory.Delete(_folder, true);
        }

        [Fact]
        public void Automation_TakesTheIdAfterItsSwitch_AndWithoutTheWindowShowsNone()
        {
            var driven = new StartSwitches(new[] { "-no_gui", "instance-7" }, "generated");
            var shown = new StartSwitches(new[] { "-yes_gui" }, "generated");

            Assert.True(driven.Automated && shown.Automated);
            Assert.False(driven.ShowGui);
            Assert.Equal("instance-7", driven.AppId);
            Assert.True(shown.ShowGui);
            Assert.Equal("generated", shown.AppId);
            Assert.False(driven.SafeMode || driven.Verbose);
        }

        [Fact]
        public void TheLastExistingFile_IsTheOneToLoad_AndSwitchesCountWhereverTheyStand()
        {
            var setup = Path.Combine(_folder, "a.bgSetup");
            var data = Path.Combine(_folder, "b.bgData");
            File.WriteAllText(setup, string.Empty);
            File.WriteAllText(data, string.Empty);

            var switches = new StartSwitches(new[] { setup, "missing.bgSetup", data, "--verbose", "-safe" }, "generated");

            Assert.Equal(data, switches.FileName);
            Assert.True(switches.Verbose && switches.SafeMode);
            Assert.False(switches.Automated);
        }

        /// <summary>
        /// The art that the running program's description (015) names by pack URI, as the splash screen, the start
        /// page and the dialogs load it on Windows: each is a resource of the assembly that the URI names, which is
        /// the main program's.
        /// </summary>
        [Fact]
        public void TheArtThatTheProgramsDescriptionNames_IsInTheMainProgramsResources()
        {
            ProgramRunner.RegisterPackScheme();
            var program = typeof(StartSwitches).Assembly;
            var name = program.GetName().Name;
            var resources = ProgramRunner.ComponentResources(program);
            var graphics = EvsaLixApplication.FindApplicationInfo().GraphicsInfo;
            foreach (var uri in new[] { graphics.IconSource, graphics.LogoSource, graphics.SplashSource, graphics.MenuIconSource })
            {
                var path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
                Assert.StartsWith(name + ";component/", path);
                Assert.Contains(path.Substring(path.IndexOf('/') + 1).ToLowerInvariant(), resources);
            }
        }

        /// <summary>
        /// In an application domain whose entry assembly is an exe in the test's folder (the data
        /// server's, run without an id, which only prints that it failed), as the program's exe
        /// stands beside the setups that it ships.
        /// </summary>
        [Fact]
        public void InstallSetup_MakesTheProgramsFolders_AndInstallsTheShippedSetupsReadOnlyOverOlderCopies()
        {
            var bin = Path.GetDirectoryName(typeof(InstallSetup).Assembly.Location);
            var exe = Path.Combine(_folder, "Program.exe");
            File.Copy(Path.Combine(bin, "Fenreria.DataServer.exe"), exe);
            Directory.CreateDirectory(Path.Combine(_folder, "Setups"));
            File.WriteAllText(Path.Combine(_folder, "Setups", "Beam.bgSetup"), "shipped");
            File.WriteAllText(Path.Combine(_folder, "Setups", "Notes.txt"), "notes");
            var program = new Program(Path.Combine(_folder, "User"));
            var installed = Path.Combine(program.SetupFileInfo.DefaultDirectory, "Beam.bgSetup");
            Directory.CreateDirectory(program.SetupFileInfo.DefaultDirectory);
            File.WriteAllText(installed, "older");
            File.SetAttributes(installed, FileAttributes.ReadOnly);

            var domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = bin });
            try
            {
                domain.ExecuteAssembly(exe);
                domain.SetData("folder", Path.Combine(_folder, "User"));
                domain.DoCallBack(() => new InstallSetup(new Program((string)AppDomain.CurrentDomain.GetData("folder"))));
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            Assert.True(Directory.Exists(program.DataFileInfo.DefaultDirectory));
            Assert.True(Directory.Exists(Path.Combine(_folder, "User", "Documents", "CustomCalculations")));
            Assert.Equal("shipped", File.ReadAllText(installed));
            Assert.True(File.GetAttributes(installed).HasFlag(FileAttributes.ReadOnly));
            Assert.False(File.Exists(Path.Combine(program.SetupFileInfo.DefaultDirectory, "Notes.txt")));
        }

        /// <summary>The program's description with its data, setup and document folders under one folder.</summary>
        internal sealed class Program : IApplicationInfo
        {
            public Program(string folder)
            {
                DataFileInfo = new ApplicationFileInfo("Data", Path.Combine(folder, "Data"), ".bgData");
                SetupFileInfo = new ApplicationFileInfo("Setup", Path.Combine(folder, "Setups"), ".bgSetup");
                DirectoryInfo = new ApplicationDirectoryInfo(folder, folder, Path.Combine(folder, "Documents"));
            }

            public ApplicationTypes ApplicationType => ApplicationTypes.BeamGage;
            public CompanyInfo CompanyInfo => null;
            public string DisplayName => "Program";
            public string Prefix => "BGP";
            public ApplicationVersionInfo VersionInfo => null;
            public string Copyright => null;
            public ApplicationFileInfo DataFileInfo { get; }
            public ApplicationFileInfo SetupFileInfo { get; }
            public ApplicationUserGuideInfo UserGuideInfo => null;
            public string ReadMeInfo => null;
            public ApplicationDirectoryInfo DirectoryInfo { get; }
            public ApplicationGraphicsInfo GraphicsInfo => null;
        }
    }
}
