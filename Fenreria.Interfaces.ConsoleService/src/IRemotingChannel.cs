using System;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// A common interface for IPC connections between V5 and EAM processes.
    /// </summary>
    public interface IRemotingChannel : IDisposable
    {
        /// <summary>
        /// A descriptive name of the channel for identification purposes.
        /// </summary>
        string DescriptiveName { get; }

        /// <summary>
        /// Registers a service with the communication channel.
        /// </summary>
        /// <param name="service">The service implementation to be registered with the channel.</param>
        /// <param name="serviceName">The name under which the service may be accessed.</param>
        void RegisterService(MarshalByRefObject service, string serviceName);
    }
}
