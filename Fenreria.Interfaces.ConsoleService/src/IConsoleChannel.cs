namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// An interface for interacting with the console
    /// </summary>
    public interface IConsoleChannel 
    { 
        /// <summary>
        /// Gets a handle to the <see cref="IAutomationAppManager"/>
        /// </summary>
        IAutomationAppManager GetAutomationAppManager();

        /// <summary>
        /// Gets a handle to the <see cref="IServiceAgent2"/>
        /// </summary>
        IServiceAgent2 GetServiceAgent();
    }
}
