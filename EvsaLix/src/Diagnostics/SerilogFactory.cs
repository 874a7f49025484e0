using System;
using Serilog;
using Serilog.Core;

namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// Builds the programs' file loggers on Serilog and keeps the one the program chose as default.
    /// </summary>
    public static class SerilogFactory
    {
        private const string DEFAULT_OUTPUT_TEMPLATE = "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{ProcessId:D5}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}";

        private const int DEFAULT_FILE_SIZE_LIMIT = 10 * 1024 * 1024;

        private const int DEFAULT_RETAINED_FILE_COUNT = 15;

        public static IAppLoggerFactory DefaultFactory { get; private set; }

        /// <summary>
        /// "{LogName}" in the path takes the log's name, e.g. "Logs\{LogName}-Log.txt" becomes
        /// "Logs\DataServer-Log.txt"; files roll daily or at the size limit, and the newest
        /// fileCount files are kept. A shared file can be written by several processes at once.
        /// </summary>
        public static SerilogAppLoggerFactory BuildLogger(string logName,
                                                          string logPath,
                                                          string outputTemplate = DEFAULT_OUTPUT_TEMPLATE,
                                                          int? fileSizeLimit = DEFAULT_FILE_SIZE_LIMIT,
                                                          int fileCount = DEFAULT_RETAINED_FILE_COUNT,
                                                          bool shared = true,
                                                          AppLogLevel minimumLevel = AppLogLevel.Information)
        {
            var levelSwitch = new LoggingLevelSwitch(minimumLevel.ToLogEventLevel());
            var logger = new LoggerConfiguration()
                         .MinimumLevel.ControlledBy(levelSwitch)
                         .Enrich.WithThreadId()
                         .Enrich.WithProcessId()
                         .Enrich.WithProperty(Constants.SourceContextPropertyName, "Global")
                         .WriteTo.File(logPath.Replace("{LogName}", logName),
                                       outputTemplate: outputTemplate,
                                       fileSizeLimitBytes: fileSizeLimit,
                                       rollOnFileSizeLimit: true,
                                       rollingInterval: RollingInterval.Day,
                                       retainedFileCountLimit: fileCount,
                                       shared: shared)
                         .CreateLogger();
            return new SerilogAppLoggerFactory(logName, logger, levelSwitch);
        }

        /// <summary>
        /// The main program hands its own application log's factory (Fenreria.Logger.Serilog).
        /// </summary>
        public static void SetDefaultFactory(IAppLoggerFactory factory)
        {
            DefaultFactory = factory ?? throw new ArgumentNullException(nameof(factory));
            // Code that logs through Serilog's static Log class writes to the same files.
            if (factory is SerilogAppLoggerFactory own)
            {
                Log.Logger = own.SerilogLogger;
            }
        }
    }
}
