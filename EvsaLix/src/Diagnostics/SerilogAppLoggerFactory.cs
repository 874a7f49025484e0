using System;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// Hands out loggers of one Serilog logger, each with its own source context; one level switch
    /// governs them all.
    /// </summary>
    public sealed class SerilogAppLoggerFactory : IAppLoggerFactory
    {
        private readonly LoggingLevelSwitch _levelSwitch;

        public SerilogAppLoggerFactory(string logName, Logger logger, LoggingLevelSwitch levelSwitch)
        {
            LogName = logName;
            SerilogLogger = logger ?? throw new ArgumentNullException(nameof(logger));
            _levelSwitch = levelSwitch ?? throw new ArgumentNullException(nameof(levelSwitch));
            // Disposing the factory's own logger closes the files.
            Logger = new SerilogAppLogger(logger, logger);
        }

        public string LogName { get; }

        public IAppLogger Logger { get; }

        internal ILogger SerilogLogger { get; }

        public AppLogLevel LogLevel
        {
            get => _levelSwitch.MinimumLevel.ToAppLogLevel();
            set => _levelSwitch.MinimumLevel = value.ToLogEventLevel();
        }

        public IAppLogger CreateLogger(Type type)
        {
            return new SerilogAppLogger(SerilogLogger.ForContext(type));
        }

        public IAppLogger CreateLogger<T>()
        {
            return CreateLogger(typeof(T));
        }

        public IAppLogger CreateLogger(string context)
        {
            return new SerilogAppLogger(SerilogLogger.ForContext(Constants.SourceContextPropertyName, context));
        }
    }

    internal static class AppLogLevelExtensions
    {
        // None lies above Fatal, so a switch set to it lets no event through.
        public static LogEventLevel ToLogEventLevel(this AppLogLevel level) => (LogEventLevel)(int)level;

        public static AppLogLevel ToAppLogLevel(this LogEventLevel level) => (AppLogLevel)(int)level;
    }
}
