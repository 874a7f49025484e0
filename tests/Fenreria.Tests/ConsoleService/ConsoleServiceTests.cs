using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Remoting;
using Xunit;

namespace Fenreria.Tests.ConsoleService
{
    /// <summary>
    /// The console service runs as a user starts it here (mono Fenreria.ConsoleService.exe --nokill),
    /// from the tests' output folder, where the build put it beside its parts. It and the client in
    /// this process read one PortFinder.config.xml there, which each test points at a free loopback
    /// port of its own; the client reaches the service through ConsoleChannel, as the main program does.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class ConsoleServiceTests : IDisposable
    {
        private readonly PortSettings _ports = new PortSettings();
        private readonly string _eventLogFolder = ProgramRunner.NewTempFolder();
        private readonly StringBuilder _output = new StringBuilder();
        private Process _service;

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

        /// <summary> Ends the service as end of input does at a console; returns its exit code. </summary>
        private int StopService()
        {
            _service.StandardInput.Close();
            Assert.True(_service.WaitForExit(30000), "the service did not stop:\n" + Output);
            _service.WaitForExit();
            return _service.ExitCode;
        }

        public void Dispose()
        {
            if (_service != null && !_service.HasExited)
            {
                _service.Kill();
                _service.WaitForExit(10000);
            }
            _service?.Dispose();
            _ports.Dispose();
        }

        [Fact]
        public void ServiceAgent_AnswersFromTheRunningServiceAndTheServiceStopsCleanly()
        {
            StartService();

            var agent = new ConsoleChannel().GetServiceAgent();

            Assert.Empty(agent.ActiveDataServers);
            // No product is registered here, so the service's launcher finds no data server to start.
            var error = Assert.Throws<InvalidDataSourceException>(
                () => agent.RequestDataServer(DataServerRequest.CreateForDataSource("cam1", "BGP", new Version(5, 0))));
            Assert.Contains("Unable to find version BGP", error.Message);
            Assert.Equal(0, StopService());
            Assert.Contains("Requesting camera (cam1) data server for BGP 5.0", Output);
        }

        [Fact]
        public void AutomationAppManager_KeepsInstancesAndCallsBackTheirClients()
        {
            StartService();

            // The client's own channel carries the service's calls back, as the automation library builds it.
            using (ChannelBuilder.Default.BuildChannel("BGAutomation"))
            {
                var manager = new ConsoleChannel().GetAutomationAppManager();
                var client = new AutomationClient();
                manager.AddCallback(client);

                manager.AddV5Instance("bench-1", "instance one");

                Assert.Equal(new[] { "bench-1" }, client.Added);
                Assert.Equal(new[] { "bench-1" }, manager.GetV5Instances());
                Assert.Equal("instance one", manager.GetV5Instance("bench-1"));
                Assert.Throws<V5AppServerException>(() => manager.AddV5Instance("bench-1", "again"));
                manager.DeleteV5Instance("bench-1");
                Assert.Empty(manager.GetV5Instances());
            }
        }

        [Fact]
        public void GetServiceAgent_WithNoServiceRunningOrInstalled_ThrowsUnavailable()
        {
            var status = ConsoleServiceHelper.GetConsoleServiceStatus();
            Assert.False(status.IsRunning);
            Assert.False(status.IsServiceInstalled);

            Assert.Throws<ConsoleServiceUnavailableException>(() => new ConsoleChannel().GetServiceAgent());
        }

        private sealed class AutomationClient : MarshalByRefObject, IAutomationClient
        {
            public List<string> Added { get; } = new List<string>();

            public void InstanceAdded(string id) => Added.Add(id);
        }
    }

    /// <summary>
    /// Writes PortFinder.config.xml where the code reads it, with a free loopback port as the console
    /// service's port and the range above it for data servers; removes it again.
    /// </summary>
    public sealed class PortSettings : IDisposable
    {
        public const string Collection = "PortFinder.config.xml";

        /// <summary>
        /// The one console port of the tests that reach the service as the main program does, through
        /// its data source trunk: that trunk's ConsoleChannel.Default keeps the first port it reads.
        /// </summary>
        public static readonly int DefaultChannelPort = FreePort();

        public PortSettings(int count = 100, int start = 0)
        {
            Start = start != 0 ? start : FreePort();
            File.WriteAllText(Path,
                $"<?xml version=\"1.0\" encoding=\"utf-8\" ?><portSettings><start>{Start}</start><count>{count}</count></portSettings>");
        }

        public int Start { get; }

        public string Path { get; } = ConsoleRegistryHelper.GetPortFinderConfigPath();

        public void Dispose() => File.Delete(Path);

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
