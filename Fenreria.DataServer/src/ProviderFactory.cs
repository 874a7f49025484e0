/*
 * Creates one CCCProvider on the first request and returns that same instance for every later
 * request, whatever dsInfo is passed. The shutdown event is passed to the provider when the
 * factory was given one.
 */
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using EvsaLix.Diagnostics;
using System.Threading;

namespace Fenreria.DataServer
{
	public class ProviderFactory : IProviderFactory
	{
		private readonly IConsoleChannel _consoleChannel;
		private readonly IChannelBuilder _channelBuilder;
		private IProvider _provider;
		private readonly ManualResetEventSlim _shutDownNotification;

		public ProviderFactory(
			IConsoleChannel consoleChannel,
			IChannelBuilder channelBuilder)
		{
			_consoleChannel = consoleChannel;
			_channelBuilder = channelBuilder;
		}

		internal IAppLogger Logger { get; set; }

		internal IAppLoggerFactory LoggerFactory { get; set; }
		public IProvider GetProviderInterface(IDSInfo dsInfo)
		{
			// The logger values are copied once, at creation, so setting them later does not reach
			// an existing provider.
			return _provider ?? (_provider = _shutDownNotification != null ? new CCCProvider(_shutDownNotification) { Logger = Logger, LoggerFactory = LoggerFactory } : new CCCProvider() { Logger = Logger, LoggerFactory = LoggerFactory });

		}

		public ProviderFactory(ManualResetEventSlim shutDownNotification, IConsoleChannel consoleChannel, IChannelBuilder channelBuilder) : this(consoleChannel, channelBuilder)
		{
			_shutDownNotification = shutDownNotification;
		}
	}
}
