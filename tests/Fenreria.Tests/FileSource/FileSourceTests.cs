using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.Shared.ResultEngine;
using Fenreria.Source.FileConsole;
using Fenreria.Tests.BeamMaker;
using Fenreria.Tests.DataSource;
using Fenreria.Tests.Shared;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.FileSource
{
    /// <summary>
    /// The file source (027) as the data server serves it: its trunk, given the application's description
    /// (the data server's part) and the main program's start and stop (which the program's file console
    /// panels put in it), plays back a data file that the program's persister wrote.
    /// </summary>
    public class FileSourceTests : IDisposable
    {
        private readonly string _folder = ProgramRunner.NewTempFolder();
        private readonly StartStop _startStop = new StartStop();

        public void Dispose() => Directory.Delete(_folder, true);

        private FileConsoleCoreLogicTrunk NewTrunk()
        {
            var trunk = new FileConsoleCoreLogicTrunk();
            trunk.AddInterfaceX(ApplicationInterfaces.APPLICATION_INFO.ToString(), new Folders(_folder));
            trunk.AddInterfaceX(DataSourceInterfaces.START_STOP_SOURCE.ToString(), _startStop);
            return trunk;
        }

        /// <summary>
        /// A frame as the main program's data source trunk (033) takes it from its consumer into its frame buffer, processed;
        /// copied, as the buffer takes the next frame into the same place.
        /// </summary>
        private static Frame Process(DataSourceCoreLogicTrunk program, IRawFrame raw)
        {
            program.GetInterface<IConsumer>("CONSUMER").ReceiveData(raw);
            var buffer = program.GetInterface<IFrameBuffer>("FRAMEBUFFER");
            var frame = buffer.GetFrame(buffer.CurrentFrameNum);
            var copy = new Frame(frame);
            copy.CopyFrameData(frame);
            Assert.True(copy.HasData);
            return copy;
        }

        /// <summary> The total, peak, centroid and D4σ widths that the program's result engine gives a frame. </summary>
        private static double?[] Results(MainProgramTrunk program, Frame frame)
        {
            var results = new[] { ResultNames.TOTAL, ResultNames.PEAK, ResultNames.CENTROID_X, ResultNames.CENTROID_Y, ResultNames.D4SIGMA_X, ResultNames.D4SIGMA_Y }
                .Select(name => (IResult)program.Engine.GetInterfaceX($"{ResultEngineInterfaces.RESULT}.{name}")).ToArray();
            foreach (var result in results) result.AddCallback(new ResultChangeRouter());
            program.FrameComputers.Compute(frame);
            return results.Select(r => r.Value).ToArray();
        }

        /// <summary> As the data manager (041) saves frames: the setup first, then each frame under its number. </summary>
        private static void Save(string file, params Frame[] frames)
        {
            var persister = new Persister(null);
            persister.Set(file);
            Assert.Equal(PersisterStatus.GOOD, persister.WriteSetup(new PersistentStateDictionary { ["StateVersion"] = "1.0" }));
            for (var n = 1; n <= frames.Length; n++)
            {
                Assert.Equal(PersisterStatus.GOOD, persister.WriteFrame(new PersistentStateDictionary { [n.ToString()] = frames[n - 1].GetState() }));
            }
        }

        /// <summary>
        /// Frames of the simulated source (021), which the program's processor puts on its 31 bit scale, saved and played
        /// back: the file holds one int a pixel, which the processor takes as they are under the saved frame's encoding.
        /// </summary>
        [Fact]
        public void FramesOfTheSimulatedSourceSavedByTheProgram_PlayBackInOrder_AndTheProcessorGivesTheirPixelsAndResults()
        {
            var simulated = BeamGeneratorTests.CreateTrunk();
            var format = ((IRawDataSource)simulated.GetInterfaceX("RAW_DATA_SOURCE")).CurrentFrameFormat;
            var saved = new List<Frame>();
            using (var program = ProcessingTests.NewTrunk(EvsaLixApplication.FindApplicationInfo()))
            {
                Assert.NotNull(program.GetInterfaceX("CAPTURE"));
                foreach (var x in new[] { 0.3, 0.5, 0.7 })
                {
                    ((IBeamMaker)simulated.GetInterfaceX("BEAMMAKER")).XLoc = x;
                    IRawFrame raw = new RawFrame(format.Width, format.Height, format.BitEncoding, 1, 1, format.BinningType, format.ExtraBufferBytes);
                    Assert.True(((IRawCapture)simulated.GetInterfaceX("RAW_CAPTURE")).Read(ref raw));
                    saved.Add(Process(program, raw));
                }
            }
            var file = Path.Combine(_folder, "three.bgData");
            Save(file, saved.ToArray());
            var trunk = NewTrunk();
            var source = (IRawDataSource)trunk.GetInterfaceX(RawDataSourceInterfaces.RawDataSource.ToString());
            Assert.True(source.Connect(KnownDataSources.FileConsole));
            var playbackFile = (IPlaybackFile)trunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString());
            var preview = new PreviewListener();
            ((IFilePreview)trunk.GetInterfaceX(FileConsoleInterfaces.FILE_PREVIEW.ToString())).AddCallback(preview);
            playbackFile.PlaybackFileName = file;
            Assert.Equal(3ul, playbackFile.TotalRecords);
            // The preview's listeners learn the new file's frame range.
            Assert.Equal(3ul, preview.LastFrameIndex);

            var played = new List<Frame>();
            using (var program = ProcessingTests.NewTrunk(EvsaLixApplication.FindApplicationInfo()))
            {
                Assert.NotNull(program.GetInterfaceX("CAPTURE"));
                new Provider(trunk).Play(3, raw => played.Add(Process(program, raw)));
            }

            Assert.Equal(3, played.Count);
            var results = new MainProgramTrunk();
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal(DataEncoding.L16_12, played[i].OriginalEncoding);
                Assert.Equal(saved[i].Data, played[i].Data);
                var original = Results(results, saved[i]);
                Assert.DoesNotContain(null, original);
                Assert.Equal(original, Results(results, played[i]));
            }
        }

        [Fact]
        public void ThePlaybackRate_StaysWithin0And250FramesASecond_AndThrottledItPacesTheFrames()
        {
            var rate = (IPlaybackRate)NewTrunk().GetInterfaceX(FileConsoleInterfaces.PLAYBACK_RATE.ToString());
            var due = 0;
            var router = new PlaybackRateRouter();
            router.CurrentRateEventDueChange += _ => Interlocked.Increment(ref due);
            Assert.True(rate.AddCallback(router));

            rate.FrameRate = 400;
            Assert.Equal(250, rate.FrameRate);
            rate.FrameRate = -3;
            Assert.Equal(0, rate.FrameRate);

            // Throttled at 10 frames a second, a frame is due each 100 ms; not throttled, each millisecond.
            rate.Throttle = true;
            rate.FrameRate = 10;
            int DueInASecond()
            {
                Interlocked.Exchange(ref due, 0);
                rate.StartTimer();
                Thread.Sleep(1000);
                rate.StopTimer();
                return due;
            }
            Assert.InRange(DueInASecond(), 5, 11);
            rate.Throttle = false;
            Assert.True(DueInASecond() > 50);
            // Throttled at a rate of 0, unlimited again.
            rate.Throttle = true;
            rate.FrameRate = 0;
            Assert.True(DueInASecond() > 50);
        }

        [Fact]
        public void AFileThatIsNoDataFile_HasNoRecords_AndPlayingIt_StopsTheSourceAndDropsItFromTheRecentFiles()
        {
            var notes = Path.Combine(_folder, "notes.bgData");
            File.WriteAllText(notes, "no frames here");
            var trunk = NewTrunk();
            var playbackFile = (IPlaybackFile)trunk.GetInterfaceX(FileConsoleInterfaces.PLAYBACK_FILE.ToString());
            var notFound = 0;
            var router = new PlaybackFileRouter();
            router.FileNotFoundChange += _ => notFound++;
            trunk.AddCallback(router);

            playbackFile.PlaybackFileName = notes;
            Assert.Equal(0ul, playbackFile.TotalRecords);
            Assert.Equal(new[] { notes }, playbackFile.PlaybackFileRecentList.Cast<string>());

            _startStop.Start();
            var capture = (IRawCapture)trunk.GetInterfaceX(RawDataSourceInterfaces.RawCapture.ToString());
            capture.SetSharedBuffers(null);
            capture.Start();
            IRawFrame frame = new RawFrame(100, 100, DataEncoding.L8, 1, 1, BinType.Binning);
            Assert.False(capture.Read(ref frame));
            capture.Stop();

            Assert.Equal(1, notFound);
            Assert.Equal(notes, playbackFile.FailedFileName);
            Assert.Equal(string.Empty, playbackFile.PlaybackFileName);
            Assert.Empty(playbackFile.PlaybackFileRecentList);
            Assert.True(SpinWait.SpinUntil(() => _startStop.Stops == 1, 5000));
        }

        /// <summary>
        /// The data server's provider's part (014's ProviderBase and CCCProvider): buffers of the source's
        /// current frame format, built again when the source changes it, and the capture read into them.
        /// </summary>
        private sealed class Provider
        {
            private readonly IRawDataSource _source;
            private readonly IRawCapture _capture;
            private volatile IRawFrame _buffer;

            public Provider(ICoreLogicTrunk trunk)
            {
                _source = (IRawDataSource)trunk.GetInterfaceX(RawDataSourceInterfaces.IRawDataSource.ToString());
                _capture = (IRawCapture)trunk.GetInterfaceX(RawDataSourceInterfaces.RawCapture.ToString());
                var formats = new RawDataSourceRouter("provider");
                formats.FrameFormatPreChange += _ => _capture.Stop();
                formats.FrameFormatChange += _ => Allocate();
                formats.FrameFormatPostChange += _ => Start();
                trunk.AddCallback(formats);
                Allocate();
                Start();
            }

            private void Allocate()
            {
                var format = _source.CurrentFrameFormat;
                _buffer = new RawFrame(format.Width, format.Height, format.BitEncoding, format.BinningX, format.BinningY, format.BinningType);
            }

            private void Start()
            {
                _capture.SetSharedBuffers(new[] { _buffer });
                _capture.Start();
            }

            /// <summary> Hands on each frame read, in the order read, as the data server hands it to the program's consumer. </summary>
            public void Play(int count, Action<IRawFrame> played)
            {
                var until = DateTime.UtcNow.AddSeconds(30);
                for (var read = 0; read < count && DateTime.UtcNow < until;)
                {
                    var frame = _buffer;
                    if (_capture.Read(ref frame)) { played(frame); read++; }
                    else Thread.Sleep(1);
                }
                _capture.Stop();
            }
        }

        /// <summary> A preview panel's listener (098's FilePreviewVC): the last frame index it was told. </summary>
        private sealed class PreviewListener : IFilePreviewChange
        {
            public ulong LastFrameIndex;
            public string UniqueKey => "preview";
            public void CurrentFrameIndexChanged(object sender) { }
            public void FirstFrameIndexChanged(object sender) { }
            public void LastFrameIndexChanged(object sender) => LastFrameIndex = ((IFilePreview)sender).LastFrameIndex;
        }

        /// <summary> The main program's start and stop of its source, as the file console panels hand it on. </summary>
        private sealed class StartStop : ISourceStartStop
        {
            public int Stops;
            public DataSourceStatus Status { get; set; }
            public Exception Exception => null;
            public void Start() => Status = DataSourceStatus.Running;
            public void Stop()
            {
                Status = DataSourceStatus.Paused;
                Interlocked.Increment(ref Stops);
            }
            public bool AddCallback(IServerChange callback) => true;
            public bool RemoveCallback(IServerChange callback) => true;
            public void EventRefresh(IServerChange callback) { }
        }

        /// <summary> The application's description, its user settings (the recent files) in a folder of the test's. </summary>
        private sealed class Folders : IApplicationInfo
        {
            public Folders(string root) => DirectoryInfo = new ApplicationDirectoryInfo(Path.Combine(root, "Common"), Path.Combine(root, "User"));
            public ApplicationTypes ApplicationType => ApplicationTypes.BeamGage;
            public CompanyInfo CompanyInfo => null;
            public string DisplayName => null;
            public string Prefix => null;
            public ApplicationVersionInfo VersionInfo => null;
            public string Copyright => null;
            public ApplicationFileInfo DataFileInfo => null;
            public ApplicationFileInfo SetupFileInfo => null;
            public ApplicationUserGuideInfo UserGuideInfo => null;
            public string ReadMeInfo => null;
            public ApplicationDirectoryInfo DirectoryInfo { get; }
            public ApplicationGraphicsInfo GraphicsInfo => null;
        }
    }
}
