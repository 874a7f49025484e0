using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvsaLix.Application;
using EvsaLix.Composition;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Shell;
using EvsaLix.UI.Shell.Composition;
using Fenreria.Application.RingCore;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Tests.ConsoleService;
using Fenreria.Tests.DataServer;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Controllers;
using Xunit;

namespace Fenreria.Tests.RingCore
{
    /// <summary>
    /// The second program's close as its window (EvsaLix.UI's ribbon shell) asks the shutdown handlers, on the host
    /// that its start builds, in an application domain of its configuration file; the data servers that the console
    /// service starts for its product serve the simulated source.
    /// </summary>
    [Collection(PortSettings.Collection)]
    public class RingCoreSetupSaveTests
    {
        [Fact]
        public void TheCloseSavesTheSetupInUse_WithNoSourceAndWithTheSimulatedSource_AndTheNextStartLoadsIt()
        {
            var program = new RingCoreApplicationInfo();
            using (new PortSettings(start: PortSettings.DefaultChannelPort))
            using (new ProductKey(ProgramRunner.BinFolder, Version.Parse(program.GetDataServerVersion()), program.Prefix))
            using (var service = new ConsoleServiceProcess())
            {
                foreach (var source in new[] { "", "BeamMaker" })
                {
                    var found = RingCoreHostTests.Run("RingCore.UI.exe", CloseThenStart, domain => domain.SetData("source", source));
                    Assert.True(source + " loaded " + program.ApplicationType == found, found + "\n" + service.Output);
                }
            }
        }

        private static ICompositionHost Start(Action<CompositionGraph> beforeStart)
        {
            var host = RingCoreHostTests.BuildHost("--IsAutomated=true", "--IsHeadless=true");
            beforeStart(host.Graph);
            host.StartAsync(CancellationToken.None).GetAwaiter().GetResult();
            return host;
        }

        /// <summary>
        /// At first run (no setup in the user settings), the start loads the default setup; the close saves, with the
        /// source connected, to the setup in use; the next start's load reads back what the close wrote.
        /// </summary>
        private static void CloseThenStart()
        {
            // The plug-ins beside the program, whose types the connected source's state holds.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, name) =>
            {
                var plugIn = Path.Combine(ProgramRunner.BinFolder, new AssemblyName(name.Name).Name + ".dll");
                return File.Exists(plugIn) ? Assembly.LoadFrom(plugIn) : null;
            };
            var source = (string)AppDomain.CurrentDomain.GetData("source");
            var file = new RingCoreApplicationInfo().DefaultSetupPath;
            File.Delete(file);
            try
            {
                using (var host = Start(_ => { }))
                {
                    var controller = host.Graph.GetInstance<IDataSourceController>();
                    var finder = (IDataSourceFinder)host.Graph.GetInstance<ITrunkFactory>().GetTrunk(CoreLogicType.DataSource).GetInterfaceX("DATA_SOURCE_FINDER");
                    controller.ConnectToDataSource(finder.EnumerateDataSources().SingleOrDefault(s => s.DataSourceName == source));
                    File.Delete(file);
                    try
                    {
                        if (!host.Graph.GetAll<IShutdownHandler>().All(h => h.CanShutdownAsync().GetAwaiter().GetResult()) || !File.Exists(file))
                            throw new Exception("the close saved no setup");
                    }
                    finally
                    {
                        controller.ConnectToDataSource(null);
                    }
                }

                var found = "nothing loaded";
                using (Start(graph => graph.GetInstance<IStateBroadcaster>().LoadRequest.Subscribe(request => found =
                           string.Concat(request.State.GetStateAtPath(SettingPath.Create("DataSource"))?.Keys.Cast<object>() ?? new object[0])
                           + (request.CancelLoad ? " refused " : " loaded ") + request.State["ApplicationName"])))
                {
                    AppDomain.CurrentDomain.SetData("found", found);
                }
            }
            catch (Exception exception)
            {
                AppDomain.CurrentDomain.SetData("found", exception.ToString());
            }
        }
    }
}
