using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.Tests.ConsoleService;
using Fenreria.Tests.DataServer;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.DataSource
{
    /// <summary>
    /// The main program's data source trunk (033), as its data source manager (086) makes it, reaching
    /// the data servers through the console service that runs here (as in DataServerTests), for a
    /// product whose registry entry names bin/, where the source plug-ins are built: the simulated
    /// beam source, and the GigE camera core, whose stand-in camera calls for no plug-in unless told.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class DataSourceTrunkTests : IDisposable
    {
        private readonly PortSettings _ports = new PortSettings(start: PortSettings.DefaultChannelPort);
        private readonly ProductKey _product;
        private readonly Manager _manager;
        private readonly IRemotingChannel _channel;
        private readonly string _eventLogFolder = ProgramRunner.NewTempFolder();
        private readonly StringBuilder _output = new StringBuilder();
        private Process _service;

        public DataSourceTrunkTests()
        {
            var program = new Product(EvsaLixApplication.FindApplicationInfo());
            _product = new ProductKey(ProgramRunner.BinFolder, Version.Parse(program.GetDataServerVersion()));
            program.Prefix = _product.Prefix;
            var mainTrunk = new CoreLogicTrunk();
            mainTrunk.AddInterfaceX("APPLICATION_INFO", program);
            _manager = new Manager(mainTrunk);
            // The program opens its channel for the data servers' callbacks as it starts (004).
            _channel = Trunk.GetInterface<IChannelBuilder>("CHANNEL_BUILDER").BuildChannel("BeamGage");
        }

        private ICoreLogicTrunk Trunk => (ICoreLogicTrunk)_manager.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));

        private ISourceSelectConnect SourceSelectConnect => Trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");

        private string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        private void StartService()
        {
            var exe = Path.Combine(AppContext.BaseDirectory, "Fenreria.ConsoleService.exe");
            var info = new ProcessStartInfo("mono", $"\"{exe}\" --nokill")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + _eventLogFolder;
            var ready = new ManualResetEventSlim();
            _service = Process.Start(info);
            DataReceivedEventHandler collect = (sender, args) =>
            {
                if (args.Data == null) return;
                lock (_output) _output.AppendLine(args.Data);
                if (args.Data.Contains("Server is running with channel")) ready.Set();
            };
            _service.OutputDataReceived += collect;
            _service.ErrorDataReceived += collect;
            _service.BeginOutputReadLine();
            _service.BeginErrorReadLine();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(60)), "the service did not open its channel:\n" + Output);
        }

        public void Dispose()
        {
            _manager.Dispose();
            if (_service != null && !_service.HasExited)
            {
                _service.Kill();
                _service.WaitForExit(10000);
            }
            _service?.Dispose();
            _channel.Dispose();
            _product.Dispose();
            _ports.Dispose();
        }

        [Fact]
        public void UnconnectedSetup_ListsTheSourcesOfADataServerThatTheConsoleServiceStarts_AndTakesNoSimulatedOne()
        {
            StartService();
            var finder = Trunk.GetInterface<IDataSourceFinder>("DATA_SOURCE_FINDER");

            // A setup saved with no source connected: the selection lists the sources and takes the
            // first camera among them, not the simulated source or a file.
            ((IPersistentUpdate)SourceSelectConnect).UpdateState(((IPersistent)SourceSelectConnect).GetState());

            var simulated = Assert.Single(finder.LastEnumeratedDataSources, s => s.DataSourceName == "BeamMaker");
            Assert.Equal("Fenreria.Source.BeamMaker.dll", simulated.FileName);
            Assert.NotEqual("BeamMaker", SourceSelectConnect.DataSourceInfo?.DataSourceName);
        }

        [Fact]
        public void SelectingASourceThatNoDataServerServes_FailsAfterLookingForALikeOne()
        {
            StartService();
            var failures = 0;
            var router = new DataSourceChangeRouter();
            router.DSChangeFailed += sender => failures++;
            SourceSelectConnect.AddCallback(router);
            var camera = new DataSourceInfo(Environment.MachineName, "SP932U", "4711", "Fenreria.Source.SPCamera.dll", "SP932U");

            var error = Assert.Throws<ProviderUnavailableException>(() => SourceSelectConnect.SelectDataSource(camera));

            Assert.Equal("Load Failure of Data Source. Default B/W data source loads. Select Data Source ...> Load to continue", error.Message);
            Assert.Empty(SourceSelectConnect.CompatibleDataSources);
            Assert.Null(SourceSelectConnect.DataSourceInfo);
            Assert.Equal(1, failures);
        }

        /// <summary> The data source manager of the main program, without its user interface. </summary>
        private sealed class Manager : DataSourceManager
        {
            public Manager(ISupportGetInterfaceX mainTrunk) : base(mainTrunk)
            {
            }

            protected override void HandleLoadSourceControls(string sourceUIAssembly)
            {
            }

            public override IPersistentStateDictionary DSVisibleRibbons(IBeamGage bg) => null;
        }

        /// <summary> The program's own description, under the prefix of the tests' registry entry. </summary>
        private sealed class Product : IApplicationInfo
        {
            private readonly IApplicationInfo _program;
            public Product(IApplicationInfo program) => _program = program;
            public string Prefix { get; set; }
            public ApplicationTypes ApplicationType => _program.ApplicationType;
            public CompanyInfo CompanyInfo => _program.CompanyInfo;
            public string DisplayName => _program.DisplayName;
            public ApplicationVersionInfo VersionInfo => _program.VersionInfo;
            public string Copyright => _program.Copyright;
            public ApplicationFileInfo DataFileInfo => _program.DataFileInfo;
            public ApplicationFileInfo SetupFileInfo => _program.SetupFileInfo;
            public ApplicationUserGuideInfo UserGuideInfo => _program.UserGuideInfo;
            public string ReadMeInfo => _program.ReadMeInfo;
            public ApplicationDirectoryInfo DirectoryInfo => _program.DirectoryInfo;
            public ApplicationGraphicsInfo GraphicsInfo => _program.GraphicsInfo;
        }
    }
}
