// Stand-in for Topshelf's hosts (Topshelf is not served): the console host that runs the service
// until Ctrl+C or end of input, the start host that 085's RestartBuilder builds, and the host of the
// Windows service manager's commands, which says that they are that manager's part.
using System;
using System.Threading;
using Topshelf.Builders;
using Topshelf.Runtime;

namespace Topshelf.Hosts
{
    public interface Host
    {
        TopshelfExitCode Run();
    }

    /// <summary>
    /// Topshelf's console host also stops when the service manager asks; this stub stops only on
    /// Ctrl+C or on end of standard input.
    /// </summary>
    public sealed class ConsoleRunHost : Host, HostControl
    {
        private readonly HostSettings _settings;
        private readonly ServiceBuilder _serviceBuilder;
        private readonly Action<Exception> _onException;

        public ConsoleRunHost(HostSettings settings, ServiceBuilder serviceBuilder, Action<Exception> onException)
        {
            _settings = settings;
            _serviceBuilder = serviceBuilder;
            _onException = onException;
        }

        public TopshelfExitCode Run()
        {
            var stopRequested = new ManualResetEvent(false);
            ConsoleCancelEventHandler cancel = (sender, args) =>
            {
                args.Cancel = true;
                stopRequested.Set();
            };
            Console.CancelKeyPress += cancel;
            var inputReader = new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                stopRequested.Set();
            }) { IsBackground = true };

            try
            {
                if (!_serviceBuilder.Start(_settings, this))
                {
                    return TopshelfExitCode.StartServiceFailed;
                }
            }
            catch (Exception error)
            {
                _onException?.Invoke(error);
                return TopshelfExitCode.StartServiceFailed;
            }

            Console.WriteLine($"The {_settings.ServiceName} service is now running, press Control+C to exit.");
            inputReader.Start();
            stopRequested.WaitOne();
            Console.CancelKeyPress -= cancel;

            try
            {
                var stopped = _serviceBuilder.Stop(this);
                Console.WriteLine($"The {_settings.ServiceName} service has stopped.");
                return stopped ? TopshelfExitCode.Ok : TopshelfExitCode.StopServiceFailed;
            }
            catch (Exception error)
            {
                _onException?.Invoke(error);
                return TopshelfExitCode.StopServiceFailed;
            }
        }
    }

    /// <summary> Runs a parent host, then starts the installed service. </summary>
    public sealed class StartHost : Host
    {
        private readonly HostEnvironment _environment;
        private readonly HostSettings _settings;
        private readonly Host _parentHost;

        public StartHost(HostEnvironment environment, HostSettings settings, Host parentHost)
        {
            _environment = environment;
            _settings = settings;
            _parentHost = parentHost;
        }

        public TopshelfExitCode Run()
        {
            var exitCode = _parentHost?.Run() ?? TopshelfExitCode.Ok;
            if (exitCode != TopshelfExitCode.Ok)
            {
                return exitCode;
            }

            try
            {
                _environment.StartService(_settings.ServiceName, _settings.StartTimeOut);
                return TopshelfExitCode.Ok;
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error.Message);
                return TopshelfExitCode.StartServiceFailed;
            }
        }
    }

    public sealed class ServiceManagerHost : Host
    {
        private readonly HostSettings _settings;
        private readonly string _command;

        public ServiceManagerHost(HostSettings settings, string command)
        {
            _settings = settings;
            _command = command;
        }

        public TopshelfExitCode Run()
        {
            // Topshelf carries out install, uninstall, start and stop through the Windows service
            // manager; this stub only prints this message and returns NotRunningOnWindows.
            Console.Error.WriteLine($"'{_command}' of the {_settings.ServiceName} service is the Windows service manager's part, which this host does not do; run the program without a command to run the service here.");
            return TopshelfExitCode.NotRunningOnWindows;
        }
    }
}
