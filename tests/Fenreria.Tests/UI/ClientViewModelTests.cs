using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Tests.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using Xunit;

namespace Fenreria.Tests.UI
{
    public class ClientViewModelTests
    {
        [Fact]
        public async Task OpenCommandReadsTheFileThroughItsTrackerAndReportsWhatWentWrong()
        {
            var tracker = new Tracker();
            var input = new Input();
            var viewModel = new DataPersistenceViewModel(new Factory(new Handler(input), tracker), null);
            var opening = new List<FileRequest>();
            viewModel.FileOpening.Subscribe(opening.Add);

            var ok = await viewModel.OpenCommand.Execute(new FileLoadRequest((FilePath)"run.bgdata", false));
            tracker.Fail = true;
            var failed = await viewModel.OpenCommand.Execute(new FileLoadRequest((FilePath)"bad.bgdata", false));

            Assert.Null(ok);
            Assert.IsType<IOException>(failed);
            Assert.Equal(new[] { "run.bgdata", "bad.bgdata" }, tracker.Loaded);
            Assert.Equal(new[] { "cannot read bad.bgdata" }, input.Messages);
            Assert.Equal(2, opening.Count);
        }

        [Fact]
        public async Task OpenCommandWithoutAFileAsksTheUserAndReadsNothingWhenHeCancels()
        {
            var tracker = new Tracker();
            var viewModel = new DataPersistenceViewModel(new Factory(new Handler(new Input()), tracker), null);

            var result = await viewModel.OpenCommand.Execute(null);

            Assert.Null(result);
            Assert.Empty(tracker.Loaded);
        }

        [Fact]
        public void TheDataSourceControllerSelectsASourceThatTheTrunkListsAndTheViewModelFollows()
        {
            var selection = new Selection(new DSInfo("BeamMaker", "1", "BM"), new DSInfo("FileConsole", "2", "FC"));
            using (var controller = new DataSourceController(selection, new StartStop()))
            using (var viewModel = new DataSourceViewModel(controller, null))
            {
                var selecting = new List<IDSInfo>();
                controller.DataSourceSelecting.Subscribe(selecting.Add);

                controller.ConnectToDataSource(controller.AvailableDataSources[1]);
                Assert.Equal("FileConsole", viewModel.DataSourceName);
                Assert.Same(selection.Listed[1], controller.CurrentDataSource);

                controller.DisconnectDataSource();
                Assert.Null(viewModel.DataSource);
                Assert.Equal(new[] { selection.Listed[1], null }, selecting);
            }
        }

        /// <summary>
        /// A camera whose formats differ only in their Y binning (Vimba's names): the format that
        /// the camera is in is the one selected, so none is sent back to it.
        /// </summary>
        [Fact]
        public void TheFrameFormatViewModelSelectsTheCamerasFormat_AmongFormatsThatDifferOnlyInTheirYBinning()
        {
            var controller = new FrameFormats(new RawFrame(1280, 960, DataEncoding.L16, 2, 2, BinType.Binning),
                "1280,960,0,0,2,1,Binning", "1280,960,0,0,2,2,Binning");
            using (var viewModel = new FrameFormatViewModel(controller))
            {
                Assert.Equal("1280,960,0,0,2,2,Binning", viewModel.SelectedFormat.Option);
            }
        }

        [Fact]
        public void TheApertureProviderFindsThePartitionsManualApertureInTheMainProgramsResultEngine()
        {
            var program = new MainProgramTrunk();
            var provider = new ApertureProvider(new TrunkFactory(program),
                new Partitions { Manager = (IPartitionManager)program.Engine.GetInterfaceX(nameof(ResultEngineInterfaces.PARTITION_MANAGER)) });

            var manual = provider.GetManualAperture();

            Assert.NotNull(manual);
            Assert.Same(program.Engine.GetInterfaceX($"{ResultEngineInterfaces.MANUAL_APERTURE}.{MasterFrameName.FULL_FRAME}"), manual);
        }

        private sealed class Partitions : IPartitionsController
        {
            public IPartitionManager Manager;
            public IPartition GetPartitionByName(string name) => Manager.GetPartition(name);
        }

        private sealed class FrameFormats : IFrameFormatController
        {
            public FrameFormats(IRawFrameFormat current, params string[] supported)
            {
                CurrentFormat = current;
                SupportedFormats = supported;
            }

            public IRawFrameFormat CurrentFormat { get; }
            public IObservable<IRawFrameFormat> FormatChange => Observable.Never<IRawFrameFormat>();
            public IList<string> SupportedFormats { get; }
            public int CurrentBitsPerPixel => 16;
            public IList<int> SupportedBitsPerPixel => new[] { 16 };
            public IObservable<int> BitsPerPixelChange => Observable.Never<int>();
            public Task<bool> SetBitsPerPixel(int bitsPerPixel) => Task.FromResult(true);
            public Task<bool> SetFrameFormat(string formatName) => Task.FromResult(true);
        }

