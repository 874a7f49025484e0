/*
 * Carries one log level, fixed at construction, to handlers of level events.
 */
using System;

namespace EvsaLix.Diagnostics
{
    public class AppLogLevelEventArgs : EventArgs
    {
        public AppLogLevelEventArgs(AppLogLevel logLevel)
        {
            LogLevel = logLevel;
        }

        public AppLogLevel LogLevel { get; }
    }
}
