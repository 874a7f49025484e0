using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// The TTL output that the pass/fail check pulses on a verdict. Which port or device carries the
    /// pulse is not in this commit (README, 'Missing logic kept minimal'): the output never opens,
    /// so the pass/fail check reports TTL as not enabled and sends no pulse.
    /// </summary>
    public class TTLManager : IManageTTL
    {
        public void Initialize()
        {
        }

        public bool IsOpen()
        {
            return false;
        }

        public void Pulse()
        {
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
