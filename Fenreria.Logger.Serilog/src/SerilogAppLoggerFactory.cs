/*
 * Hands out IAppLogger wrappers over one root Serilog logger and exposes the LoggingLevelSwitch it
 * was given as an AppLogLevel. Loggers for types that pass the ICalculation or IIndicateOnAxis
 * checks carry a CalculationContext property, which SerilogFactory.BuildLogger uses to route their
 * events to a separate file. When SyncLogLevel is on, the level is loaded from and saved to a
 * per-log config.json under the common application data folder. That file holds a JSON object of
 * string keys and values, and its other entries are kept on each save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Serilog;
using Serilog.Core;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.ResultEngine;
using static System.Environment;

namespace Fenreria.Logger.Serilog
{
    public class SerilogAppLoggerFactory : IAppLoggerFactory
    {
        /// <summary>
        /// This is the root of all settings folders; for a LogName of "App" the file becomes
        /// &lt;CommonApplicationData&gt;/Fenreria/App/config.json.
        /// </summary>
        private static readonly string SettingRelativePath = Path.Combine(GetFolderPath(SpecialFolder.CommonApplicationData), "Fenreria");
        private const string SETTING_FILE_NAME = "config.json";
        private const string LOG_LEVEL_VALUE_NAME = "LogLevel";
        private readonly LoggingLevelSwitch _levelSwitch;
        /// <summary>
        /// The setter assigns this field before syncing, so the LogLevel setter reached from
        /// SyncLevelWithJson already sees syncing enabled and saves as well.
        /// </summary>
        private bool _syncLogLevel;

        public SerilogAppLoggerFactory(string logName, ILogger logger, LoggingLevelSwitch levelSwitch)
        {
            if (string.IsNullOrEmpty(logName))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(logName));
            }

            LogName = logName;
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _levelSwitch = levelSwitch;
        }

        private string SettingDirectory => Path.Combine(SettingRelativePath, LogName);

        private string SettingPath => Path.Combine(SettingDirectory, SETTING_FILE_NAME);

        public string LogName { get; }

        public ILogger Logger { get; }

        /// <summary>
        /// The factory's own logger for the program's parts, in the global context, as
        /// SerilogFactory.SetDefaultFactory routes Serilog's static log.
        /// </summary>
        IAppLogger IAppLoggerFactory.Logger => new SerilogAppLogger(Logger.ForContext("SourceContext", "Global"));

        public bool SyncLogLevel
        {
            get => _syncLogLevel;
            set
            {
                _syncLogLevel = value;
                // Turning sync on first adopts a valid saved level, then writes the current level
                // back, creating the folder and file if absent; turning it off only stops later
                // saves.
                if (value)
                {
                    SyncLevelWithJson();
                    SaveLevelToJson();
                }
            }
        }

        public IAppLogger CreateLogger(Type type)
        {
            var logger = Logger.ForContext(type);

            // Either interface adds CalculationContext set to the short type name; a type
            // implementing both gets the same value set twice.
            if (type.ImplementsInterface<ICalculation>())
            {
                logger = logger.ForContext("CalculationContext", type.Name);
            }

            if (type.ImplementsInterface<IIndicateOnAxis>())
            {
                logger = logger.ForContext("CalculationContext", type.Name);
            }

            return new SerilogAppLogger(logger);
        }

        public IAppLogger CreateLogger<T>()
        {
            return CreateLogger(typeof(T));
        }

        public IAppLogger CreateLogger(string context)
        {
            return new SerilogAppLogger(Logger.ForContext("SourceContext", context));
        }

        public AppLogLevel LogLevel
        {
            get => _levelSwitch.MinimumLevel.ToAppLogLevel();
            set
            {
                _levelSwitch.MinimumLevel = value.ToLogEventLevel();
                // The event fires on every assignment, even when the level is unchanged, and it
                // fires before the value is persisted.
                LogLevelChanged?.Invoke(this, new AppLogLevelEventArgs(value));
                if (SyncLogLevel)
                {
                    SaveLevelToJson();
                }
            }
        }

        public event EventHandler<AppLogLevelEventArgs> LogLevelChanged;

        private IDictionary<string, string> GetSavedDictionary()
        {
            IDictionary<string, string> output;
            if (File.Exists(SettingPath))
            {
                try
                {
                    // A file whose content is the JSON literal null also yields null here, which
                    // callers treat like a missing file.
                    output = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(SettingPath));
                }
                catch (Exception e)
                {
                    Logger.Warning(e, "Failed to read log level");
                    output = null;
                }
            }
            else
            {
                return null;
            }

            return output;
        }

        private void SaveLevelToJson()
        {
            try
            {
                var dictionary = GetSavedDictionary() ?? new Dictionary<string, string>();
                // The level is stored as the enum name, for example "Debug", which is the form
                // SyncLevelWithJson parses back.
                dictionary[LOG_LEVEL_VALUE_NAME] = LogLevel.ToString();
                if (!Directory.Exists(SettingDirectory))
                {
                    Directory.CreateDirectory(SettingDirectory);
                }

                File.WriteAllText(SettingPath, JsonConvert.SerializeObject(dictionary, Formatting.Indented));
            }
            catch (Exception e)
            {
                // Write failures, such as missing permission on the common data folder, are logged
                // at Warning and swallowed, so setting the level never throws from here.
                Logger.Warning(e, "Failed to save log level");
            }
        }

        private void SyncLevelWithJson()
        {
            var dictionary = GetSavedDictionary();
            // Enum.TryParse here is case-sensitive, so {"LogLevel":"Debug"} sets Debug, while
            // "debug" or a missing key leaves the current level unchanged; assigning LogLevel also
            // fires LogLevelChanged.
            if (dictionary != null && dictionary.ContainsKey(LOG_LEVEL_VALUE_NAME) && Enum.TryParse(dictionary[LOG_LEVEL_VALUE_NAME], out AppLogLevel level))
            {
                LogLevel = level;
            }
        }
    }
}
