using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EvsaLix.Application;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Tests.ConsoleService;
using Fenreria.Tests.DataServer;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.BeamMaker
{
    /// <summary>
    /// The simulated beam source as a user runs it: the console service starts data servers from the
    /// product root that the registry names, here bin/, where the source plug-ins are built; the main
    /// program's data source trunk (033) lists, selects and starts the source through them.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class SimulatedSourceTests : IDisposable
    {
        private readonly PortSettings _ports = new PortSettings();
        private readonly ProductKey _product;
        private readonly DataSourceCoreLogicTrunk _trunk;
        private readonly IRemotingChannel _channel;
        private readonly string _eventLogFolder = ProgramRunner.NewTempFolder();
        private readonly StringBuilder _output = new StringBuilder();
        private Process _service;

        public SimulatedSourceTests()
        {
            var program = new Product(EvsaLixApplication.FindApplicationInfo());
            _product = new ProductKey(ProgramRunner.BinFolder, Version.Parse(program.GetDataServerVersion()));
            program.Prefix = _product.Prefix;
            var mainTrunk = new CoreLogicTrunk();
            mainTrunk.AddInterfaceX("APPLICATION_INFO", program);
            _trunk = new DataSourceCoreLogicTrunk(mainTrunk);
            // The main program's channel, on which the console service and data servers call it back.
            _channel = _trunk.GetInterface<IChannelBuilder>("CHANNEL_BUILDER").BuildChannel("BeamGage");
        }

        private string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        private void StartService()
        {
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "Fenreria.ConsoleService.exe")}\" --nokill")
            {
                UseShellExecute = false,
                // The service serves until its input ends.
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
            _trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT").SelectDataSource(null);
            if (_service != null && !_service.HasExited)
            {
                _service.Kill();
                _service.WaitForExit(10000);
            }
            _service?.Dispose();
            _trunk.Dispose();
            _channel.Dispose();
            _product.Dispose();
            _ports.Dispose();
        }

        [Fact]
        public void TheDataServerListsTheSimulatedSource_WhichSendsTheClientTheFramesOfItsSettings()
        {
            StartService();
            var select = _trunk.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");
            var sources = _trunk.GetInterface<IDataSourceFinder>("DATA_SOURCE_FINDER").EnumerateDataSources();
            var beamMaker = Assert.Single(sources, s => s.DataSourceName == "BeamMaker");
            Assert.Equal("Fenreria.Source.BeamMaker.dll", beamMaker.FileName);

            select.SelectDataSource(beamMaker);
            Assert.Equal(beamMaker, select.DataSourceInfo);
            // Settings go to the source in its data server: a Gaussian a quarter across, half way up.
            var source = select.RawDataSourceTrunk;
            var hermite = (IHermite)source.GetInterfaceX("HERMITE");
            hermite.MTerms = 0;
            hermite.NTerms = 0;
            ((IBeamMaker)source.GetInterfaceX("BEAMMAKER")).XLoc = 0.25;
            var frames = new BlockingCollection<IRawFrame>();
            var consumer = _trunk.GetInterface<IConsumer>("CONSUMER");
            consumer.NewFrame += frames.Add;
            _trunk.GetInterface<ISourceStartStop>("START_STOP_SOURCE").Start();

            ulong previous = 0;
            for (var i = 0; i < 2; i++)
            {
                Assert.True(frames.TryTake(out var frame, TimeSpan.FromSeconds(30)), "no frame came:\n" + Output);
                Assert.True(frame.SequenceID > previous);
                previous = frame.SequenceID;
                Assert.Equal((250, 250, DataEncoding.dencUINT12), (frame.Width, frame.Height, frame.BitEncoding));
                var pixels = new ushort[250 * 250];
                Buffer.BlockCopy(frame.Data, 0, pixels, 0, pixels.Length * sizeof(ushort));
                var brightest = Array.IndexOf(pixels, pixels.Max());
                // Noise moves the brightest pixel about the centre (column 62, row 124).
                Assert.InRange(brightest % 250, 58, 66);
                Assert.InRange(brightest / 250, 120, 128);
            }
        }

        /// <summary> The program's own description, under the prefix of the tests' registry entry. </summary>
        internal sealed class Product : IApplicationInfo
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
