/*
 * Launches a program by name, optionally with arguments, returning success, alongside a failure
 * description and a write-only user message.
 */
namespace Fenreria.Interfaces.DataSource
{
    public interface IExecutableLauncher
    {
        bool Launch(string executableName);
        bool Launch(string executableName, string arguments);

        string FailureDescription { get; }
        string DisplayUserMessage { set; }
    }
}
