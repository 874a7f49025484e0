using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvsaLix.Application;
using EvsaLix.Composition;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Shell.Composition;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.Views;
using Fenreria.Application.RingCore;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Shell.Composition;
using RingCoreProfiler;
using RingCoreProfiler.Core.Properties;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.UI.Composition;
using RingCoreProfiler.UI.Shared.Loaders;
using SimpleInjector;
using Xunit;

namespace Fenreria.Tests.RingCore
{
    /// <summary>
    /// The second program's composition host as its start (032) builds it, for a run that another program drives
    /// without a window (the dummy shell): its services over its main trunk and the loaders of the shell assemblies
    /// beside it.
    /// </summary>
    public class RingCoreHostTests
    {
        internal static ICompositionHost BuildHost(params string[] arguments) =>
            RingCoreAnalyzerCompositionHostBuilder.BuildRingCoreShell(new CompositionHostBuilder("RingCoreProfiler", arguments)).Build();

        [Fact]
        public void TheHostComposesTheTrunksServicesAndTheShellAssemblysLoaders_WithoutAWindow()
        {
            using (var host = BuildHost("--IsAutomated=true", "--IsHeadless=true"))
            {
                var graph = host.Graph;
                Assert.False(graph.GetInstance<IShell>().TryPerformOnDataContext<object>(_ => { }));

                // The root composition: the program's main trunk and the ring-core engine's objects under it.
                var trunk = Assert.IsType<RingCoreProfilerCLT>(graph.GetInstance<ICoreLogicTrunk>());
                var engine = trunk.GetInterface<ISupportGetInterfaceX>("RESULT_ENGINE");
                Assert.Same(engine.GetInterfaceX("RING_CORE_APERTURE_SETTINGS"), graph.GetInstance<IRingCoreApertureSettings>());
                Assert.Same(engine.GetInterfaceX("CROSS_SECTION"), graph.GetInstance<ICrossSection>());

                // The data source controller over the trunk's data source trunk, which offers no source while no
                // console service runs.
                var controller = graph.GetInstance<IDataSourceController>();
                Assert.Same(controller, graph.GetInstance<IDataSourceController>());
                Assert.Null(controller.CurrentDataSource);
                Assert.Same(trunk.GetInterface<ICoreLogicTrunk>("DATA_SOURCE_TRUNK").GetInterfaceX("SOURCE_SELECT_CONNECT"), graph.GetInstance<ISourceSelectConnect>());

                // The loaders of RingCoreProfiler.UI.Shared.dll, found beside the program.
                var loaders = graph.GetAll<RibbonUILoader>().Select(l => l.GetType()).ToList();
                Assert.Contains(typeof(PersistenceBackstageLoader), loaders);
                Assert.Contains(typeof(OptionsUILoader), loaders);
            }
        }

