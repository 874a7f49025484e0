/*
 * Builds the process's Serilog pipeline and keeps the default factory that type-bound loggers
 * resolve through. BuildLogger creates one root logger whose minimum level follows a
 * LoggingLevelSwitch, and it splits events into two async files that roll daily and by size.
 * Events with a CalculationContext property go to the Calculation file and all others go to the
 * Application file. SetDefaultFactory publishes a factory and points Serilog's static Log.Logger
 * at it; FinalizeLogs flushes at shutdown so queued async events get written.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Core;
using Serilog.Enrichers;
using Serilog.Events;
using Serilog.Filters;
using EvsaLix.Diagnostics;

namespace Fenreria.Logger.Serilog
{
    public static class SerilogFactory
    {
        /// <summary>
        /// ProcessId and ThreadId come from the enrichers set in BuildLogger and are zero-padded to
        /// five and four digits, so process 812 prints as 00812.
        /// </summary>
        private const string DEFAULT_OUTPUT_TEMPLATE = "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{ProcessId:D5}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}";

        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 bytes per file before rolling to a new one.
        /// </summary>
        private const int DEFAULT_FILE_SIZE_LIMIT = 10 * 1024 * 1024;

        /// <summary>
        /// The file sink deletes rolled files beyond this count.
        /// </summary>
        private const int DEFAULT_RETAINED_FILE_COUNT = 15;

        /// <summary>
        /// This stays null until SetDefaultFactory runs; BuildLogger does not set it.
        /// </summary>
        public static SerilogAppLoggerFactory DefaultFactory { get; private set; }

        public static SerilogAppLoggerFactory BuildLogger(string logName,
                                                          string logNameTemplate,
                                                          string outputTemplate = DEFAULT_OUTPUT_TEMPLATE,
                                                          int? fileSizeLimit = DEFAULT_FILE_SIZE_LIMIT,
                                                          int retainedFileCountLimit = DEFAULT_RETAINED_FILE_COUNT,
                                                          AppLogLevel? minimumLevel = null,
                                                          bool logToConsole = false)
        {
            string GetFileName(string logFileUniqueName)
            {
                // For example, "logs/app-{LogName}.log" with "Calculation" gives
                // "logs/app-Calculation.log"; a template without the placeholder, "logs/app.log",
                // reaches the same path through the fallback below.
                if (logNameTemplate.Contains("{LogName}"))
                {
                    return logNameTemplate.Replace("{LogName}", logFileUniqueName);
                }

                // Without the placeholder logFileUniqueName is appended to the file stem, so each
                // sink gets its own path in the template's directory.
                return Path.Combine(Path.GetDirectoryName(logNameTemplate) ?? string.Empty, $"{Path.GetFileNameWithoutExtension(logNameTemplate)}-{logFileUniqueName}{Path.GetExtension(logNameTemplate)}");
            }

            // With no minimumLevel the switch starts at Information; the factory's SyncLogLevel
            // may still replace it with a level saved in config.json.
            var levelSwitch = new LoggingLevelSwitch(minimumLevel != null ? minimumLevel.Value.ToLogEventLevel() : AppLogLevel.Information.ToLogEventLevel());

            var config = new LoggerConfiguration()
                         .MinimumLevel.ControlledBy(levelSwitch)
                         .Enrich.WithThreadId()
                         .Enrich.WithProcessId()
                         .WriteTo.Logger(calculationLog =>
                                         {
                                             // Matching.WithProperty only checks that the property
                                             // exists, so any CalculationContext value routes
                                             // here; the second sub-logger excludes exactly these
                                             // events, so each event lands in one file.
                                             calculationLog.Filter.ByIncludingOnly(Matching.WithProperty("CalculationContext"))
                                                           .WriteTo.Async(x =>
                                                                          {
                                                                              // shared: true lets several processes append to the
                                                                              // same file; a null fileSizeLimit removes the size
                                                                              // cap while daily rolling continues.
                                                                              x.File(GetFileName("Calculation"),
                                                                                     fileSizeLimitBytes: fileSizeLimit,
                                                                                     outputTemplate: outputTemplate,
                                                                                     rollOnFileSizeLimit: true,
                                                                                     rollingInterval: RollingInterval.Day,
                                                                                     retainedFileCountLimit: retainedFileCountLimit,
                                                                                     shared: true);
                                                                          });
                                         })
                         .WriteTo.Logger(otherLogConfig => otherLogConfig.Filter.ByExcluding(Matching.WithProperty("CalculationContext"))
                                                       .WriteTo.Async(x =>
                                                                      {
                                                                          x.File(GetFileName("Application"),
                                                                                 fileSizeLimitBytes: fileSizeLimit,
                                                                                 outputTemplate: outputTemplate,
                                                                                 rollOnFileSizeLimit: true,
                                                                                 rollingInterval: RollingInterval.Day,
                                                                                 retainedFileCountLimit: retainedFileCountLimit,
                                                                                 shared: true);
                                                                      }));

            var logger = config.CreateLogger();

            // The initializer runs after the constructor, so setting SyncLogLevel reads any saved
            // level, overriding minimumLevel, and writes config.json on every build.
            return new SerilogAppLoggerFactory(logName, logger, levelSwitch) { SyncLogLevel = true };
        }

        /// <summary>
        /// When no default factory has been set, only the static log is closed and flushed.
        /// </summary>
        public static void FinalizeLogs()
        {
            // Flushes the static Log.Logger and the default factory's root logger; the async
            // sinks of other factories are not flushed here.
            Log.CloseAndFlush();
            (DefaultFactory?.Logger as IDisposable)?.Dispose();
        }

        public static void SetDefaultFactory(SerilogAppLoggerFactory factory)
        {
            DefaultFactory = factory ?? throw new ArgumentNullException(nameof(factory));
            // GlobalSerilogAppLogger and SerilogAppLogger<T> instances read DefaultFactory only on
            // their first message, so instances created earlier still pick up this factory.
            Log.Logger = factory.Logger.ForContext("SourceContext", "Global");
        }
    }
}
