using Fenreria.Interfaces.ConsoleService;
using Fenreria.TreePattern;

namespace Fenreria.Shared
{
    /// <summary>
    /// The notifier that the data source finder (039) and the source selection (033) hand the
    /// console service with a data server request, for the PGR cameras' part when that data server
    /// exits or crashes. What that part does with the service agent is not in this commit: the
    /// notices are taken and nothing follows from them (README).
    /// </summary>
    public class PGRDataServerLifetimeNotifier : SingletonRefObject, IDataServerLifetimeNotifier
    {
        private readonly IServiceAgent2 _serviceAgent;

        public PGRDataServerLifetimeNotifier(IServiceAgent2 serviceAgent)
        {
            _serviceAgent = serviceAgent;
        }

        public void Crashed(DataServerRequest request)
        {
        }

        public void Exited(DataServerRequest request)
        {
        }
    }
}