        /// <summary>
        /// Runs in an application domain of the program's configuration file beside it, given data set there first;
        /// returns what the run set as "found".
        /// </summary>
        internal static string Run(string program, CrossAppDomainDelegate run, Action<AppDomain> prepare = null)
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var domain = AppDomain.CreateDomain(program, null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = Path.Combine(bin, program + ".config") });
            // The domain stays loaded: Mono frees, on its unload, what the generic Rx types that the host used there
            // share with this domain, and a later test's subscription then crashed the test host.
            prepare?.Invoke(domain);
            domain.DoCallBack(run);
            return (string)domain.GetData("found");
        }

        /// <summary>
        /// In an application domain of each program's configuration file beside it: the second program's names its own
        /// description, which its setup options take its default setup's place from and its setup tracker loads that
        /// setup (047's) under; the main program's names none and keeps the first of Fenreria.Application.dll.
        /// </summary>
        [Fact]
        public void EachProgramRunsUnderItsOwnDescription_AndTheSecondProgramLoadsItsDefaultSetup()
        {
            Assert.Equal("BGP", Run("Fenreria.Version5.exe", () => AppDomain.CurrentDomain.SetData("found", EvsaLixApplication.FindApplicationInfo().Prefix)));
            var setup = Run("RingCore.UI.exe", () =>
            {
                using (var host = BuildHost("--IsAutomated=true", "--IsHeadless=true"))
                {
                    var file = Path.GetTempFileName();
                    File.WriteAllBytes(file, CoreResource.DefaultSetup);
                    var tracker = host.Graph.GetInstance<ISetupTracker>();
                    var loaded = false;
                    host.Graph.GetInstance<IStateBroadcaster>().LoadRequest.Subscribe(request => loaded = !request.CancelLoad);
                    tracker.Load(file, null);
                    File.Delete(file);
                    AppDomain.CurrentDomain.SetData("found", loaded ? (string)host.Graph.GetInstance<SetupOptions>().DefaultSetupPath : "refused");
                }
            });
            Assert.Equal(new RingCoreApplicationInfo().DefaultSetupPath, setup);
        }

        /// <summary>
        /// A data file that is loaded with no load configured first (the configuration is optional) gives its data
        /// state to the program.
        /// </summary>
        [Fact]
        public void ADataFile_IsLoadedWithNoLoadConfiguredFirst()
        {
            var found = Run("RingCore.UI.exe", () =>
            {
                var file = Path.Combine(ProgramRunner.NewTempFolder(), "data.rcData");
                try
                {
                    using (var host = BuildHost("--IsAutomated=true", "--IsHeadless=true"))
                    {
                        var manager = host.Graph.GetInstance<IDataPersistenceManager>();
                        manager.Save(file, null);
                        var loaded = "nothing loaded";
                        host.Graph.GetInstance<IStateBroadcaster>().LoadRequest.Subscribe(request => loaded = "loaded");
                        manager.Load(file, new SilentProgress());
                        AppDomain.CurrentDomain.SetData("found", loaded);
                    }
                }
                catch (Exception exception)
                {
                    AppDomain.CurrentDomain.SetData("found", exception.ToString());
                }
            });
            Assert.Equal("loaded", found);
        }

        private sealed class SilentProgress : IProgressUpdater
        {
            public bool Indeterminate { get; set; }

            public double Progress { get; set; }

            public string ProgressMessage { get; set; }

            public void Show()
            {
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// The program as the README starts it in a terminal (script's, in which Mono hands Ctrl+C to the program), in
        /// folders of its own: while it runs, a second copy finds its single-instance lock held and ends with 2; Ctrl+C
        /// stops its host and ends Main on another thread than the one that took the lock, with 0, and it starts again.
        /// </summary>
        [Fact]
        public void TheSecondProgramEndsOnCtrlCWithCode0_AndStartsAgainAtOnce()
        {
            var folder = ProgramRunner.NewTempFolder();
            var config = Path.Combine(folder, "config");
            var exe = Path.Combine(ProgramRunner.BinFolder, "RingCore.UI.exe");
            const string arguments = "--IsAutomated=true --IsHeadless=true";
            void Folders(ProcessStartInfo info)
            {
                info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(folder, "data");
                info.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
            }

            for (var run = 0; run < 2; run++)
            {
                if (Directory.Exists(config)) Directory.Delete(config, true);
                var info = new ProcessStartInfo("script", $"-qec \"exec mono '{exe}' {arguments}\" /dev/null")
                {
                    WorkingDirectory = folder,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                Folders(info);
                using (var terminal = Process.Start(info))
                {
                    try
                    {
                        terminal.BeginOutputReadLine();
                        terminal.BeginErrorReadLine();

                        // The host has started, and so listens for Ctrl+C, once it has loaded its setup, the default
                        // one that it writes at first run.
                        var deadline = DateTime.UtcNow.AddMinutes(1);
                        while (!Directory.Exists(config) || !Directory.EnumerateFiles(config, "settings.rcSetup", SearchOption.AllDirectories).Any())
                        {
                            Assert.True(DateTime.UtcNow < deadline && !terminal.HasExited, "the program did not start");
                            Thread.Sleep(200);
                        }

                        Assert.Equal(2, ProgramRunner.Run(exe, arguments, folder, Folders).ExitCode);

                        var program = File.ReadAllText($"/proc/{terminal.Id}/task/{terminal.Id}/children").Trim();
                        Process.Start("kill", "-INT " + program).WaitForExit();
                        Assert.True(terminal.WaitForExit(30000), "Ctrl+C did not end the program");
                        Assert.Equal(0, terminal.ExitCode);
                    }
                    finally
                    {
                        if (!terminal.HasExited) terminal.Kill();
                    }
                }
            }
        }

        [Fact]
        public void ALoaderWhoseDependencyIsMissing_IsReportedWhenTheShellTakesTheLoaders()
        {
            var builder = new CompositionHostBuilder("RingCoreProfiler");
            using (var host = builder.LoadShellAssemblies(new Wildcard("Fenreria.Tests.dll")).Build())
            {
                var error = Assert.Throws<ActivationException>(() => host.Graph.GetAll<RibbonUILoader>());
                Assert.Contains(nameof(IMissingService), error.Message);
            }
        }

        [Fact]
        public void AnOptionIsReadFromTheConfiguration_AndKeepsItsDefaultWhenAbsent()
        {
            SplashOptions Splash(params string[] arguments)
            {
                using (var host = new CompositionHostBuilder("RingCoreProfiler", arguments).UseOptions<SplashOptions>().Build())
                {
                    return host.Graph.GetInstance<SplashOptions>();
                }
            }

            Assert.False(Splash().ShowSplash);
            Assert.True(Splash("--SplashOptions:ShowSplash=true").ShowSplash);
        }
    }

    public interface IMissingService
    {
    }

    /// <summary>
    /// A loader of a shell assembly that needs a service that nothing registers.
    /// </summary>
    public class LoaderWithMissingService : RibbonUILoader
    {
        public LoaderWithMissingService(IMissingService service)
        {
        }

        public override System.Threading.Tasks.Task Load(IRibbonUIBuilder builder) => System.Threading.Tasks.Task.CompletedTask;
    }
}
