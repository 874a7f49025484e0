using System;
using System.IO;
using BG.ResultEngine;
using BG.Setup;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Configuration.HDF5;
using EvsaLix.Diagnostics;
using Fenreria.BeamGage.UI;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Result.Factory;
using Fenreria.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Xunit;

namespace Fenreria.Tests.MainProgram
{
    /// <summary>
    /// The main window's menu (121's Main) beneath its dialogs: what FileCommands hands the core's data and setup
    /// managers (041, 003) with the user's choices, on a core that makes them as 004 does.
    /// </summary>
    public class FileMenuTests : IDisposable
    {
        private readonly string _folder = ProgramRunner.NewTempFolder();
        private readonly Core _core;
        private readonly DataManager _data;

        public FileMenuTests()
        {
            _core = new Core(_folder);
            _data = new DataManager(_core);
            // The buffer of four frames that the capture filled, frame k of the value k.
            Buffer.NumFrames = 4;
            for (var k = 1; k <= 4; k++)
            {
                var frame = (Frame)Buffer.GetFrame(new RawFrame(3, 2, DataEncoding.S32, 1, 1, BinType.None));
                Fill(frame, k);
            }
        }

        public void Dispose()
        {
            _core.DataSource.Dispose();
            Directory.Delete(_folder, true);
        }

        private IFrameBuffer Buffer => (IFrameBuffer)_core.DataSource.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString());

        private static void Fill(Frame frame, int value)
        {
            for (var i = 0; i < frame.Data.Length; i++)
            {
                frame.Data[i] = value;
            }

            frame.HasData = true;
        }

        private ulong FramesIn(string file)
        {
            _data.FileName = file;
            return _data.NumFrames;
        }

        private int ValueInSlot(int slot) => ((Frame)Buffer.GetFrame(slot)).Data[0];

        [Fact]
        public void SaveDataFileAs_WritesTheFramesChosen_AndAFileThatExistsIsAppendedToOrWrittenAnewAsTheUserAnswers()
        {
            var file = Path.Combine(_folder, "run.bgData");
            var asked = 0;
            AppendOverwrite? answer = null;
            void Save(bool allFrames) => FileCommands.SaveData(_data, file, allFrames, 2, 2, false, () => { asked++; return answer; });

            Save(false);
            Assert.Equal(0, asked);
            Assert.Equal(2ul, FramesIn(file));

            Save(false);
            Assert.Equal(1, asked);
            Assert.Equal(2ul, FramesIn(file));

            answer = AppendOverwrite.Append;
            Save(false);
            Assert.Equal(4ul, FramesIn(file));

            answer = AppendOverwrite.Overwrite;
            Save(true);
            Assert.Equal(3, asked);
            Assert.Equal(4ul, FramesIn(file));
            Save(false);
            Assert.Equal(2ul, FramesIn(file));
            Assert.Equal(FrameDataType.IntegerArray, _data.DataType);
        }

        [Fact]
        public void OpenDataFile_PutsTheRecordsChosenIntoTheBuffer_FromTheSlotChosen()
        {
            var file = Path.Combine(_folder, "run.bgData");
            FileCommands.SaveData(_data, file, false, 1, 4, false, () => null);
            for (var slot = 1; slot <= 4; slot++)
            {
                Fill((Frame)Buffer.GetFrame(slot), 0);
            }

            FileCommands.LoadData(_data, file, false, 2, 2, 3);

            Assert.Equal(FileManagerStatus.SUCCESS, _data.Status);
            Assert.Equal(new[] { 0, 0, 2, 3 }, new[] { ValueInSlot(1), ValueInSlot(2), ValueInSlot(3), ValueInSlot(4) });

            FileCommands.LoadData(_data, file, true, 0, 0, 2);

            Assert.Equal(new[] { 4, 1, 2, 3 }, new[] { ValueInSlot(1), ValueInSlot(2), ValueInSlot(3), ValueInSlot(4) });
        }

        [Fact]
        public void Closing_AsksToSaveTheSetup_WhereThereIsNone_OrTheStateDiffersFromTheSetupSaved()
        {
            var setups = new BGSetupManager(_core);
            var file = Path.Combine(_folder, "mine.bgSetup");

            Assert.Equal(string.Empty, FileCommands.SetupToSave(setups));

            setups.Save(file);
            Assert.Null(FileCommands.SetupToSave(setups));

            _core.State = new PersistentStateDictionary { ["Exposure"] = 3.5 };
            Assert.Equal(file, FileCommands.SetupToSave(setups));
        }

        /// <summary>
        /// The main program's core as its setup and data managers take it (004's CreateSetupAndDataManager): the data
        /// source trunk (033) and the BG result engine on it, the settings helper, serializer and persister, the process
        /// list, and itself as the main application, whose state a setup holds; its description is the program's, its
        /// folders under the test's.
        /// </summary>
        private sealed class Core : CoreLogicTrunk, IPersistentUpdate, IMVCManager
        {
            public readonly DataSourceCoreLogicTrunk DataSource;

            public Core(string folder)
            {
                var description = new Description(folder);
                AddInterfaceX(ApplicationInterfaces.APPLICATION_INFO.ToString(), description);
                DataSource = new DataSourceCoreLogicTrunk(this);
                AddInterfaceX(DataSourceInterfaces.DATA_SOURCE_TRUNK.ToString(), DataSource);
                AddInterfaceX("RESULT_ENGINE", new BGResultEngineCLT(DataSource, new ResultFactory(description)));
                AddInterfaceX(PersisterInterfaces.SETTINGS_HELPER.ToString(), new SettingsHelper(folder));
                AddInterfaceX(nameof(IHDF5Serializer), new HDF5Serializer(EmptyAppLogger.Default, new HDF5SerializationBinder()));
                AddInterfaceX(PersisterInterfaces.BG_PERSISTER.ToString(), new Persister(this));
                AddInterfaceX(ApplicationInterfaces.MAIN_APPLICATION.ToString(), this);
                AddInterfaceX("PROCESS", new ProcessAPI());
            }

            public IPersistentStateDictionary State { get; set; } = new PersistentStateDictionary { ["Exposure"] = 2.5 };

            public SetupType SetupType { get; set; }

            public void LoadGUIElements() { }

            public IPersistentStateDictionary GetState() => State;

            public void SetState(IPersistentStateDictionary nodes) => State = nodes;

            public void UpdateState(IPersistentStateDictionary nodes) { }
        }

        /// <summary>The program's description, its folders under the test's (the setup manager clears the user settings' setups).</summary>
        private sealed class Description : IApplicationInfo
        {
            private readonly IApplicationInfo _program = EvsaLixApplication.FindApplicationInfo();

            public Description(string folder) => DirectoryInfo = new ApplicationDirectoryInfo(folder, folder);

            public ApplicationDirectoryInfo DirectoryInfo { get; }
            public ApplicationTypes ApplicationType => _program.ApplicationType;
            public CompanyInfo CompanyInfo => _program.CompanyInfo;
            public string DisplayName => _program.DisplayName;
            public string Prefix => _program.Prefix;
            public ApplicationVersionInfo VersionInfo => _program.VersionInfo;
            public string Copyright => _program.Copyright;
            public ApplicationFileInfo DataFileInfo => _program.DataFileInfo;
            public ApplicationFileInfo SetupFileInfo => _program.SetupFileInfo;
            public ApplicationUserGuideInfo UserGuideInfo => _program.UserGuideInfo;
            public string ReadMeInfo => _program.ReadMeInfo;
            public ApplicationGraphicsInfo GraphicsInfo => _program.GraphicsInfo;
        }
    }
}
