namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// V5 event publisher
    /// </summary>
    public interface IAutomationClient
    {
        /// <summary>
        /// Called when new AutomationInstances are added
        /// </summary>
        /// <param name="id">The id of the added instance</param>
        void InstanceAdded(string id);
    }
}
