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
        private ConsoleServiceProcess _service;

        private string Output => _service.Output;

        private void StartService() => _service = new ConsoleServiceProcess();

        private int StopService() => _service.Stop();

        public void Dispose()
        {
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
