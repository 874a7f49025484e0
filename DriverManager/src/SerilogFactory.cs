/*
 * Builds a Serilog logger that writes asynchronously to size-limited rolling files. It also
 * installs that logger as the global static Log.Logger, so each call replaces the previous global
 * logger.
 */
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.RollingFile;
using System;

namespace DriverManager
{
    public static class SerilogFactory
    {
        private const string DefaultOutputTemplate = "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}";
        private const int DefaultFileSizeLimit = 200 * 0x100000; // 200 MB in Bytes.  Default is 1 GB.
        private const int DefaultRetainedFileCount = 15;         // Default is 31.

        public static ILogger BuildLogger(string logNameTemplate, string outputTemplate = DefaultOutputTemplate, int? fileSizeLimit = DefaultFileSizeLimit, int retainedFileCountLimit = DefaultRetainedFileCount)
        {
            // The switch starts at Information, so Debug and Verbose events are dropped before
            // reaching the sink, whose own Verbose minimum filters nothing further.
            var levelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);

            var config = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(levelSwitch)     // ControlledBy always override MinimumLevel, regardless of the order.
                .Enrich.WithThreadId()
                .Enrich.WithProcessId()
                .WriteTo.Async(writeTo => writeTo.RollingFile(
                    logNameTemplate,
                    LogEventLevel.Verbose,                  // Verbose is the lowest level.
                    outputTemplate,
                    null,
                    fileSizeLimit,
                    retainedFileCountLimit,
                    null,
                    false,
                    false
                ));

            // Tagging every event with SourceContext "Global" fills the {SourceContext} slot in
            // the output template for events that have no more specific context.
            var logger = config.CreateLogger().ForContext("SourceContext", "Global");
            Log.Logger = logger;
            return logger;
        }
    }
}
