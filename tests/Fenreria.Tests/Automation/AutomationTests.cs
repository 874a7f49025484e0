using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using BG.ResultEngine;
using EvsaLix.Application;
using Fenreria.Automation;
using Fenreria.DataSource;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Remoting;
using Fenreria.Result.Factory;
using Fenreria.Result.Translator;
using Fenreria.Source.Pleora;
using Fenreria.Tests.DataSource;
using Fenreria.Tests.ConsoleService;
using Fenreria.Tests.DataServer;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.Automation
{
    /// <summary>
    /// The main program's automation (075, 078) as its core (004) joins it: the core holds the data source
    /// trunk (033), the result engine and the translator, creates the automation trunk that the assembly beside
    /// it names, and registers it with the running console service's automation app manager. A client reaches
    /// it as another program does, by its id through the console service (AutomatedBeamGage).
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class AutomationTests : IDisposable
    {
        private const string Id = "bench";
        private readonly PortSettings _ports = new PortSettings();
        private readonly ProgramProduct _program = new ProgramProduct(ProgramRunner.BinFolder);
        private readonly CoreLogicTrunk _core;
        private readonly ConsoleChannel _console = new ConsoleChannel();
        private readonly DataSourceCoreLogicTrunk _dataSource;
        private readonly IRemotingChannel _channel;
        private readonly ManualResetEvent _shutdown = new ManualResetEvent(false);
        private ConsoleServiceProcess _service;
        private AppDomain _clientDomain;

        public AutomationTests()
        {
            _core = _program.MainTrunk;
            _dataSource = new DataSourceCoreLogicTrunk(_core);
            // The program's channel to the console service: a process keeps the port that its default
            // channel read first, and each test's service takes a port of its own.
            _dataSource.AddInterfaceX("CONSOLE_CHANNEL", _console);
            _core.AddInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK), _dataSource);
            var engine = new BGResultEngineCLT(_dataSource, new ResultFactory(_program));
            _core.AddInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE), engine);
            _core.AddInterfaceX(nameof(ResultEngineInterfaces.RESULT_TRANSLATOR), new ResultTranslatorCLT(engine));
            // The program's channel, on which the console service and its clients call it back.
            _channel = _dataSource.GetInterface<IChannelBuilder>("CHANNEL_BUILDER").BuildChannel("BeamGage");
        }

        private void StartService() => _service = new ConsoleServiceProcess();

        /// <summary>
        /// As the core does (004, CreateAutomationTrunk and EnableAutomation): the trunk that the automation
        /// assembly in the program's folder names is created on the core, told the shutdown event and id, and
        /// added to the console service's automation app manager (through the program's console channel).
        /// </summary>
        private void EnableAutomation()
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Fenreria.Automation.dll"));
            var named = assembly.GetCustomAttributes<NamedObjectAttribute>().First(n => n.AttributeName == "AUTOMATION_TRUNK");
            var type = Type.GetType($"{named.ObjectName}, {assembly.GetName()}", true);
            var trunk = (ICoreLogicTrunk)Activator.CreateInstance(type, _core);
            ((IAutomationConfigurer)trunk.GetInterfaceX("AUTOMATION_CONFIGURER")).Configure(_shutdown, Id);
            _console.GetAutomationAppManager().AddV5Instance(Id, trunk);
        }

        /// <summary> Another program: a client in an application domain of its own. </summary>
        private Client StartClient()
        {
            _clientDomain = AppDomain.CreateDomain("client", null, AppDomain.CurrentDomain.SetupInformation);
            return (Client)_clientDomain.CreateInstanceAndUnwrap(typeof(Client).Assembly.FullName, typeof(Client).FullName);
        }

        public void Dispose()
        {
            if (_clientDomain != null) AppDomain.Unload(_clientDomain);
            _service?.Dispose();
            _dataSource.Dispose();
            _channel.Dispose();
            _program.Dispose();
            _ports.Dispose();
        }

        [Fact]
        public void A_client_reaches_the_registered_program_whose_data_source_reports_that_none_is_connected()
        {
            StartService();
            EnableAutomation();

            var (reachedRemotely, name, online, status) = StartClient().DataSourceState(Id);

            Assert.True(reachedRemotely);
            Assert.Null(name);
            Assert.False(online);
            Assert.Equal(ADataSourceStatus.UNAVAILABLE, status);

            // A client that is done shuts the program down through the event the core handed its automation.
            Assert.True(_shutdown.WaitOne(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void Choosing_a_data_source_is_refused_while_the_connected_source_is_not_licensed_for_the_program()
        {
            StartService();
            EnableAutomation();

            var client = StartClient();
            using (var camera = new LicensedCamera(_core.GetInterface<IApplicationInfo>(nameof(ApplicationInterfaces.APPLICATION_INFO))))
            {
                // No source is connected: there is no licence to check.
                client.ChooseDataSource(Id, "GigE camera");

                _dataSource.GetInterface<IConsumer>("CONSUMER").Provider = camera;

                var error = Assert.Throws<InvalidDataSourceException>(() => client.ChooseDataSource(Id, "GigE camera"));
                Assert.Equal("License is invalid for the selected Data Source", error.Message);
            }
        }

        /// <summary>
        /// The automation's frame (075) on the core's frame computer manager tells each client of a new
        /// frame: a client whose handler fails is dropped, and the others still hear of every frame.
        /// </summary>
        [Fact]
        public void A_failing_frame_client_is_dropped_and_the_other_clients_still_hear_of_each_new_frame()
        {
            var frame = new AutomationFrameCapture(_core);
            var failed = 0;
            var heard = 0;
            frame.OnNewFrame += () => { failed++; throw new InvalidOperationException("client gone"); };
            frame.OnNewFrame += () => heard++;

            frame.ComputeFrame();
            frame.ComputeFrame();

            Assert.Equal(1, failed);
            Assert.Equal(2, heard);
        }

        /// <summary>
        /// The automation's power meter (078) while no source, and so no power meter, is connected: it
        /// has no wavelength and offers none, and a wavelength asked for is left alone.
        /// </summary>
        [Fact]
        public void Without_a_power_meter_the_automation_has_no_wavelength_and_offers_none()
        {
            var powerMeter = new AutomationPowerMeter(_core);

            Assert.Null(powerMeter.WaveLength);
            Assert.Empty(powerMeter.AvailableWaveLengths);
            powerMeter.WaveLength = "1064 nm";
            Assert.Null(powerMeter.WaveLength);
        }

        /// <summary>
        /// Listing the sources waits for the data servers that the enumeration started to end, but not
        /// for ever: a process named like one that starts meanwhile and keeps running holds it back a while.
        /// </summary>
        [Fact]
        public void Listing_the_sources_returns_while_a_process_named_like_a_data_server_that_started_meanwhile_keeps_running()
        {
            using (var finder = new FinderStartingAProcess())
            {
                _dataSource.AddInterfaceX("DATA_SOURCE_FINDER", finder);

                var listing = Task.Run(() => new AutomationDataSource(_core).DataSourceList);

                Assert.True(listing.Wait(TimeSpan.FromSeconds(30)));
                Assert.Empty(listing.Result);
            }
        }

        /// <summary> A finder whose enumeration starts a program named like a data server, which runs on. </summary>
        private sealed class FinderStartingAProcess : IDataSourceFinder, IDisposable
        {
            private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            private Process _process;

            public IReadOnlyList<IDSInfo> LastEnumeratedDataSources => new List<IDSInfo>();
            public IList<string> EnumerateComputersOnNetwork(string domain) => new List<string>();
            public IList<IDSInfo> EnumerateDataSources() => EnumerateDataSources(Environment.MachineName);
            public IList<string> ModelFilter() => new List<string>();
            public bool AddCallback(IServerChange callback) => true;
            public bool RemoveCallback(IServerChange callback) => true;
            public void EventRefresh(IServerChange callback) { }

            public IList<IDSInfo> EnumerateDataSources(string computer)
            {
                Directory.CreateDirectory(_folder);
                var program = Path.Combine(_folder, "OtherDataServer");
                File.Copy("/bin/sleep", program);
                _process = Process.Start(program, "600");
                return new List<IDSInfo>();
            }

            public void Dispose()
            {
                _process?.Kill();
                Directory.Delete(_folder, true);
            }
        }

        /// <summary> A program that drives the main program by its id, as a script does. </summary>
        public sealed class Client : MarshalByRefObject
        {
            public (bool ReachedRemotely, string Name, bool Online, ADataSourceStatus Status) DataSourceState(string id)
            {
                using (var program = new AutomatedBeamGage(id, false))
                {
                    var dataSource = program.DataSource;
                    return (RemotingServices.IsTransparentProxy(dataSource), dataSource.DataSource, dataSource.Online, dataSource.Status);
                }
            }

            public void ChooseDataSource(string id, string name)
            {
                using (var program = new AutomatedBeamGage(id, false))
                {
                    program.DataSource.DataSource = name;
                }
            }
        }

        /// <summary>
        /// The data server's provider of a camera whose plug-in keeps a licence, as the licensed plug-ins'
        /// trunks (026, 117) serve their raw data source under LICENSING; here the GigE camera core (108) on the
        /// PvDotNet stand-in's one camera, whose licence is read from the camera, which holds none.
        /// </summary>
        private sealed class LicensedCamera : SingletonRefObject, IProvider, IDisposable
        {
            private readonly PleoraCoreLogicTrunk _trunk = new PleoraCoreLogicTrunk();
            private readonly PleoraRawDataSource _source;

            public LicensedCamera(IApplicationInfo program)
            {
                _source = new PleoraRawDataSource(_trunk);
                Assert.True(_source.Connect("100001"));
                _trunk.AddInterfaceX("LICENSING", _source);
                // As the data server hands a source's trunk the program's description.
                _trunk.AddInterfaceX(ApplicationInterfaces.APPLICATION_INFO.ToString(), program);
            }

            public ICoreLogicTrunk RawDataSourceTrunk => _trunk;

            public string UniqueKey { get; set; } = Guid.NewGuid().ToString();

            public IDataServer DataServer { get; set; }

            public IDSInfo DataSourceInfo => null;

            public List<string> SubscribersList => new List<string>();

            public void Connect(IConsumer consumer, IDSInfo info) { }

            public void Disconnect(IConsumer consumer, bool stopSendingToConsumer) { }

            public void StartSending(IConsumer consumer) { }

            public void StopSending(IConsumer consumer) { }

            public void ShutDown() { }

            public void Dispose()
            {
                _source.Disconnect();
                _trunk.Dispose();
            }
        }
    }
}
