/*
 * Saves setups and data files through the program's setup manager and data manager on a fresh
 * ProgramCore, then loads each one back. Between saves the tests change the core's Type, Version
 * and Digits, which GetState writes into the saved state. Digits is then set to a value that no
 * file holds, so after each load it shows whose settings were applied, if any. Refusals are caught
 * through a router's load-erred event or read from the manager's Status.
 */
using System;
using System.IO;
using BG.Setup;
using EvsaLix.Application;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.Setup
{
    /// <summary>
    /// The setups and data files that the main program saves, loaded back by the same program: its
    /// setup manager (003) and data manager (041) on the program's trunk, as the core (004) joins them
    /// in CreateSetupAndDataManager, with the program's description (015), whose type the core writes
    /// into the state that it saves.
    /// </summary>
    public class ProgramFileTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own new folder, which ProgramCore's description uses for its
        /// folders and which Dispose deletes with everything in it.
        /// </summary>
        private readonly string _folder = ProgramRunner.NewTempFolder();
        private readonly ProgramCore _program;

        public ProgramFileTests() => _program = new ProgramCore(_folder);

        public void Dispose()
        {
            _program.DataSourceTrunk.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ASetupThatTheProgramOrALowerEditionSaved_LoadsBackWithItsSettings_AndAnotherProgramsSetupIsRefused()
        {
            var manager = new BGSetupManager(_program);
            // Stays null unless the load-erred event fires, so Assert.Null shows that a load was
            // not refused.
            var refused = new FileManagerStatus?();
            var router = new SetupManagerRouter();
            router.SetupManagerLoadErred += sender => refused = ((ISetupManager)sender).Status;
            manager.AddCallback(router);
            var mine = Path.Combine(_folder, "mine.bgSetup");
            var lower = Path.Combine(_folder, "microscope.bmSetup");
            var other = Path.Combine(_folder, "other.bgSetup");
            // The three saves hold Digits 3 (the core's default), 5 with the BeamMic type and 7
            // with the BeamWatch type; Digits then drops to 2 so each load's effect shows.
            manager.Save(mine);
            _program.Type = ApplicationTypes.BeamMic.ToString();
            _program.Digits = 5;
            manager.Save(lower);
            _program.Type = ApplicationTypes.BeamWatch.ToString();
            _program.Digits = 7;
            manager.Save(other);
            _program.Digits = 2;

            manager.Load(mine, false);
            Assert.Null(refused);
            Assert.Equal(3, _program.Digits);
            // A lower edition's setup (the microscope program's) is taken by the program too.
            manager.Load(lower, false);
            Assert.Null(refused);
            Assert.Equal(5, _program.Digits);

            // Loading the BeamWatch setup is refused, and Digits keeps the 5 from the previous
            // load rather than taking the file's 7.
            manager.Load(other, false);
            Assert.Equal(FileManagerStatus.INCOMPATIBLE_APPTYPE, refused);
            Assert.Equal(ApplicationTypes.BeamWatch, manager.PersistedAppType);
            Assert.Equal(5, _program.Digits);
        }

        [Fact]
        public void AnotherProgramsSetup_LoadedWithoutFallingBackToDefaults_EndsRefused_AndAppliesNothing()
        {
            var manager = new BGSetupManager(_program);
            var other = Path.Combine(_folder, "other.bgSetup");
            _program.Type = ApplicationTypes.BeamWatch.ToString();
            manager.Save(other);
            // SetupType is set before the load so the assertion can show that a refused load
            // leaves it as it was.
            _program.SetupType = SetupType.File;

            manager.Load(other, false);

            Assert.Equal(FileManagerStatus.INCOMPATIBLE_APPTYPE, manager.Status);
            Assert.Equal(SetupType.File, _program.SetupType);
        }

        [Fact]
        public void ADataFileThatTheProgramSaved_LoadsBackWithItsSettings_AndAnotherProgramsFileIsRefused()
        {
            var refused = new FileManagerStatus?();
            var manager = DataManagerOfAFrame(status => refused = status);
            var mine = Path.Combine(_folder, "mine.bgData");
            var other = Path.Combine(_folder, "other.bgData");
            manager.Save(mine);
            _program.Type = ApplicationTypes.BeamWatch.ToString();
            _program.Digits = 7;
            manager.Save(other);
            _program.Digits = 2;

            // Loading its own file restores 3 from 2; the refused BeamWatch file then leaves 3 in
            // place.
            manager.Load(mine);
            Assert.Null(refused);
            Assert.Equal(3, _program.Digits);

            manager.Load(other);
            Assert.Equal(FileManagerStatus.INCOMPATIBLE_APPTYPE, refused);
            Assert.Equal(ApplicationTypes.BeamWatch, manager.PersistedAppType);
            Assert.Equal(3, _program.Digits);
        }

        [Fact]
        public void ADataFileThatANewerVersionSaved_IsRefused_WithoutTakingItsSettings()
        {
            var refused = new FileManagerStatus?();
            var manager = DataManagerOfAFrame(status => refused = status);
            var newer = Path.Combine(_folder, "newer.bgData");
            // GetState writes this as VERSION_NUMBER, so the file claims a newer version than the
            // loading program's.
            _program.Version = "99.0.0.0";
            _program.Digits = 7;
            manager.Save(newer);
            _program.Digits = 2;

            manager.Load(newer);
            Assert.Equal(FileManagerStatus.FUTURE_VERSION, refused);
            Assert.Equal(2, _program.Digits);
        }

        /// <summary>
        /// The program's data manager, with a frame in the buffer to save, telling of each load that it refuses.
        /// </summary>
        private DataManager DataManagerOfAFrame(Action<FileManagerStatus> refused)
        {
            var buffer = _program.DataSourceTrunk.GetInterface<IFrameBuffer>(DataSourceInterfaces.FRAMEBUFFER.ToString());
            // A 4 by 2 frame in the buffer, marked as holding data, gives the data manager a frame
            // to save.
            buffer.GetFrame(new RawFrame(4, 2, DataEncoding.L16_12, 1, 1, BinType.None)).HasData = true;
            // LoadSettings is set so that a load that is not refused applies the file's settings,
            // which the tests check through Digits.
            var manager = new DataManager(_program) { LoadSettings = true };
            var router = new DataManagerRouter();
            router.DataManagerLoadErred += sender => refused(((IDataManager)sender).Status);
            manager.AddCallback(router);
            return manager;
        }
    }
}
