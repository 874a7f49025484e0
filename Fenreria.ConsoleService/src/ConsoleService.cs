/*
 * Topshelf service control that, on start, creates the remoting channel and publishes a
 * RemoteServiceAgent wrapping a ServiceAgent and an AutomationAppManager under fixed endpoint
 * names. On stop it disposes the agent and then the channel. The null-conditional calls in Stop
 * let it run even when Start failed partway.
 */
namespace Fenreria.ConsoleService
{
    using System;
    using System.IO;
    using Fenreria.Remoting;
    using Topshelf;
    using System.Runtime.Remoting.Lifetime;
    using Fenreria.Interfaces.ConsoleService;
    using System.IO.Pipes;

    internal sealed class ConsoleService : ServiceControl
    {
        private readonly Logger _logger;
        private readonly ChannelBuilder _channelBuilder = new ChannelBuilder();
        private AutomationAppManager _appServer;
        private IRemotingChannel _channel;
        private RemoteServiceAgent _serviceAgent;

        public ConsoleService(Logger logger)
        {
            // A null logger is rejected here, unlike AutomationAppManager, which accepts one.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool Start(HostControl hostControl)
        {
            try
            {
                _channel = ConsoleChannel.Create();
                _serviceAgent = new RemoteServiceAgent(new ServiceAgent(_channelBuilder, _logger));
                _appServer = new AutomationAppManager(_logger);

                // Clients reach the two objects by these endpoint names, so renaming them cuts off
                // existing callers.
                _channel.RegisterService(_serviceAgent, "ServiceAgent.rem");
                _channel.RegisterService(_appServer, "AppServer.rem");

                var info = $"Server is running with channel: {_channel.DescriptiveName}";
                _logger.Information(info);
            
                return true;
            }
            catch (Exception error)
            {
                // The full exception is logged and then rethrown, so Topshelf still treats the
                // start as failed and its OnException handler runs too.
                _logger.Error(error.ToString());
                throw;
            }
        }

        public bool Stop(HostControl hostControl)
        {
            _serviceAgent?.Dispose();
            _channel?.Dispose();
            
            return true;
        }
    }
}
