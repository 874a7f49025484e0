using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Fenreria.DataServer;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Remoting;
using Fenreria.Tests.ConsoleService;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Microsoft.Win32;
using Xunit;

namespace Fenreria.Tests.DataServer
{
    /// <summary>
    /// The data server (014) as the console service starts it: from the product root that the registry
    /// names, here the tests' output folder, where the build put both programs beside their parts.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class DataServerTests : IDisposable
    {
        private static readonly Version AppVersion = new Version(5, 0);
        private readonly PortSettings _ports = new PortSettings();
        private readonly ProductKey _product = new ProductKey(AppContext.BaseDirectory, AppVersion);
        private ConsoleServiceProcess _service;
        private int? _dataServerId;

        private static string DataServerExe => Path.Combine(AppContext.BaseDirectory, "Fenreria.DataServer.exe");

        private string Output => _service.Output;

        private void StartService() => _service = new ConsoleServiceProcess();

        public void Dispose()
        {
            _service?.Dispose();
            if (_dataServerId is int id)
            {
                try { Process.GetProcessById(id).Kill(); } catch { /* it has ended */ }
            }
            _product.Dispose();
            _ports.Dispose();
        }

        [Fact]
        public void ConsoleServiceStartsADataServer_WhoseDataServerAnswersTheClient_UntilItShutsDown()
        {
            StartService();
            var agent = new ConsoleChannel().GetServiceAgent();

            var dataServer = agent.RequestDataServer(DataServerRequest.CreateForEnumeration(_product.Prefix, AppVersion));

            var instance = Assert.Single(agent.ActiveDataServers);
            _dataServerId = instance.ProcessId;
            Assert.Contains($"Attempting to start a data server for {_product.Prefix} {AppVersion} at {DataServerExe} with id {instance.ServerId}", Output);
            // The source plug-ins (Fenreria.Source.*.dll) that stand beside this data server find their
            // stand-in cameras and the file source (027); each source found names its plug-in there.
            var sources = ((IRawDataSourceEnumerator)dataServer).EnumerateDataSources();
            Assert.Contains(sources, source => source.DataSourceName == "FileConsole");
            Assert.All(sources, source => Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, source.FileName)), source.FileName));

            ((IDataServer)dataServer).ShutDown();
            Assert.True(SpinWait.SpinUntil(() => agent.ActiveDataServers.Count == 0, TimeSpan.FromSeconds(30)), "the data server did not end:\n" + Output);
            _service.Stop();
        }

        [Fact]
        public void Launcher_RefusesAProductRootWithoutADataServer()
        {
            using (var emptyRoot = new ProductKey(ProgramRunner.NewTempFolder(), AppVersion))
            {
                var launcher = new DataServerLauncher(ChannelBuilder.Default, new Remoting.Logger(new Lazy<EventLog>(() => null)));

                var error = Assert.Throws<InvalidDataSourceException>(
                    () => launcher.LaunchDataServer(DataServerRequest.CreateForEnumeration(emptyRoot.Prefix, AppVersion)));
                Assert.Equal("The product app root does not contain a data server.", error.Message);
            }
        }

        [Fact]
        public void DataServerWithoutAnId_PrintsItsFailureAndExits()
        {
            var (exitCode, output) = ProgramRunner.Run(DataServerExe, "", ProgramRunner.NewTempFolder());

            Assert.Equal(0, exitCode);
            Assert.Equal("DataServer Failed", output.Trim());
        }
    }

    /// <summary>
    /// The data server's shared parts on their own, with stand-ins for the clients and camera that
    /// call them over remoting.
    /// </summary>
    public sealed class DataServerPartsTests
    {
        [Fact]
        public void SubscriptionRate_KeepsTheRequestedRate_WhenTheCameraRateIsSetAgain()
        {
            var rate = new SubscriptionRate(null);
            rate.CameraRate = new CameraFrameRate { FrameRate = 1 };
            rate.SetRate(2, 4, false);

            // The camera reports its rate again, as it does when a client connects or the rate changes.
            rate.CameraRate = new CameraFrameRate { FrameRate = 1 };

            // Two frames in four seconds of a camera at one frame a second: every second frame.
            var passed = 0;
            for (ulong id = 1; id <= 10; id++)
            {
                passed += rate.ConsumeFrame(id) ? 1 : 0;
            }
            Assert.Equal(5, passed);
        }

        [Fact]
        public void SubscriptionRate_KeepsTheRequestedRate_WhenTheSourceStarts()
        {
            var consumer = new StartStopConsumer();
            var rate = new SubscriptionRate(consumer);
            rate.CameraRate = new CameraFrameRate { FrameRate = 30 };
            rate.SetRate(1, 2, false);

            consumer.Start();

            // One frame in two seconds of a camera at thirty frames a second: frames 1 and 61.
            var passed = 0;
            for (ulong id = 1; id <= 120; id++)
            {
                passed += rate.ConsumeFrame(id) ? 1 : 0;
            }
            Assert.Equal(2, passed);
        }

        [Fact]
        public void SubscriptionRate_KeepsTheRequestedRate_WhenAFrameIsSkipped()
        {
            var rate = new SubscriptionRate(null);
            rate.CameraRate = new CameraFrameRate { FrameRate = 30 };
            rate.SetRate(10, 1, false);

            // Ten frames a second of a camera at thirty: 101, 103, 106, 110 and so on, twenty in two seconds. Frame
            // 103 never arrives, so 104 is passed in its place and the schedule goes on at 106.
            var passed = 0;
            for (ulong id = 101; id <= 160; id++)
            {
                passed += id != 103 && rate.ConsumeFrame(id) ? 1 : 0;
            }
            Assert.Equal(20, passed);
        }

        [Fact]
        public void SubscriptionRate_LeavesTheRawDataSource_WhenDisposed()
        {
            var consumer = new StartStopConsumer();
            var source = (RoutineClient)consumer.RawDataSourceTrunk.GetInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString());

            new SubscriptionRate(consumer).Dispose();

            Assert.False(source.HasCallback);
        }

        [Fact]
        public void EGBServer_DetachesThePreviousAutoExposureClient_WhenAnotherStartsIt()
        {
            var server = new EGBServer();
            var first = new RoutineClient();
            var second = new RoutineClient();
            server.ToggleStartStop((IAutoX)first);
            server.ToggleStartStop((IAutoX)second);

            first.Report(true);

            Assert.False(server.AutoXInProcess);
        }

        [Fact]
        public void EGBServer_DetachesThePreviousSetupClient_WhenAnotherStartsIt()
        {
            var server = new EGBServer();
            var first = new RoutineClient();
            var second = new RoutineClient();
            server.ToggleStartStop((ISetupEGB)first);
            server.ToggleStartStop((ISetupEGB)second);

            first.Report(true);

            Assert.False(server.SetupEGBInProcess);
        }

        private sealed class CameraFrameRate : IFrameRate
        {
            public double FrameRate { get; set; }

            public List<double> GetSupportedFrameRates() => throw new NotSupportedException();

            public void GetFrameRateRange(out double iMin, out double iMax, out double iDefault) => throw new NotSupportedException();
        }

        /// <summary>
        /// A client's consumer: its start reports the new status to the subscribers, and its raw data
        /// source takes any subscriber.
        /// </summary>
        private sealed class StartStopConsumer : IConsumer, ISourceStartStop
        {
            private IServerChange _callback;

            public StartStopConsumer()
            {
                var trunk = new CoreLogicTrunk();
                trunk.AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), new RoutineClient());
                RawDataSourceTrunk = trunk;
            }

            public event DataServerEvents._IRawFrame NewFrame { add { } remove { } }

            public ICoreLogicTrunk RawDataSourceTrunk { get; }

            public IProvider Provider { get; set; }

            public ISubscriptionRate SubscriptionRate { get; set; }

            public DataSourceStatus Status { get; private set; } = DataSourceStatus.Paused;

            public Exception Exception => null;

            public bool IsReceiving => Status == DataSourceStatus.Running;

            public string UniqueKey { get; } = Guid.NewGuid().ToString();

            public void Start()
            {
                Status = DataSourceStatus.Running;
                (_callback as ISourceStartStopChange).SourceStatusChanged(this);
            }

            public void Stop() => throw new NotSupportedException();

            public void ReceiveData(IRawFrame frame) => throw new NotSupportedException();

            public void Reset() => throw new NotSupportedException();

            public void CoreErrorHandler(Exception e) => throw new NotSupportedException();

            public bool AddCallback(IServerChange callback)
            {
                _callback = callback;
                return true;
            }

            public bool RemoveCallback(IServerChange callback) => true;

            public void EventRefresh(IServerChange callback) { }
        }

        /// <summary>
        /// A data source's auto exposure or EGB setup: it keeps the server's router that subscribes to
        /// it and reports its state through that router, as the client's routine does.
        /// </summary>
        private sealed class RoutineClient : IAutoX, ISetupEGB, ISupportServerChange
        {
            private IServerChange _callback;

            public bool AutoXInProcess { get; private set; }

            public bool SetupEGBInProcess { get; private set; }

            public bool HasCallback => _callback != null;

            public bool AutoXEnabled { get; set; } = true;

            public bool AutoXOn { get; set; }

            public void Report(bool inProcess)
            {
                AutoXInProcess = SetupEGBInProcess = inProcess;
                (_callback as IAutoXChange)?.AutoXChange(this);
                (_callback as ISetupEGBChange)?.SetupEGBStatusChange(this);
            }

            public bool AddCallback(IServerChange callback)
            {
                _callback = callback;
                return true;
            }

            public bool RemoveCallback(IServerChange callback)
            {
                if (_callback != callback)
                {
                    return false;
                }
                _callback = null;
                return true;
            }

            public void EventRefresh(IServerChange callback) { }

            public void ToggleStart() { }

            public void StartEGB() { }

            public IRawFrame ProcessFrame(IFrame frame, int minValue, int maxValue, ref int avg, out ProcessingStatus status) => throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The product's registry entry as the installer writes it on Windows (here in Mono's registry):
    /// the prefix's key name under the console service's node, and under that key the product root
    /// and version. A prefix of its own keeps it apart from other tests; it is removed again.
    /// </summary>
    public sealed class ProductKey : IDisposable
    {
        public ProductKey(string root, Version version, string prefix = null)
        {
            Prefix = prefix ?? Prefix;
            using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (var map = hive.CreateSubKey(ConsoleRegistryHelper.CONSOLE_REGISTRY_NODE))
                    map.SetValue(Prefix, KeyName);
                using (var product = hive.CreateSubKey(ConsoleRegistryHelper.FENRERIA_REGISTRY_NODE + "\\" + KeyName))
                {
                    product.SetValue(ConsoleRegistryHelper.ROOT_REGISTRY_VALUE_NAME, root);
                    product.SetValue(ConsoleRegistryHelper.APP_VERSION_REGISTRY_VALUE_NAME, version.ToString());
                }
            }
        }

        public string Prefix { get; } = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        private string KeyName => "Fenreria Tests " + Prefix;

        public void Dispose()
        {
            using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                hive.DeleteSubKeyTree(ConsoleRegistryHelper.FENRERIA_REGISTRY_NODE + "\\" + KeyName, false);
                using (var map = hive.OpenSubKey(ConsoleRegistryHelper.CONSOLE_REGISTRY_NODE, true))
                    map?.DeleteValue(Prefix, false);
            }
        }
    }
}
