/*
 * Implements both service-agent interfaces by forwarding to the agent that the console channel
 * returns, which is fetched anew on every call. Only data-server requests whose info string parses
 * as a file-console data source go to the local agent passed to the constructor.
 */
using System.Collections.Generic;

using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;

namespace Fenreria.DataSource
{
	public class LocalServiceAgentProxy : IServiceAgent, IServiceAgent2
	{
		#region Fields

		private readonly IConsoleChannel _consoleChannel;
		private readonly IServiceAgent2 _localAgent;

		#endregion Fields

		#region Constructors

		public LocalServiceAgentProxy(IServiceAgent2 localServiceAgent, IConsoleChannel consoleChannel)
		{
			_consoleChannel = consoleChannel;
			_localAgent     = localServiceAgent;
		}

		#endregion Constructors



		Dictionary<string, DataServerStruct> IServiceAgent.GetDataServers
			=> ((IServiceAgent)_consoleChannel.GetServiceAgent()).GetDataServers;

		object IServiceAgent.GetDataServer(string dsInfoString, string version)
			=> ((IServiceAgent)_consoleChannel.GetServiceAgent()).GetDataServer(dsInfoString, version);

		public IReadOnlyList<DataServerInstance> ActiveDataServers => _consoleChannel.GetServiceAgent().ActiveDataServers;

		public object RequestDataServer(DataServerRequest request)
			=> RequestDataServer(request, null);

		public object RequestDataServer(DataServerRequest request, IDataServerLifetimeNotifier? lifetimeNotifier)
		{
			// The literal "enumerator" is never parsed and goes to the console channel's agent.
			// Any other string is parsed, and a null string becomes a null DataSourceInfo. When
			// IsFileConsole then returns true, the request goes to the local agent.
			var noResultsRequested =	(request.DsInfo != "enumerator")
										? (request.DsInfo != null ? DataSourceInfo.FromString(request.DsInfo) : null).IsFileConsole()
										: false;

			return !noResultsRequested
					   ? _consoleChannel.GetServiceAgent().RequestDataServer(request, lifetimeNotifier)
					   : _localAgent.RequestDataServer(request, lifetimeNotifier);
		}
	}
}
