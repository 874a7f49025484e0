using System;
using System.IO;
using BG.Setup;
using Fenreria.BeamGage.UI;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Setup;
using Fenreria.Shared;
using Fenreria.Tests.Setup;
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
        private readonly ProgramCore _core;
        private readonly DataManager _data;

        public FileMenuTests()
        {
            _core = new ProgramCore(_folder);
            _data = new DataManager(_core);
            // The buffer of four frames that the capture filled, frame k of the value k.
            Buffer.NumFrames = 4;
            for (var k = 1; k <= 4; k++)
            {
                // Each frame is 3 by 2 pixels of signed 32-bit data, and frame k is filled with k.
                var frame = (Frame)Buffer.GetFrame(new RawFrame(3, 2, DataEncoding.S32, 1, 1, BinType.None));
                Fill(frame, k);
            }
        }

        public void Dispose()
        {
            _core.DataSourceTrunk.Dispose();
            Directory.Delete(_folder, true);
        }

        private IFrameBuffer Buffer => (IFrameBuffer)_core.DataSourceTrunk.GetInterfaceX(DataSourceInterfaces.FRAMEBUFFER.ToString());

        private static void Fill(Frame frame, int value)
        {
            for (var i = 0; i < frame.Data.Length; i++)
            {
                frame.Data[i] = value;
            }

            // HasData marks the frame as filled.
            frame.HasData = true;
        }

        private ulong FramesIn(string file)
        {
            // Setting FileName makes NumFrames report the count in that file.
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
            // The question is asked only when the file already exists, and its answer decides what
            // happens.
            void Save(bool allFrames) => FileCommands.SaveData(_data, file, allFrames, 2, 2, false, () => { asked++; return answer; });

            // No file yet, so nothing is asked; two frames are written.
            Save(false);
            Assert.Equal(0, asked);
            Assert.Equal(2ul, FramesIn(file));

            // A null answer is a cancel: asked once, and the file keeps its two frames.
            Save(false);
            Assert.Equal(1, asked);
            Assert.Equal(2ul, FramesIn(file));

            answer = AppendOverwrite.Append;
            // Append adds two more: 2 + 2 = 4.
            Save(false);
            Assert.Equal(4ul, FramesIn(file));

            answer = AppendOverwrite.Overwrite;
            // Overwriting with all frames writes the buffer's four; by now three saves have asked.
            Save(true);
            Assert.Equal(3, asked);
            Assert.Equal(4ul, FramesIn(file));
            Save(false);
            Assert.Equal(2ul, FramesIn(file));
            // Signed 32-bit frames are stored as an integer array.
            Assert.Equal(FrameDataType.IntegerArray, _data.DataType);
        }

        [Fact]
        public void OpenDataFile_PutsTheRecordsChosenIntoTheBuffer_FromTheSlotChosen()
        {
            var file = Path.Combine(_folder, "run.bgData");
            // Saves all four frames, values 1 to 4, before the slots are cleared to 0.
            FileCommands.SaveData(_data, file, false, 1, 4, false, () => null);
            for (var slot = 1; slot <= 4; slot++)
            {
                Fill((Frame)Buffer.GetFrame(slot), 0);
            }

            // Records 2 and 3 go to slots 3 and 4, giving 0, 0, 2, 3.
            FileCommands.LoadData(_data, file, false, 2, 2, 3);

            Assert.Equal(FileManagerStatus.SUCCESS, _data.Status);
            Assert.Equal(new[] { 0, 0, 2, 3 }, new[] { ValueInSlot(1), ValueInSlot(2), ValueInSlot(3), ValueInSlot(4) });

            // All four records from slot 2 fill slots 2, 3 and 4, and the fourth wraps round to
            // slot 1: 4, 1, 2, 3.
            FileCommands.LoadData(_data, file, true, 0, 0, 2);

            Assert.Equal(new[] { 4, 1, 2, 3 }, new[] { ValueInSlot(1), ValueInSlot(2), ValueInSlot(3), ValueInSlot(4) });
        }

        [Fact]
        public void Closing_AsksToSaveTheSetup_WhereThereIsNone_OrTheStateDiffersFromTheSetupSaved()
        {
            var setups = new BGSetupManager(_core);
            var file = Path.Combine(_folder, "mine.bgSetup");

            // With no setup yet the answer is an empty string: ask, with no file name to offer.
            Assert.Equal(string.Empty, FileCommands.SetupToSave(setups));

            setups.Save(file);
            // Right after a save the state matches it, so nothing is asked.
            Assert.Null(FileCommands.SetupToSave(setups));

            _core.Digits = 4;
            // A changed state gives the name of the setup saved.
            Assert.Equal(file, FileCommands.SetupToSave(setups));
        }
    }
}
