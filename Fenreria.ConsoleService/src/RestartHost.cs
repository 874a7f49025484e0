namespace Fenreria.ConsoleService
{
    using System;
    using Fenreria.Remoting;
    using Topshelf;
    using Topshelf.Hosts;
    using Topshelf.Logging;
    using Topshelf.Runtime;

    /// <summary>
    /// This class was copied in its entirety from Topshelf.Hosts.RestartHost with the
    /// following modifications:
    ///     - Modified the constructor to add a logger parameter
    ///     - Added writing error messages to the logger in the cases that were not recording
    ///     the errors.
    /// </summary>
    public class RestartHost : Host
    {
        private readonly HostEnvironment _environment;
        private readonly Host _parentHost;
        /// <summary>
        /// Each step is written both to the Topshelf log, taken under the StartHost type, and to
        /// the Logger.
        /// </summary>
        readonly LogWriter _log = HostLogger.Get<StartHost>();
        private readonly Logger _logger;
        private readonly HostSettings _settings;

        /// <summary>
        /// Constructs the RestartHost using an existing host (like a <see cref="StartHost" />
        /// to run before the service restarts, such as (re)registering the service).
        /// </summary>
        /// <param name="environment">The hosting environment</param>
        /// <param name="settings">The settings blah</param>
        /// <param name="parentHost">The host to run prior to the restart</param>
        /// <param name="logger">The <see cref="Logger"/> instance.</param>
        public RestartHost(HostEnvironment environment, HostSettings settings, Host parentHost, Logger logger)
        {
            _environment = environment;
            _settings = settings;
            _parentHost = parentHost;
            _logger = logger;
        }

        /// <summary>
        /// Constructs the RestartHost using an existing host (like a <see cref="StartHost" />
        /// to run before the service restarts, such as (re)registering the service).
        /// </summary>
        /// <param name="environment">The hosting environment</param>
        /// <param name="settings">The settings blah</param>
        /// <param name="logger">The <see cref="Logger"/> instance.</param>
        public RestartHost(HostEnvironment environment, HostSettings settings, Logger logger) : this(environment, settings, null, logger)
        {
        }

        /// <summary>
        /// A non-blocking call intended to start the process of running the host.
        /// This method should return immediately while the host continues to start
        /// on a background thread.
        /// </summary>
        public TopshelfExitCode Run()
        {
            // When not elevated, the host tries to relaunch itself elevated. Either way this call
            // returns SudoRequired and does no restart. The error is logged only when the relaunch
            // could not start.
            if (!_environment.IsAdministrator)
            {
                if (!_environment.RunAsAdministrator())
                {
                    var error = $"The {_settings.ServiceName} service can only be started by an administrator.";
                    _logger.Error(error);
                    _log.ErrorFormat("The {0} service can only be started by an administrator", _settings.ServiceName);
                }
                return TopshelfExitCode.SudoRequired;
            }
            // The parent host, when given, runs before the installed check.
            _parentHost?.Run();
            if (!_environment.IsServiceInstalled(_settings.ServiceName))
            {
                var message = $"The {_settings.ServiceName} service is not installed.";
                _logger.Error(message);
                _log.ErrorFormat("The {0} service is not installed.", _settings.ServiceName);
                return TopshelfExitCode.ServiceNotInstalled;
            }
            _logger.Information($"Restarting {_settings.ServiceName}");
            _log.InfoFormat("Restarting {0}", _settings.ServiceName);
            try
            {
                _logger.Information($"Stopping {_settings.ServiceName}");
                _log.InfoFormat("Stopping {0}", _settings.ServiceName);
                // A failed stop returns StopServiceFailed and no start is attempted. The timeouts
                // come from the host settings: 1 minute to stop and 30 s to start, as set in
                // Program.
                _environment.StopService(_settings.ServiceName, _settings.StopTimeOut);
            }
            catch (Exception ex)
            {
                _logger.Error($"Restarting {_settings.ServiceName} was not successful: {ex}");
                _log.Error("The service failed to stop.", ex);
                return TopshelfExitCode.StopServiceFailed;
            }
            try
            {
                _logger.Information($"Starting {_settings.ServiceName}");
                _log.InfoFormat("Starting {0}", _settings.ServiceName);
                _environment.StartService(_settings.ServiceName, _settings.StartTimeOut);
                _logger.Information($"The {_settings.ServiceName} was successfully restarted.");
                _log.InfoFormat("The {0} service was successfully restarted.", _settings.ServiceName);
                return TopshelfExitCode.Ok;
            }
            catch (Exception ex)
            {
                _logger.Error($"Restarting {_settings.ServiceName} was not successful: {ex}");
                _log.Error("The service failed to start.", ex);
                return TopshelfExitCode.StartServiceFailed;
            }
        }
    }
}