        private sealed class Selection : ISourceSelectConnect
        {
            private readonly ServerChangeCollection<IDataSourceChange> _callbacks = new ServerChangeCollection<IDataSourceChange>();

            public Selection(params IDSInfo[] listed) => Listed = listed;

            public IDSInfo[] Listed { get; }

            public IList<IDSInfo> CompatibleDataSources => Listed.ToList();

            public IDSInfo DataSourceInfo { get; private set; }

            public void SelectDataSource(IDSInfo info)
            {
                _callbacks.CallAll(cb => cb.DataSourceChanging(this));
                DataSourceInfo = info;
                _callbacks.CallAll(cb => cb.DataSourceChanged(this));
            }

            public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as IDataSourceChange);

            public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as IDataSourceChange);

            public void EventRefresh(IServerChange callback) => (callback as IDataSourceChange)?.DataSourceChanged(this);

            public ICoreLogicTrunk RawDataSourceTrunk => null;
            public bool ProviderConnected => DataSourceInfo != null;
            public bool Online => DataSourceInfo != null;
            public void Dispose() { }
        }

        private sealed class StartStop : ISourceStartStop
        {
            public DataSourceStatus Status => DataSourceStatus.Paused;
            public Exception Exception => null;
            public void Start() { }
            public void Stop() { }
            public bool AddCallback(IServerChange callback) => true;
            public bool RemoveCallback(IServerChange callback) => true;
            public void EventRefresh(IServerChange callback) { }
        }

        private sealed class Factory : IPersistenceFactory
        {
            private readonly IFileOperationHandler _handler;
            private readonly IFileTracker _tracker;

            public Factory(IFileOperationHandler handler, IFileTracker tracker)
            {
                _handler = handler;
                _tracker = tracker;
            }

            public IFileOperationHandler GetFileOperationHandler(PersistenceType persistenceType) => _handler;

            public IFileTracker GetFileTracker(PersistenceType persistenceType) => _tracker;
        }

        private sealed class Handler : FileOperationHandler
        {
            public Handler(IUserInputProvider input) : base(input, null) { }

            public override bool CanOpenFile(string path) => true;
            public override bool CanOpenFile(IFileProxy fileProxy, string path) => true;
            protected override IReadOnlyList<FileFilter> GetOpenFilters() => new[] { new FileFilter("Data", "bgdata") };
            protected override IReadOnlyList<FileFilter> GetSaveFilters() => GetOpenFilters();
        }

        private sealed class Tracker : IFileTracker
        {
            public bool Fail { get; set; }
            public List<string> Loaded { get; } = new List<string>();
            public IFileSystem FileSystem => System.IO.FileSystem.Default;
            public IFileProxy TrackingProxy => this;
            public FilePath CurrentFile => null;
            public ObservableCollection<FilePath> RecentFiles { get; } = new ObservableCollection<FilePath>();

            public void Load(string path, IProgressUpdater progressUpdater)
            {
                Loaded.Add(path);
                if (Fail) throw new IOException("cannot read " + path);
            }

            public void Save(string path, IProgressUpdater progressUpdater) { }
        }

        /// <summary>
        /// The user: cancels every prompt, and reads the messages.
        /// </summary>
        private sealed class Input : IUserInputProvider, IDialogHost, IMessageBox, IProgressUpdater
        {
            public List<string> Messages { get; } = new List<string>();
            public IDialogHost MainDialogHost => this;
            public Task PromptToSaveFileAsync(Action<string> saveAction, params IFileBrowserConfigurer[] configurers) => Task.CompletedTask;
            public Task PromptToOpenFileAsync(Action<string> openAction, params IFileBrowserConfigurer[] configurers) => Task.CompletedTask;
            public IMessageBox MessageBox => this;
            public ILightboxLauncher LightboxLauncher => null;
            public IProgressUpdater NewProgressUpdater() => this;

            public MessageBoxResult Show(string text, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None)
            {
                Messages.Add(text);
                return MessageBoxResult.OK;
            }

            public Task<MessageBoxResult> ShowAsync(string text, string caption = null, MessageBoxChoices choices = MessageBoxChoices.OK, MessageBoxIcon icon = MessageBoxIcon.None) =>
                Task.FromResult(Show(text, caption, choices, icon));

            public bool Indeterminate { get; set; }
            public double Progress { get; set; }
            public string ProgressMessage { get; set; }
            public void Show() { }
            public void Dispose() { }
        }
    }
}
