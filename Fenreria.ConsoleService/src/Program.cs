/*
 * Entry point that configures and runs the console service under Topshelf. Before each start it
 * kills running data server processes unless --nokill is given, then calls ConsoleService.Start.
 * It sets up LocalSystem identity, automatic start, restart on crash, timeouts, names and event
 * log source creation at install. A restart switch swaps in RestartConfigurator. One Logger,
 * writing to the Application event log, is shared by all of these.
 */
namespace Fenreria.ConsoleService
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using Fenreria.Interfaces.ConsoleService;
    using Fenreria.Remoting;
    using Topshelf;

    static class Program
    {
        /// <summary>
        /// Each killed process is waited on for at most five seconds; if it is still alive,
        /// WaitForExit returns false, that result is ignored and the loop moves on.
        /// </summary>
        private static readonly TimeSpan DataServerKillTimeout = TimeSpan.FromSeconds(5);

        private static void KillDataservers(Logger logger)
        {
            // A process matches if its name contains the text or if
            // ConsoleServiceHelper.RunsUnderMono returns true for the given executable name.
            var dataServers = Process.GetProcesses().Where(p => p.ProcessName.Contains("Fenreria.DataServer")
                                                                || ConsoleServiceHelper.RunsUnderMono(p, "Fenreria.DataServer.exe"));
            foreach (var dataServer in dataServers)
            {
                // A failure on one process is logged as a warning and does not stop the other
                // kills or the service start.
                try
                {
                    logger.Warning($"Killing pre-existing data server process ({dataServer.Id})");
                    dataServer.Kill();
                    dataServer.WaitForExit((int) DataServerKillTimeout.TotalMilliseconds);
                }
                catch (Exception e)
                {
                    logger.Warning($"Failed to kill data server: {e}");
                }
            }
        }

        static void Main(string[] args)
        {
            // Lazy defers creating the EventLog until the first log call.
            var logger = new Logger(new Lazy<EventLog>(() => new EventLog("Application", Environment.MachineName, "Fenreria Console Service")));

            HostFactory.Run(x =>
            {
                // Service info
                x.Service<ConsoleService>(sc =>
                {
                    sc.ConstructUsing(_ => new ConsoleService(logger));
                    sc.WhenStarted((s, c) =>
                    {
                        // This checks Main's raw arguments for the exact text; the switch is also
                        // registered below so that Topshelf accepts it on its own command line.
                        if (!args.Contains("--nokill"))
                        {
                            KillDataservers(logger);
                        }
                        return s.Start(c);
                    });
                    sc.WhenStopped((s, c) => s.Stop(c));
                });

                // Let it run as local system
                x.RunAsLocalSystem();
                x.StartAutomatically();

                // startup and recovery stuffs
                x.OnException(error =>
                {
                    logger.Error($"Console service startup failed.{Environment.NewLine}{Environment.NewLine}{error}");
                });
                x.EnableServiceRecovery(rsc =>
                {
                    rsc.OnCrashOnly();
                    // Three recovery actions, each restarting the service after one minute, with a
                    // failure count reset period of zero days.
                    rsc.RestartService(1);
                    rsc.RestartService(1);
                    rsc.RestartService(1);
                    rsc.SetResetPeriod(0);
                });
                // These timeouts also reach RestartHost through its settings as StopTimeOut and
                // StartTimeOut.
                x.SetStopTimeout(TimeSpan.FromMinutes(1));
                x.SetStartTimeout(TimeSpan.FromSeconds(30));

                x.SetDescription("Fenreria data server manager");
                x.SetDisplayName("Fenreria Console Service");
                x.SetServiceName("Fenreria Console Service");

                x.DependsOnEventLog();

                x.BeforeInstall(settings =>
                {
                    // The source is the service name, which matches the source the Logger writes
                    // to, so logging works after install.
                    if (!EventLog.SourceExists(settings.ServiceName))
                    {
                        EventLog.CreateEventSource(settings.ServiceName, "Application");
                    }
                });

                // Allow for command line switches
                x.AddCommandLineSwitch("nokill", _ => { });
                x.AddCommandLineSwitch("restart", restart =>
                {
                    if (restart)
                    {
                        // With the switch set, the builder is wrapped so that the run stops and
                        // starts the installed service through RestartHost instead of hosting it
                        // in this process.
                        x.AddConfigurator(new RestartConfigurator(logger));
                    }
                });
            });
        }
    }
}
