using System;
using System.IO;
using System.Linq;
using EvsaLix.Diagnostics;
using SerilogAppLoggerFactory = Fenreria.Logger.Serilog.SerilogAppLoggerFactory;
using SerilogFactory = Fenreria.Logger.Serilog.SerilogFactory;
using Xunit;

namespace Fenreria.Tests.Logging
{
    /// <summary>
    /// The main program's application log (091): a factory's level decides what is written.
    /// </summary>
    public class SerilogLoggerTests : IDisposable
    {
        /// <summary>
        /// A fresh folder and log name per test, so runs share neither files nor a stored level.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "applog-" + Guid.NewGuid().ToString("N"));
        private readonly string _logName = "SerilogLoggerTests-" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Directory.Delete(_folder, true);
            // The level setting lies outside the test folder and must be removed on its own.
            DeleteLevelSetting(_logName);
        }

        /// <summary>
        /// The factory keeps its level for the machine, in the program data folder under the log's name.
        /// </summary>
        internal static void DeleteLevelSetting(string logName)
        {
            // CommonApplicationData\Fenreria\<log name> is where the factory keeps the level for
            // the machine.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fenreria", logName);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AMessageBelowTheFactorysLevel_IsNotWritten_OneAtOrAboveIt_Is()
        {
            IAppLoggerFactory factory = SerilogFactory.BuildLogger(_logName, Path.Combine(_folder, "{LogName}.txt"), "{Level}:{Message}{NewLine}", minimumLevel: AppLogLevel.Warning);
            var logger = factory.CreateLogger<SerilogLoggerTests>();

            logger.Information("below the level");
            logger.Warning("at the level");
            logger.Error("above the level");
            ((IDisposable)((SerilogAppLoggerFactory)factory).Logger).Dispose();

            // The written file is found by the prefix Application, whatever log name was given.
            var file = Directory.GetFiles(_folder, "Application*.txt").Single();
            // Information is dropped; Warning, at the level, and Error, above it, are written.
            Assert.Equal(new[] { "Warning:at the level", "Error:above the level" }, File.ReadAllLines(file));
            // The factory reports the minimum level it was built with.
            Assert.Equal(AppLogLevel.Warning, factory.LogLevel);
        }
    }
}
