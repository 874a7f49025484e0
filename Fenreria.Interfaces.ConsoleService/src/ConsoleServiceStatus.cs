namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// Details the current status of the console service
    /// </summary>
    public class ConsoleServiceStatus 
    {
        /// <summary>
        /// Creates a new instance of <see cref="ConsoleServiceStatus"/>
        /// </summary>
        /// <param name="isRunning">Whether the console is running</param>
        /// <param name="path">The path to the console, if applicable</param>
        /// <param name="isServiceInstalled">Whether the console is installed as a service</param>
        /// <param name="isServiceRunning">Whether the console service is running</param>
        /// <param name="servicePath">The path to the console service, if applicable</param>
        public ConsoleServiceStatus(
            bool isRunning,
            string path,
            bool isServiceInstalled,
            bool isServiceRunning,
            string servicePath)
        {
            // Path can point to a running standalone console, while ServicePath is always the exe
            // found through the registry. The two differ when the running copy lives elsewhere.
            IsRunning = isRunning;
            Path = path;
            IsServiceInstalled = isServiceInstalled;
            IsServiceRunning = isServiceRunning;
            // IsRunning reflects a process with the console's name, whether or not it was started
            // as the service. IsServiceRunning reflects only the service controller's state.
            ServicePath = servicePath;
        }

        /// <summary>
        /// The path to the currently installed console service, if applicable
        /// </summary>
        public string ServicePath { get; }

        /// <summary>
        /// Whether the console is running
        /// </summary>
        public bool IsRunning { get; }

        /// <summary>
        /// The path to the console, if running
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Whether the console is installed as a service
        /// </summary>
        public bool IsServiceInstalled { get; }

        /// <summary>
        /// Whether the console service is running
        /// </summary>
        public bool IsServiceRunning { get; }
    }
}
