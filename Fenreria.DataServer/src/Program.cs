/*
 * Starts a data server process identified by its first argument. Logging is configured first, then
 * a remoting channel is created, and the DataServer is registered on it under an id-prefixed URI.
 * The main thread then blocks on the event handed to DataServer. The finally block disposes the
 * server and channel and logs the shutdown.
 */
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Remoting;
using System;
using System.IO;
using System.Threading;

namespace Fenreria.DataServer
{
    static class Program
    {
        private static DataServer _dataServer;
        private static IAppLogger Logger { get; set; }

        /// <summary>
        /// Logger is null until logging setup completes, hence the null-conditional calls.
        /// </summary>
        private static void HandleFatalError(Exception exception)
        {
            if (exception != null)
                Logger?.Fatal(exception, "A fatal error caused the server to crash");
            else
                Logger?.Fatal("A fatal error caused the server to crash");
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Without a server id the process prints a failure and exits before any logging is
            // configured.
            if ((args == null) || (args.Length < 1))
            {
                Console.Out.WriteLine("DataServer Failed");
                return;
            }

            // Declared outside the try so that the finally block and the unhandled-exception
            // handler can dispose it.
            IRemotingChannel channel = null;
            string serverMessage = string.Empty;
            try
            {
                string serverId = args[0];
                string logPath = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.CommonApplicationData), "Fenreria", "DataServer", "Logs", "Startup", "{LogName}-Log.txt");
                var loggerFactory = SerilogFactory.BuildLogger("DataServer", logPath, "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{ProcessId:D5}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}", 10 * 1024 * 1024, 15, true, AppLogLevel.Information);
                SerilogFactory.SetDefaultFactory(loggerFactory);
                Logger = SerilogFactory.DefaultFactory.Logger;

                Logger.Information("Starting Data Server");
                // Built before the channel exists so the finally block appends " shut down" to it;
                // if setup fails before this line, the message is just " shut down".
                serverMessage = $"Data Server running with id {serverId}";
                channel = DataServerChannel.Create(serverId);
                // On a crash from any thread the error is logged and the channel disposed, since
                // the finally block below may not run.
                AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                {
                    HandleFatalError(e.ExceptionObject as Exception);
                    channel.Dispose();
                };
                var evt = new ManualResetEventSlim(false);
                _dataServer = new DataServer(evt, ConsoleChannel.Default, ChannelBuilder.Default, serverId);
                _dataServer.ProgramLogger = loggerFactory.CreateLogger<DataServer>();
                // Under its id as well as its name: a Mono client keeps one proxy per object URI, whichever
                // data server it came from, so two servers' references must not share one.
                channel.RegisterService(_dataServer, serverId + "/CCC_VCC.rem");
                Logger.Information(serverMessage);
                Logger.Information("Data server running with channel " + channel.DescriptiveName);
                Console.WriteLine(serverMessage);
                // Blocks the main thread until the event passed to DataServer is set, and shutdown
                // follows.
                evt.Wait();
            }
            catch (Exception ex)
            {
                HandleFatalError(ex);
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                _dataServer?.Dispose();
                channel?.Dispose();
                serverMessage += " shut down";
                Console.WriteLine(serverMessage);
                Console.Out.Flush();

                Logger.Information(serverMessage);
                AppLogger.DefaultFactory?.Logger?.TryDispose();
            }
        }
    }
}
