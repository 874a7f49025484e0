using System;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// V5 Automation App Manager interface.
    /// </summary>
    public interface IAutomationAppManager
    {
        /// <summary>
        /// Returns the V5 client interface associated with <paramref name="ID"/>.
        /// </summary>
        /// <param name="ID">The automation instance identifier.</param>
        /// <returns>The V5 client library interface (e.g. IAutomationApp)</returns>
        object GetV5Instance(string ID);

        /// <summary>
        /// Returns a list of available automation instance identifiers.
        /// </summary>
        /// <returns>Array of instance IDs.</returns>
        string[] GetV5Instances();

        /// <summary>
        /// Adds an Automation instance keyed by <paramref name="ID"/>.
        /// </summary>
        /// <param name="ID">Automation instance ID</param>
        /// <param name="client">The entry point to the Automation instance (e.g. IAutomationApp).</param>
        void AddV5Instance(string ID, object client);

        /// <summary>
        /// Removes an Automation instance keyed by <paramref name="ID"/>.
        /// </summary>
        /// <param name="ID">Automation instance ID</param>
        void DeleteV5Instance(string ID);

        /// <summary>
        /// Adds a callback to the callback list. The list is normally exercised when DM sends an event or status along the back channel.
        /// </summary>
        /// <param name="client">Client handling V5 Automation callback events.</param>
        void AddCallback(IAutomationClient client);

        /// <summary>
        /// Removes a callback from the callback list.
        /// </summary>
        /// <param name="client">Client to remove.</param>
        void RemoveCallback(IAutomationClient client);
    }
}
