/*
 * Translates log levels between Serilog's LogEventLevel and the application's AppLogLevel, one to
 * one in both directions. This lets the factory expose its LoggingLevelSwitch as an AppLogLevel
 * and write a chosen AppLogLevel back into the switch.
 */
using System;
using Serilog.Events;
using EvsaLix.Diagnostics;

namespace Fenreria.Logger.Serilog
{
    internal static class AppLogLevelExtensions
    {
        /// <summary>
        /// Maps each of the six Serilog levels to the same-named AppLogLevel; any other numeric
        /// value cast to LogEventLevel reaches the default branch and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static AppLogLevel ToAppLogLevel(this LogEventLevel logEventLevel)
        {
            switch (logEventLevel)
            {
                case LogEventLevel.Verbose:
                    return AppLogLevel.Verbose;
                case LogEventLevel.Debug:
                    return AppLogLevel.Debug;
                case LogEventLevel.Information:
                    return AppLogLevel.Information;
                case LogEventLevel.Warning:
                    return AppLogLevel.Warning;
                case LogEventLevel.Error:
                    return AppLogLevel.Error;
                case LogEventLevel.Fatal:
                    return AppLogLevel.Fatal;
                default:
                    throw new ArgumentOutOfRangeException(nameof(logEventLevel), logEventLevel, null);
            }
        }

        /// <summary>
        /// This is the inverse of ToAppLogLevel; an AppLogLevel value outside the six named members
        /// throws instead of falling back to a default level.
        /// </summary>
        public static LogEventLevel ToLogEventLevel(this AppLogLevel appLogLevel)
        {
            switch (appLogLevel)
            {
                case AppLogLevel.Verbose:
                    return LogEventLevel.Verbose;
                case AppLogLevel.Debug:
                    return LogEventLevel.Debug;
                case AppLogLevel.Information:
                    return LogEventLevel.Information;
                case AppLogLevel.Warning:
                    return LogEventLevel.Warning;
                case AppLogLevel.Error:
                    return LogEventLevel.Error;
                case AppLogLevel.Fatal:
                    return LogEventLevel.Fatal;
                default:
                    throw new ArgumentOutOfRangeException(nameof(appLogLevel), appLogLevel, null);
            }
        }
    }
}
