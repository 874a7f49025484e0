/*
 * Drives the logger through the trunk its manager exposes, using a test program whose source is
 * fed hand-built frames, then checks the files written and the status left after each run. Each
 * test gets its own temp folder and its own application log name, both made in the constructor and
 * removed in Dispose, so tests share no files or level settings. Every test fetches its logger,
 * subscription or partition interface from the same trunk. ProgramLogger is called before the
 * source starts, so its router is attached before any frame can raise an error.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using EvsaLix.Configuration;
using EvsaLix.Configuration.HDF5;
using EvsaLix.Diagnostics;
using Fenreria.HDF5Persister;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.Setup;
using Fenreria.Logger.Manager;
using SerilogAppLoggerFactory = Fenreria.Logger.Serilog.SerilogAppLoggerFactory;
using SerilogFactory = Fenreria.Logger.Serilog.SerilogFactory;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.Logging
{
    using Logger = global::Fenreria.Logger.Logger;

    /// <summary>
    /// The logger (052) as the main program joins it through its manager (035): frames of a run
    /// go to the HDF5 data file and their sums to an ASCII file, partitions are logged only while
    /// the result engine has them, and a folder that can't be written stops the run with one error.
    /// </summary>
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// Frames are 4 by 3, twelve pixels stored row by row (index y * Width + x), small enough
        /// to check the sums by hand.
        /// </summary>
        private const int Width = 4;
        private const int Height = 3;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh folder and log name.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "logger-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The same name is later handed to DeleteLevelSetting in Dispose, which removes the level
        /// setting kept under it.
        /// </summary>
        private readonly string _logName = "LoggerTests-" + Guid.NewGuid().ToString("N");
        private readonly SerilogAppLoggerFactory _appLog;
        private readonly TestProgram _program;
        private readonly ICoreLogicTrunk _trunk;

        public LoggerTests()
        {
            Directory.CreateDirectory(_folder);
            _appLog = SerilogFactory.BuildLogger(_logName, Path.Combine(_folder, "{LogName}-Log.txt"));
            _program = new TestProgram(_appLog);
            // The trunk is the only manager object kept; the tests reach every other logger
            // interface from it by its LoggerInterfaces name.
            _trunk = (ICoreLogicTrunk)new LoggerManager(_program, _program.Translator).GetInterfaceX(LoggerInterfaces.LOG_TRUNK.ToString());
        }

        public void Dispose()
        {
            ((IDisposable)_appLog.Logger).Dispose();
            // The Serilog logger is disposed first so the log file it writes inside the folder is
            // closed before the folder is deleted recursively.
            Directory.Delete(_folder, true);
            SerilogLoggerTests.DeleteLevelSetting(_logName);
        }

        /// <summary>
        /// Tests assert exact counts, so a failing run must raise exactly one error however many
        /// frames follow.
        /// </summary>
        private int _errors;

        /// <summary>
        /// The program's logger, with a listener that counts its errors and, as the program's
        /// logging panel does once it has told the user, lets the frame thread go on.
        /// </summary>
        private ILogger ProgramLogger()
        {
            var logger = (ILogger)_trunk.GetInterfaceX(LoggerInterfaces.LOGGER.ToString());
            var router = new LoggerRouter();
            // The sender is the logger that raised the error, so AllowReceive is called on that
            // same instance.
            router.LoggingErred += sender => { _errors++; ((ILogger)sender).AllowReceive(); };
            ((ISupportServerChange)logger).AddCallback(router);
            return logger;
        }

        private static CommonHDF5Persister Reader(string file)
        {
            // Uses the test program's serializer, so each frame's state read back can be turned
            // into a Frame again through SetState.
            var reader = new CommonHDF5Persister(EmptyAppLogger.Default, TestProgram.Serializer);
            reader.Set(file);
            return reader;
        }

        private static Frame NewFrame(int number)
        {
            var frame = new Frame(Width, Height);
            for (var i = 0; i < Width * Height; i++)
            {
                // Gives each pixel the value number * 100 + i * i; frame 2, pixel 3 holds 209, so
                // frames differ at every pixel and a swapped or shifted frame fails the
                // comparison.
                frame.Data[i] = number * 100 + i * i;
            }
            return frame;
        }

        [Fact]
        public void FramesOfARun_GoToTheHDF5DataFile_AndTheirColumnAndRowSumsToTheASCIIFile()
        {
            var logger = ProgramLogger();
            var name = Path.Combine(_folder, "run");
            // Both logs share one base name; DATA_FILE_EXTENSION and SUM_FILE_EXTENSION keep their
            // files apart.
            logger.BinaryFileName = name;
            logger.SummingFileName = name;
            logger.BinaryLoggingOn = true;
            logger.SummingLoggingOn = true;
            var frames = Enumerable.Range(1, 3).Select(NewFrame).ToList();

            _program.Source.Start();
            // Frames are computed one by one on the test thread between Start and Stop.
            frames.ForEach(_program.Source.ComputeFrame);
            _program.Source.Stop();
            // Both logs are switched off before the files are read back.
            logger.BinaryLoggingOn = false;
            logger.SummingLoggingOn = false;

            Assert.Equal(LogStatus.OK, logger.Status);
            Assert.Equal(0, _errors);
            // No frame computer may be left registered with the source once it has stopped.
            Assert.Equal(0, _program.Source.FrameComputers);
            // The data file, read back by the program's own reader: the application's state heads it,
            // then the frames, numbered from 1.
            var reader = Reader(name + Logger.DATA_FILE_EXTENSION);
            var setup = new PersistentStateDictionary();
            Assert.Equal(PersisterStatus.GOOD, reader.ReadSetup(setup));
            // 2.5 is the exposure the test program's state holds, written into the setup at the
            // head of the data file.
            Assert.Equal(2.5, setup["Exposure"]);
            Assert.Equal(3ul, reader.NumFramesPersisted);
            for (var i = 0; i < frames.Count; i++)
            {
                var state = new PersistentStateDictionary();
                Assert.Equal(PersisterStatus.GOOD, reader.ReadFrame((ulong)i + 1, state));
                var back = new Frame(0, 0);
                back.SetState(state);
                // Only the first Width * Height values are compared, so just the twelve pixels are
                // checked.
                Assert.Equal(frames[i].Data.Take(Width * Height), back.Data.Take(Width * Height));
            }
            // The sums: per frame the column sums, the row sums, each ending with the units, and a
            // blank line.
            var separator = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
            var lines = File.ReadAllLines(name + Logger.SUM_FILE_EXTENSION);
            // Three frames, each with a column line, a row line and a blank line, give 3 * 3 = 9
            // lines.
            Assert.Equal(3 * 3, lines.Length);
            for (var i = 0; i < frames.Count; i++)
            {
                var data = frames[i].Data;
                // For frame 1, column 0 sums pixels 0, 4 and 8: 100 + 116 + 164 = 380, and row 0
                // sums pixels 0 to 3: 100 + 101 + 104 + 109 = 414.
                var columns = Enumerable.Range(0, Width).Select(x => Enumerable.Range(0, Height).Sum(y => data[y * Width + x]));
                var rows = Enumerable.Range(0, Height).Select(y => Enumerable.Range(0, Width).Sum(x => data[y * Width + x]));
                // The expected line is built with the current culture's list separator and number
                // format, as the file is written.
                Assert.Equal(string.Join(separator, columns.Select(s => s.ToString(CultureInfo.CurrentCulture)).Concat(new[] { "counts" })), lines[3 * i]);
                Assert.Equal(string.Join(separator, rows.Select(s => s.ToString(CultureInfo.CurrentCulture)).Concat(new[] { "counts" })), lines[3 * i + 1]);
                Assert.Equal(string.Empty, lines[3 * i + 2]);
            }
        }

        [Fact]
        public void AnExistingDataFile_IsRefusedForANewFile_AndOverwrittenWhenAsked()
        {
            var logger = ProgramLogger();
            var name = Path.Combine(_folder, "run");
            // A file already at the data file's name makes the default access mode meet an
            // existing file.
            File.WriteAllText(name + Logger.DATA_FILE_EXTENSION, "older run");
            logger.BinaryFileName = name;
            logger.SummingFileName = name;
            logger.BinaryLoggingOn = true;
            logger.SummingLoggingOn = true;

            // The sums file, set up well after the data file, leaves the run failed with the data file's error.
            _program.Source.Start();
            _program.Source.ComputeFrame(NewFrame(1));
            Assert.Equal(LogStatus.MatchingFileNameFound, logger.Status);
            Assert.Equal(name + Logger.DATA_FILE_EXTENSION, logger.ErrorFileName);
            Assert.Equal(1, _errors);
            // The sums file may exist, but it must hold nothing.
            Assert.False(File.Exists(name + Logger.SUM_FILE_EXTENSION) && File.ReadAllText(name + Logger.SUM_FILE_EXTENSION).Length > 0);
            _program.Source.Stop();

            // With overwrite allowed, the second run replaces the old file, so the reader finds
            // exactly the one frame of that run.
            logger.ExistingLogFileAccessMode = LogFileAccessMode.OverWriteExistingFile;
            _program.Source.Start();
            _program.Source.ComputeFrame(NewFrame(1));
            _program.Source.Stop();
            logger.BinaryLoggingOn = false;

            Assert.Equal(LogStatus.OK, logger.Status);
            var reader = Reader(name + Logger.DATA_FILE_EXTENSION);
            Assert.Equal(1ul, reader.NumFramesPersisted);
        }

        [Fact]
        public void AFolderThatCanNotBeWritten_FailsTheRun_WithOneErrorNamingTheFile_AndWritesNothing()
        {
            var logger = ProgramLogger();
            // The process's own folder under /proc exists, and no one may create a file there.
            var name = "/proc/self/run";
            logger.SummingFileName = name;
            logger.SummingLoggingOn = true;

            _program.Source.Start();
            _program.Source.ComputeFrame(NewFrame(1));
            // The second frame must not raise a second error, as the error count of 1 below shows.
            _program.Source.ComputeFrame(NewFrame(2));

            Assert.Equal(LogStatus.CanNotCreateFile, logger.Status);
            Assert.Equal(name + Logger.SUM_FILE_EXTENSION, logger.ErrorFileName);
            Assert.Equal(1, _errors);
            Assert.False(File.Exists(name + Logger.SUM_FILE_EXTENSION));
        }

        /// <summary>
        /// A timed log (052's subscription) as the source stops and pauses it: a stop (the source gone) gives the next
        /// run its full time again; a pause (what the source's Stop leaves, its button's Pause) keeps the seconds left,
        /// and the time to log as set, which a stop after the pause gives back in full.
        /// </summary>
        [Fact]
        public void ATimedLog_StartsAgainInFullAfterAStop_AndKeepsTheSecondsLeftAfterAPause()
        {
            var subscription = (ILoggerSubscription)_trunk.GetInterfaceX(LoggerInterfaces.LOGGER_SUBSCRIPTION.ToString());
            subscription.LogMode = LogSubscriptionModes.TIMED;
            // Ten seconds to log; NumFrames is set too, so the test shows that only the time
            // counts in TIMED mode.
            subscription.Time = 10;
            subscription.NumFrames = 100;
            var logger = ProgramLogger();
            logger.SummingFileName = Path.Combine(_folder, "timed");
            logger.ExistingLogFileAccessMode = LogFileAccessMode.OverWriteExistingFile;

            void RunASecond()
            {
                logger.SummingLoggingOn = true;
                _program.Source.Start();
                var waited = Stopwatch.StartNew();
                // Polls every 50 ms for up to five seconds until the seconds left drop below 10; a
                // remainder between 1 and 9 then shows the countdown started and had not yet
                // ended.
                while (subscription.Remainder == 10 && waited.Elapsed < TimeSpan.FromSeconds(5))
                {
                    Thread.Sleep(50);
                }
                Assert.InRange(subscription.Remainder, 1u, 9u);
            }

            RunASecond();
            // The logger turns every log off when its source is gone; the user turns it on again.
            _program.Source.SetStatus(DataSourceStatus.Unavailable);
            Assert.Equal((10u, 10u), (subscription.Time, subscription.Remainder));

            RunASecond();
            // Stop only pauses the log, so the seconds already counted down are kept.
            _program.Source.Stop();
            Assert.Equal(10u, subscription.Time);
            Assert.InRange(subscription.Remainder, 1u, 9u);
            _program.Source.SetStatus(DataSourceStatus.Unavailable);
            Assert.Equal((10u, 10u), (subscription.Time, subscription.Remainder));
        }

        [Fact]
        public void ATimedLog_SwitchedToCountedPartWay_IsNotEndedByTheTimeToLog()
        {
            var subscription = (ILoggerSubscription)_trunk.GetInterfaceX(LoggerInterfaces.LOGGER_SUBSCRIPTION.ToString());
            subscription.LogMode = LogSubscriptionModes.TIMED;
            // One second to log, then a 2.5 second sleep after the switch to counted mode; if the
            // time still ruled, logging would have ended and the source stopped.
            subscription.Time = 1;
            subscription.NumFrames = 100;
            var logger = ProgramLogger();
            logger.SummingFileName = Path.Combine(_folder, "switched");
            logger.SummingLoggingOn = true;

            _program.Source.Start();
            subscription.LogMode = LogSubscriptionModes.NUM_FRAMES;
            Thread.Sleep(2500);
            _program.Source.ComputeFrame(NewFrame(1));

            Assert.True(logger.SummingLoggingOn);
            Assert.Equal(DataSourceStatus.Running, _program.Source.Status);
            // 99 is the 100 frames to log less the one frame computed after the switch.
            Assert.Equal(99u, subscription.Remainder);
        }

        [Fact]
        public void ACountedLog_CountsItsFramesThoughATimeIsSet_AndAPausePartWayLeavesTheTimeToLogAsSet()
        {
            var subscription = (ILoggerSubscription)_trunk.GetInterfaceX(LoggerInterfaces.LOGGER_SUBSCRIPTION.ToString());
            subscription.LogMode = LogSubscriptionModes.NUM_FRAMES;
            subscription.NumFrames = 3;
            subscription.Time = 20;
            var logger = ProgramLogger();
            logger.SummingFileName = Path.Combine(_folder, "counted");
            logger.SummingLoggingOn = true;

            _program.Source.Start();
            _program.Source.ComputeFrame(NewFrame(1));
            _program.Source.Stop();

            // Three frames to log less the one computed leaves 2, while Time keeps the 20 it was
            // set to.
            Assert.Equal((20u, 2u), (subscription.Time, subscription.Remainder));
        }

        [Fact]
        public void PartitionLogger_LogsOnlyPartitionsTheResultEngineHas_AndDropsThoseItRemoves()
        {
            // The result engine holds only P1 and P2 at first.
            _program.Partitions.SetPartitions("P1", "P2");
            var partitions = (IPartitionLogger)_trunk.GetInterfaceX(LoggerInterfaces.PARTITION_LOGGER.ToString());
            var changes = 0;
            var router = new PartitionLoggingChangeRouter();
            router.PartitionLoggingChange += _ => changes++;
            ((ISupportServerChange)partitions).AddCallback(router);

            // P3 is refused because the engine lacks it, and the second P1 is a duplicate, so only
            // one change is raised for the three calls.
            partitions.LogPartition("P3");
            partitions.LogPartition("P1");
            partitions.LogPartition("P1");
            Assert.Equal(new[] { "P1" }, partitions.LoggingPartitions);
            Assert.Equal(1, changes);

            // Replacing the engine's partitions removes P1, which empties the logged list and
            // raises a second change.
            _program.Partitions.SetPartitions("P2", "P4");
            Assert.Empty(partitions.LoggingPartitions);
            Assert.Equal(2, changes);

            partitions.LogAllPartitions = true;
            Assert.Equal(new[] { "P2", "P4" }, partitions.LoggingPartitions);
            // Setting LogAllPartitions to true again raises no change, so the count stays 3.
            partitions.LogAllPartitions = true;
            Assert.Equal(3, changes);
        }
    }
}
