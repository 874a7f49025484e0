/*
 * Remotable facade over a ServiceAgent: every member forwards to the wrapped agent, so only this
 * wrapper is exposed on the channel. Its null lease keeps it alive for as long as the process
 * runs.
 */
namespace Fenreria.ConsoleService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Remoting.Lifetime;
    using System.Runtime.Remoting.Proxies;
    using Fenreria.Interfaces.ConsoleService;
    using Fenreria.Remoting;

    public class RemoteServiceAgent : MarshalByRefObject, IServiceAgent, IServiceAgent2, IDisposable
    {
		private readonly ServiceAgent _actualServiceAgent;

		public RemoteServiceAgent(ServiceAgent actualServiceAgent)
		{
			_actualServiceAgent = actualServiceAgent;
		}
		public void Dispose()
		{
			// ConsoleService.Stop calls this, and it disposes the wrapped agent.
			_actualServiceAgent.Dispose();
		}

		/// <summary>
		/// The IServiceAgent members are explicit, so they can be reached only through that
		/// interface, and they forward to the wrapped agent's own IServiceAgent implementation
		/// through a cast.
		/// </summary>
		Dictionary<string, DataServerStruct> IServiceAgent.GetDataServers => ((IServiceAgent)_actualServiceAgent).GetDataServers;

		object IServiceAgent.GetDataServer(string dsInfoString, string version)
		{
			return ((IServiceAgent)_actualServiceAgent).GetDataServer(dsInfoString, version);
		}

		public IReadOnlyList<DataServerInstance> ActiveDataServers => _actualServiceAgent.ActiveDataServers;

		public object RequestDataServer(DataServerRequest request)
		{
			// The one-argument form forwards through the two-argument overload with a null
			// lifetime notifier.
			return RequestDataServer(request, null);
		}

		public object RequestDataServer(DataServerRequest request, IDataServerLifetimeNotifier lifetimeNotifier)
		{
			return _actualServiceAgent.RequestDataServer(request, lifetimeNotifier);
		}

		public override object InitializeLifetimeService()
		{
			// Setting the lifetime to null means to never return the lease.
			return null;
		}
	}
}
