/*
 * Contracts for a named automation instance that can be shut down, and for requesting an interface
 * object by a string name.
 */
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Automation
{
    public interface IAutomationInstance
    {
        string ID { get; }
        /// <summary>
        /// As a .NET Remoting one-way call, the caller does not wait for Shutdown to finish and
        /// does not receive its exceptions.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        void Shutdown();
    }
    public interface IAutomationCLT
    {
        object GetInterfaceX(string interfaceX);
    }
}
