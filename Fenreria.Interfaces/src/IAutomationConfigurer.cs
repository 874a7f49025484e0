/*
 * Single-method contract taking a ManualResetEvent for shutdown and a string id.
 */
using System.Threading;

namespace Fenreria.Interfaces
{
    public interface IAutomationConfigurer
    {
        void Configure(ManualResetEvent shutdownHandler, string id);
    }
}
