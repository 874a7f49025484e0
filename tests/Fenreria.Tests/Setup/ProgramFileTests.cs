using System;
using System.IO;
using BG.ResultEngine;
using BG.Setup;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Configuration.HDF5;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Result.Factory;
using Fenreria.Setup;
using Fenreria.Shared;
using Fenreria.Tests.Shared;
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
        private readonly string _folder = ProgramRunner.NewTempFolder();
        private readonly Program _program;

        public ProgramFileTests() => _program = new Program(_folder);

        public void Dispose()
        {
            _program.DataSourceTrunk.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ASetupThatTheProgramOrALowerEditionSaved_LoadsBackWithItsSettings_AndAnotherProgramsSetupIsRefused()
        {
            var manager = new BGSetupManager(_program);
            var refused = new FileManagerStatus?();
            var router = new SetupManagerRouter();
            router.SetupManagerLoadErred += sender => refused = ((ISetupManager)sender).Status;
            manager.AddCallback(router);
            var mine = Path.Combine(_folder, "mine.bgSetup");
            var lower = Path.Combine(_folder, "microscope.bmSetup");
            var other = Path.Combine(_folder, "other.bgSetup");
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

            manager.Load(other, false);
            Assert.Equal(FileManagerStatus.INCOMPATIBLE_APPTYPE, refused);
            Assert.Equal(ApplicationTypes.BeamWatch, manager.PersistedAppType);
            Assert.Equal(5, _program.Digits);
        }

        [Fact]
        public void ADataFileThatTheProgramSaved_LoadsBackWithItsSettings_AndAnotherProgramsFileIsRefused()
        {
            var buffer = _program.DataSourceTrunk.GetInterface<IFrameBuffer>(DataSourceInterfaces.FRAMEBUFFER.ToString());
            buffer.GetFrame(new RawFrame(4, 2, DataEncoding.L16_12, 1, 1, BinType.None)).HasData = true;
            var manager = new DataManager(_program) { LoadSettings = true };
            var refused = new FileManagerStatus?();
            var router = new DataManagerRouter();
            router.DataManagerLoadErred += sender => refused = ((IDataManager)sender).Status;
            manager.AddCallback(router);
            var mine = Path.Combine(_folder, "mine.bgData");
            var other = Path.Combine(_folder, "other.bgData");
            manager.Save(mine);
            _program.Type = ApplicationTypes.BeamWatch.ToString();
            _program.Digits = 7;
            manager.Save(other);
            _program.Digits = 2;

            manager.Load(mine);
            Assert.Null(refused);
            Assert.Equal(3, _program.Digits);

            manager.Load(other);
            Assert.Equal(FileManagerStatus.INCOMPATIBLE_APPTYPE, refused);
            Assert.Equal(ApplicationTypes.BeamWatch, manager.PersistedAppType);
            Assert.Equal(3, _program.Digits);
        }

        /// <summary>
        /// The program's core as the managers see it: its trunk, filled as the core's constructor and
        /// CreateSetupAndDataManager fill it (the data source trunk, whose source selection is the
        /// tests' own, and the result engine on it), and its state, which starts as the core's
        /// GetState (version, the program's type, file version) and holds one of its managers'
        /// settings; an empty state changes nothing.
        /// </summary>
        private sealed class Program : CoreLogicTrunk, IMVCManager, IPersistentUpdate
        {
            public readonly DataSourceCoreLogicTrunk DataSourceTrunk;
            public string Type;
            public int Digits = 3;

            public Program(string folder)
            {
                AddInterfaceX("APPLICATION_INFO", EvsaLixApplication.FindApplicationInfo());
                Type = Info.ApplicationType.ToString();
                DataSourceTrunk = new DataSourceCoreLogicTrunk(this);
                DataSourceTrunk.AddInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), new SourceSelection());
                AddInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString(), DataSourceTrunk);
                AddInterfaceX(ResultEngineInterfaces.RESULT_ENGINE.ToString(), new BGResultEngineCLT(DataSourceTrunk, new ResultFactory(Info)));
                AddInterfaceX(PersisterInterfaces.SETTINGS_HELPER.ToString(), new SettingsHelper(folder));
                AddInterfaceX(nameof(IHDF5Serializer), new BGHDF5Serializer(EmptyAppLogger.Default));
                AddInterfaceX(PersisterInterfaces.BG_PERSISTER.ToString(), new Persister(this));
                AddInterfaceX(ApplicationInterfaces.MAIN_APPLICATION.ToString(), this);
                AddInterfaceX("PROCESS", new ProcessAPI());
            }

            private IApplicationInfo Info => this.GetInterface<IApplicationInfo>("APPLICATION_INFO");

            public SetupType SetupType { get; set; }

            public void LoadGUIElements() { }

            public IPersistentStateDictionary GetState() => new PersistentStateDictionary
            {
                ["VERSION_NUMBER"] = Info.GetFullVersion(),
                ["SETUP_APPLICATION_TYPE"] = Type,
                ["StateVersion"] = Info.VersionInfo.FileVersion.ToString(),
                ["RESULTS_MANAGER"] = new PersistentStateDictionary { ["Digits"] = Digits },
            };

            public void SetState(IPersistentStateDictionary nodes)
            {
                if (nodes.TryGetValue("RESULTS_MANAGER", out IPersistentStateDictionary results))
                    Digits = (int)results["Digits"];
            }

            public void UpdateState(IPersistentStateDictionary nodes) { }
        }
    }
}
