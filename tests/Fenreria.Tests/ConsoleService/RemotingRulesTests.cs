using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Remoting;
using Xunit;

namespace Fenreria.Tests.ConsoleService
{
    /// <summary> The rules that the console service's jobs rest on: ports, requests and their forms. </summary>
    [Collection(PortSettings.Collection)]
    public sealed class RemotingRulesTests
    {
        private static readonly Version V5 = new Version(5, 0);

        [Fact]
        public void PortFinder_GivesTheConsolePortAndFreePortsAboveIt_WrappingInItsRange()
        {
            // A count of 4 gives the range Start to Start + 3.
            using (var ports = new PortSettings(count: 4))
            {
                // Taking Start + 1 forces the finder to skip it.
                var listener = new TcpListener(IPAddress.Loopback, ports.Start + 1);
                listener.Start();
                try
                {
                    Assert.Equal(ports.Start, PortFinder.GetConsoleServicePort());
                    // 0 searches from the bottom: Start is the console port and Start + 1 is busy,
                    // so Start + 2 is returned.
                    Assert.Equal(ports.Start + 2, PortFinder.GetCCCPort(0));
                    Assert.Equal(ports.Start + 3, PortFinder.GetCCCPort(ports.Start + 2));
                    // Past Start + 3, the top of the range, the search wraps and returns Start +
                    // 2, skipping Start and the busy port.
                    Assert.Equal(ports.Start + 2, PortFinder.GetCCCPort(ports.Start + 3));
                }
                finally
                {
                    listener.Stop();
                }

                // A start that is not a number makes the finder throw InvalidDataException.
                File.WriteAllText(ports.Path, "<portSettings><start>ten</start></portSettings>");
                Assert.Throws<InvalidDataException>(() => PortFinder.GetConsoleServicePort());
            }
        }

        [Fact]
        public void DataServerRequest_FileAndSimulatedSourcesNeedOwnServers_AndEqualityIgnoresThatFlag()
        {
            // An empty name, FileConsole and beammaker sources each need a data server of their
            // own.
            Assert.True(DataServerRequest.CreateForDataSource("", "BGP", V5).RequiresOwnDataServer);
            Assert.True(DataServerRequest.CreateForDataSource("1~FileConsole~a~b~c", "BGP", V5).RequiresOwnDataServer);
            Assert.True(DataServerRequest.CreateForDataSource("1~beammaker~a~b~c", "BGP", V5).RequiresOwnDataServer);
            Assert.False(DataServerRequest.CreateForDataSource("cam1", "BGP", V5).RequiresOwnDataServer);
            Assert.False(DataServerRequest.CreateForEnumeration("BGP", V5).RequiresOwnDataServer);

            var own = DataServerRequest.CreateForDataSource("cam1", "BGP", V5);
            own.RequiresOwnDataServer = true;
            // The flag is left out of equality, and a prefix inside underscores equals the plain
            // one; the version is compared.
            Assert.Equal(DataServerRequest.CreateForDataSource("cam1", "_BGP_", V5), own);
            Assert.NotEqual(DataServerRequest.CreateForDataSource("cam1", "BGP", new Version(4, 0)), own);
        }

        [Fact]
        public void ServiceAgent_GetDataServer_TakesOnlyPrefixUnderscoreVersion()
        {
            IServiceAgent agent = new ServiceAgent(ChannelBuilder.Default, new Remoting.Logger(new Lazy<EventLog>(() => null)));

            // Only the prefix_version form is taken; a hyphen or a third part gives null.
            Assert.Null(agent.GetDataServer("cam1", "BGP-5.0"));
            Assert.Null(agent.GetDataServer("cam1", "BGP_5.0_x"));
        }
    }
}
