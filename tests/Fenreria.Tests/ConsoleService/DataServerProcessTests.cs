using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Remoting;
using Xunit;

namespace Fenreria.Tests.ConsoleService
{
    /// <summary>
    /// The console service's handling of data server processes. The data server (014) is played by
    /// a shell script that prints what a data server prints; its id is a free port, as in TCP mode.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public sealed class DataServerProcessTests : IDisposable
    {
        private readonly PortSettings _ports = new PortSettings();
        private readonly string _folder = ProgramRunner.NewTempFolder();
        /// <summary>
        /// The logger is given a null event log.
        /// </summary>
        private readonly Remoting.Logger _logger = new Remoting.Logger(new Lazy<EventLog>(() => null));

        public void Dispose() => _ports.Dispose();

        /// <summary> A data server that prints its lines, then waits for the stop file before printing the last. </summary>
        private string DataServer(string startLines, string lastLine)
        {
            var path = Path.Combine(_folder, "Fenreria.DataServer");
            // $0 is the script's own path, so the loop polls every 0.1 s for exactly the file that
            // Stop writes.
            File.WriteAllText(path,
                "#!/bin/sh\n" + startLines + "\nwhile [ ! -e \"$0.stop\" ]; do sleep 0.1; done\n" + lastLine + "\n");
            // The script must be executable before it is started; waiting makes sure chmod has
            // finished.
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();
            return path;
        }

        private static void Stop(string dataServer) => File.WriteAllText(dataServer + ".stop", "");

        private static DataServerRequest Request() => DataServerRequest.CreateForDataSource("cam1", "BGP", new Version(5, 0));

        private sealed class Notifier : IDataServerLifetimeNotifier
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public string Seen;

            /// <summary>
            /// Seen is set before Done, so a caller that waited on Done reads the final text.
            /// </summary>
            public void Crashed(DataServerRequest request) { Seen = "crashed " + request; Done.Set(); }

            public void Exited(DataServerRequest request) { Seen = "exited " + request; Done.Set(); }
        }

        [Fact]
        public void ReadyDataServer_IsKeptUntilItShutsDown_AndItsExitIsReported()
        {
            var id = ChannelBuilder.Default.GetUniquePortName();
            var dataServer = DataServer("echo \"[DS-cam1] Data server running $1\"", "echo \"Data server shut down\"");
            var handler = new DataServerProcessHandler(dataServer, Request(), _logger);
            var collection = new DataServerProcessCollection(_logger);
            var notifier = new Notifier();

            // Returns only after the script prints its running line, since a shutdown line printed
            // first makes this call throw.
            var instance = handler.GetDataServerInstance(id);
            collection.AddProcess(handler);
            handler.AddLifetimeNotifier(notifier);

            Assert.Equal(id, instance.ServerId);
            Assert.Same(handler, collection.FindByDataServer("cam1"));
            Assert.Single(collection.GetAllInstances());
            Stop(dataServer);
            Assert.True(notifier.Done.Wait(TimeSpan.FromSeconds(20)));
            // The request prints as name, prefix and version joined by hyphens.
            Assert.Equal("exited cam1-BGP-5.0", notifier.Seen);
            // An exited process is dropped from the collection.
            Assert.Null(collection.FindByProcessId(instance.ProcessId));
        }

        [Fact]
        public void DataServerThatEndsWithoutShuttingDown_IsReportedAsCrashed()
        {
            // The running line has no "[DS-cam1]" prefix yet still counts as ready; exiting
            // without the shutdown line counts as a crash.
            var dataServer = DataServer("echo \"Data server running $1\"", "exit 3");
            var handler = new DataServerProcessHandler(dataServer, Request(), _logger) { ResponseTimeout = TimeSpan.FromSeconds(2) };
            var notifier = new Notifier();

            handler.GetDataServerInstance(ChannelBuilder.Default.GetUniquePortName());
            handler.AddLifetimeNotifier(notifier);
            Stop(dataServer);

            Assert.True(notifier.Done.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal("crashed cam1-BGP-5.0", notifier.Seen);
        }

        [Fact]
        public void DataServerThatShutsDownBeforeReady_IsRefused()
        {
            var dataServer = DataServer("echo \"Data server shut down\"", "");
            var handler = new DataServerProcessHandler(dataServer, Request(), _logger);

            Assert.Throws<InvalidDataSourceException>(() => handler.GetDataServerInstance(ChannelBuilder.Default.GetUniquePortName()));
            // A refused process leaves no instance.
            Assert.Null(handler.Instance);
        }
    }
}
