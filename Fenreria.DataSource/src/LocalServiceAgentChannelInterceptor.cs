using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.DataSource
{
    public class LocalServiceAgentChannelInterceptor : IConsoleChannel
    {
        private readonly IConsoleChannel _consoleChannel;
        private readonly LocalServiceAgentProxy _proxy;

        public LocalServiceAgentChannelInterceptor(IConsoleChannel consoleChannel, LocalServiceAgentProxy proxy)
        {
            _consoleChannel = consoleChannel;
            _proxy = proxy;
        }
        
        public IAutomationAppManager GetAutomationAppManager()
        {
            return _consoleChannel.GetAutomationAppManager();
        }

        /// <summary>
        /// Callers on this channel get the local proxy instead of the service agent the wrapped
        /// channel would return.
        /// </summary>
        public IServiceAgent2 GetServiceAgent()
        {
            // intercept and return an instance of the proxy that does not enforce access
            // since direct local access over the VirtualPayload interface
            // is for trusted local automation apps and plugins
            return _proxy;
        }
    }
}
