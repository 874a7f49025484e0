using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EvsaLix.Diagnostics;
using Xunit;

namespace Fenreria.Tests.EvsaLix
{
    public class SerilogFactoryTests
    {
        /// <summary>
        /// The process id is padded to five digits and the thread id to four.
        /// </summary>
        private const string DataServerTemplate = "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{ProcessId:D5}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}";

        private static string ReadLog(string folder, string name)
        {
            // The file rolls daily, so the date stands between the name and the extension.
            var file = Directory.GetFiles(folder, name + "*.txt").Single();
            // Opened with ReadWrite sharing so the read does not clash with a sink that may still
            // hold the file.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void DataServersLogger_WritesTheTemplatesLineToTheNamedFile()
        {
            // As 014's Program.cs builds it.
            var folder = ProgramRunner.NewTempFolder();
            // 10 * 1024 * 1024 is 10,485,760; {LogName} in the path is filled in with
            // "DataServer".
            var factory = SerilogFactory.BuildLogger("DataServer", Path.Combine(folder, "{LogName}-Log.txt"), DataServerTemplate, 10 * 1024 * 1024, 15, true, AppLogLevel.Information);
            // Made the default so that DefaultFactory.Logger writes into the same file, under the
            // context "Global".
            SerilogFactory.SetDefaultFactory(factory);
            SerilogFactory.DefaultFactory.Logger.Information("Starting Data Server");
            factory.CreateLogger<SerilogFactoryTests>().Information("Data server running with id {ServerId}", "7");
            // Debug is below Information and is not written, which leaves two lines.
            factory.CreateLogger<SerilogFactoryTests>().Debug("below the level");
            ((System.IDisposable)AppLogger.DefaultFactory.Logger).Dispose();

            // Read only after the logger is disposed, so everything has been written out.
            var lines = ReadLog(folder, "DataServer-Log").Split('\n').Where(l => l.Length > 0).ToArray();
            var pid = Process.GetCurrentProcess().Id.ToString("D5");
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\[\d{8}:\d\d:\d\d:\d\d\.\d{3}\]\[Information\]\[" + pid + @"\]\[\d{4,}\]\[Global\] Starting Data Server\r?$", lines[0]);
            // A string property is rendered with quotes: "7" appears as "7" in double quotes.
            Assert.EndsWith("[" + typeof(SerilogFactoryTests).FullName + "] Data server running with id \"7\"", lines[1].TrimEnd('\r'));
        }

        [Fact]
        public void LevelSetOnTheFactory_GovernsItsLoggers()
        {
            var folder = ProgramRunner.NewTempFolder();
            var factory = SerilogFactory.BuildLogger("BeamGage", Path.Combine(folder, "{LogName}-Log.txt"), "{Level}:{Message}{NewLine}", shared: false, minimumLevel: AppLogLevel.Warning);
            var logger = factory.CreateLogger("Calc");
            logger.Information("hidden");
            // A level set on the factory applies to loggers it has already made.
            factory.LogLevel = AppLogLevel.Debug;
            logger.Debug("shown");
            // None silences even Fatal, so only the Debug line reaches the file.
            factory.LogLevel = AppLogLevel.None;
            logger.Fatal("hidden too");
            ((System.IDisposable)factory.Logger).Dispose();

            Assert.Equal(AppLogLevel.None, factory.LogLevel);
            Assert.Equal("Debug:shown", ReadLog(folder, "BeamGage-Log").Trim());
        }
    }
}
