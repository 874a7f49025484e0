namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// V5 logger.
    /// </summary>
    public interface IConsoleLogger
    {
        /// <summary>
        /// Prints an error message to V5's logs
        /// </summary>
        /// <param name="message">An error message.</param>
        void Error(string message);

        /// <summary>
        /// Prints an informational message to V5's logs.
        /// </summary>
        /// <param name="message">The informational message.</param>
        void Information(string message);

        /// <summary>
        /// Prints a warning message to V5's logs.
        /// </summary>
        /// <param name="message">The warning message.</param>
        void Warning(string message);

        /// <summary>
        /// Prints a debug message to V5's logs.
        /// </summary>
        /// <param name="message">The debug message.</param>
        void Debug(string message);

        /// <summary>
        /// Prints a debug message to V5's console.
        /// </summary>
        /// <param name="message">The debug message.</param>
        void DebugConsoleOnly(string message);

        /// <summary>
        /// Prints an error message to V5's console.
        /// </summary>
        /// <param name="message">The error message.</param>
        void ErrorConsoleOnly(string message);

        /// <summary>
        /// Prints a warning message to V5's console.
        /// </summary>
        /// <param name="message">The warning message.</param>
        void WarningConsoleOnly(string message);

        /// <summary>
        /// Prints an informational message to V5's console.
        /// </summary>
        /// <param name="message">The informational message.</param>
        void InformationConsoleOnly(string message);
    }
}
