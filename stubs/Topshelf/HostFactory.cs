// Stand-in for Topshelf's HostFactory and host configurator (Topshelf is not served): the members
// that 085's Program calls. Run from a console it starts the service, runs until Ctrl+C or end of
// input and stops it; the service manager's commands (install, uninstall, start, stop) are the
// Windows service manager's part, which this stand-in only reports.
using System;
using System.Collections.Generic;
using System.Linq;
using Topshelf.Builders;
using Topshelf.HostConfigurators;
using Topshelf.Runtime;

namespace Topshelf
{
    public static class HostFactory
    {
        /// <summary> Configures the host, then runs it with this program's command line. </summary>
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            var exitCode = configurator.Run(Environment.GetCommandLineArgs().Skip(1).ToArray());
            Environment.ExitCode = (int)exitCode;
            return exitCode;
        }
    }

    public sealed class HostConfigurator
    {
        private static readonly string[] ServiceManagerCommands = { "install", "uninstall", "start", "stop" };
        private readonly HostSettingsValues _settings = new HostSettingsValues();
        private readonly Dictionary<string, Action<bool>> _switches = new Dictionary<string, Action<bool>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<HostBuilderConfigurator> _configurators = new List<HostBuilderConfigurator>();
        private readonly List<Action<InstallHostSettings>> _beforeInstall = new List<Action<InstallHostSettings>>();
        private ServiceBuilder _serviceBuilder;
        private Action<Exception> _onException;

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var serviceConfigurator = new ServiceConfigurator<T>();
            configure(serviceConfigurator);
            _serviceBuilder = serviceConfigurator;
        }

        // How the Windows service manager runs and starts the installed service: nothing to do from a console.
        public void RunAsLocalSystem() { }

        public void StartAutomatically() { }

        public void DependsOnEventLog() { }

        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure) => configure(new ServiceRecoveryConfigurator());

        public void OnException(Action<Exception> callback) => _onException = callback;

        public void SetStopTimeout(TimeSpan timeout) => _settings.StopTimeOut = timeout;

        public void SetStartTimeout(TimeSpan timeout) => _settings.StartTimeOut = timeout;

        public void SetDescription(string description) => _settings.Description = description;

        public void SetDisplayName(string name) => _settings.DisplayName = name;

        public void SetServiceName(string name) => _settings.ServiceName = name;

        public void BeforeInstall(Action<InstallHostSettings> callback) => _beforeInstall.Add(callback);

        /// <summary> A switch given as -name or --name on the command line; the callback gets whether it was given. </summary>
        public void AddCommandLineSwitch(string name, Action<bool> callback) => _switches[name] = callback;

        public void AddConfigurator(HostBuilderConfigurator configurator) => _configurators.Add(configurator);

        internal TopshelfExitCode Run(string[] args)
        {
            string command = null;
            var given = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in args)
            {
                if (arg.StartsWith("-"))
                {
                    var name = arg.TrimStart('-');
                    if (!_switches.ContainsKey(name))
                    {
                        Console.Error.WriteLine($"Unknown command-line switch: {arg}");
                        return TopshelfExitCode.InvalidArgument;
                    }
                    given.Add(name);
                }
                else if (command == null && ServiceManagerCommands.Contains(arg, StringComparer.OrdinalIgnoreCase))
                {
                    command = arg.ToLowerInvariant();
                }
                else
                {
                    Console.Error.WriteLine($"Unknown command: {arg}");
                    return TopshelfExitCode.InvalidArgument;
                }
            }

            // The switches' callbacks may add configurators, so they run before the host is built.
            foreach (var commandLineSwitch in _switches.ToList())
            {
                commandLineSwitch.Value(given.Contains(commandLineSwitch.Key));
            }

            if (_serviceBuilder == null)
            {
                Console.Error.WriteLine("No service was configured.");
                return TopshelfExitCode.InvalidArgument;
            }

            var environment = new ConsoleHostEnvironment();
            HostBuilder builder;
            if (command == null)
            {
                builder = new RunBuilder(environment, _settings, _onException);
            }
            else if (command == "install")
            {
                builder = new InstallBuilder(environment, _settings);
            }
            else
            {
                builder = new ServiceManagerBuilder(environment, _settings, command);
            }

            foreach (var configurator in _configurators)
            {
                var invalid = configurator.Validate().ToList();
                if (invalid.Count > 0)
                {
                    invalid.ForEach(result => Console.Error.WriteLine(result.Message));
                    return TopshelfExitCode.InvalidArgument;
                }
                builder = configurator.Configure(builder);
            }

            return builder.Build(_serviceBuilder).Run();
        }
    }

    /// <summary> What the Windows service manager does after a crash; nothing to do from a console. </summary>
    public sealed class ServiceRecoveryConfigurator
    {
        public void OnCrashOnly() { }

        public void RestartService(int delayInMinutes) { }

        public void SetResetPeriod(int days) { }
    }
}
