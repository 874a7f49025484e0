using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Management;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// Utility methods for interacting with the console service
    /// </summary>
    public static class ConsoleServiceHelper
    {
        /// <summary>
        /// This wait bounds both an elevated service command and waiting for a killed process to
        /// exit.
        /// </summary>
        private static readonly TimeSpan ConsoleActionTimeout = TimeSpan.FromMinutes(2);
        private const string FENRERIA_CONSOLESERVICE_EXE = "Fenreria.ConsoleService.exe";
        private const string FENRERIA_CONSOLESERVICE_PROCESS_NAME = "Fenreria.ConsoleService";

        private const string RESTART_ARGUMENTS = "--restart";
        private const string INSTALL_ARGUMENTS = "install";
        private const string UNINSTALL_ARGUMENTS = "uninstall";
        private const string START_ARGUMENTS = "start";
        private const string STOP_ARGUMENTS = "stop";

        /// <summary>
        /// Gets the status of the console service
        /// </summary>
        public static ConsoleServiceStatus GetConsoleServiceStatus()
        {
            // The service is matched by its exact service name; the display name is not checked.
            var consoleService = GetServices()
                .FirstOrDefault(s => s.ServiceName == ConsoleRegistryHelper.CONSOLE_SERVICE_IDENTIFER);

            var consoleStatus = ServiceControllerStatus.Stopped;
            if (consoleService != null)
            {
                using (consoleService)
                {
                    try
                    {
                        // Refresh is needed for Status to reflect the current state. Any failure
                        // while querying is reported as Stopped instead of being thrown.
                        consoleService.Refresh();
                        consoleStatus = consoleService.Status;
                    }
                    catch
                    {
                        consoleStatus = ServiceControllerStatus.Stopped;
                    }
                }
            }

            var process = FindConsoleProcess();
            string consolePath = null;
            if (process != null)
            {
                // WMI is queried for the command line because Process gives no access to another
                // process's arguments.
                using (var commandLineFetcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
                {
                    try
                    {
                        // Surrounding quotes are trimmed, so a quoted executable path with no
                        // arguments becomes a bare path. With arguments after the quotes, the
                        // closing quote stays in the middle of the string.
                        consolePath = (commandLineFetcher.Get()
                                           .OfType<ManagementObject>()
                                           .FirstOrDefault()?["CommandLine"] as string)
                            ?.Trim()
                            .TrimEnd('"')
                            .TrimStart('"');
                    }
                    catch (NullReferenceException)
                    {
                    }
                    catch (NotImplementedException)
                    {
                        // Mono has no WMI off Windows: the command line stays unknown.
                    }
                }
            }

            var servicePath = GetConsoleServicePath();
            // When the service is installed but no running process reported a command line, the
            // registry-derived exe path is used instead.
            if (string.IsNullOrEmpty(consolePath) && consoleService != null)
            {
                consolePath = servicePath;
            }

            return new ConsoleServiceStatus(
                process != null,
                consolePath,
                consoleService != null,
                consoleStatus == ServiceControllerStatus.Running,
                servicePath);
        }

        /// <summary>
        /// Installs the console service
        /// </summary>
        /// <remarks>If the console is already installed, this action merely attempts to start it</remarks>
        /// <exception cref="ConsoleServiceErrorException">
        /// Thrown when installation does not complete in the given time
        /// </exception>
        public static ConsoleServiceStatus InstallConsoleService()
        {
            return ExecuteConsoleService(INSTALL_ARGUMENTS);
        }

        /// <summary>
        /// Restarts the console service
        /// </summary>
        /// <exception cref="ConsoleServiceErrorException">
        /// Thrown when restarting does not complete in the given time
        /// </exception>
        public static ConsoleServiceStatus RestartConsoleService()
        {
            // A console that is not installed as a service is relaunched directly in this
            // process's session; the elevated --restart command is used only for an installed
            // service.
            if (TryStartStandaloneConsole())
            {
                return GetConsoleServiceStatus();
            }

            return ExecuteConsoleService(RESTART_ARGUMENTS);
        }

        /// <summary>
        /// Starts the console service
        /// </summary>
        /// <remarks>If the console is already running, this action does nothing.</remarks>
        /// <exception cref="ConsoleServiceErrorException">
        /// Thrown when starting does not complete in the given time
        /// </exception>
        public static ConsoleServiceStatus StartConsoleService()
        {
            if (TryStartStandaloneConsole())
            {
                return GetConsoleServiceStatus();
            }

            return ExecuteConsoleService(START_ARGUMENTS);
        }

        /// <summary>
        /// Stops the console service
        /// </summary>
        /// <remarks>If the console is already stopped, this action does nothing.</remarks>
        /// <exception cref="ConsoleServiceErrorException">
        /// Thrown when stopping does not complete in the given time
        /// </exception>
        public static ConsoleServiceStatus StopConsoleService()
        {
            var consoleStatus = GetConsoleServiceStatus();
            // A console running without a service registration cannot be stopped through the
            // service command, so its process is killed instead.
            if (!consoleStatus.IsServiceInstalled && consoleStatus.IsRunning)
            {
                TryKillStandaloneConsoleService();
                return GetConsoleServiceStatus();
            }

            return ExecuteConsoleService(STOP_ARGUMENTS);
        }

        /// <summary>
        /// Uninstalls the console service
        /// </summary>
        /// <remarks>If the console is already uninstalled, this action does nothing.</remarks>
        /// <exception cref="ConsoleServiceErrorException">
        /// Thrown when uninstalling does not complete in the given time
        /// </exception>
        public static ConsoleServiceStatus UninstallConsoleService()
        {
            return ExecuteConsoleService(UNINSTALL_ARGUMENTS);
        }

        private static bool TryStartStandaloneConsole()
        {
            var status = GetConsoleServiceStatus();
            if (status.IsServiceInstalled)
            {
                return false;
            }

            // A standalone console that is already running is killed before the new one starts. If
            // it does not exit within the timeout, the start is abandoned.
            if (status.IsRunning && !TryKillStandaloneConsoleService())
            {
                return false;
            }

            // The running console's own path is preferred, so a restart relaunches the same exe
            // that was running.
            ExecuteStandaloneConsoleService(status.Path ?? GetConsoleServicePath());
            return true;
        }

        private static bool TryKillStandaloneConsoleService()
        {
            try
            {
                var standaloneProcess = FindConsoleProcess();
                if (standaloneProcess == null)
                {
                    return true;
                }

                standaloneProcess.Kill();
                // Kill only requests termination, so the wait is what confirms the process has
                // exited.
                return standaloneProcess.WaitForExit((int)ConsoleActionTimeout.TotalMilliseconds);
            }
            catch
            {
                return false;
            }
        }

        private static ConsoleServiceStatus ExecuteConsoleService(string arguments)
        {
            var consoleServicePath = GetConsoleServicePath();
            int ExecuteConsole()
            {
                using (var process = new Process())
                {
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.FileName = consoleServicePath;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = true;
                    // The "runas" verb asks for elevation, and it is honoured only with
                    // UseShellExecute, which also rules out redirecting output. A declined
                    // elevation prompt surfaces as an exception from Start.
                    process.StartInfo.Verb = "runas";
                    process.StartInfo.CreateNoWindow = true;

                    process.Start();
                    // On timeout the launched process is left running; only this caller gives up.
                    var actionTimedOut = !process.WaitForExit((int)ConsoleActionTimeout.TotalMilliseconds);
                    if (actionTimedOut)
                    {
                        throw new ConsoleServiceErrorException("Timed out waiting for the console service operation.");
                    }

                    return process.ExitCode;
                }
            }

            if (consoleServicePath == null)
            {
                throw new FileNotFoundException("The console service could not be found");
            }

            var exitCode = ExecuteConsole();
            // Any nonzero exit code counts as failure, whatever its meaning.
            if (exitCode != 0)
            {
                throw new ConsoleServiceErrorException(
                    $"The console service service operation was not successful and returned {exitCode} as the exit code.");
            }

            return GetConsoleServiceStatus();
        }

        private static void ExecuteStandaloneConsoleService(string consoleServicePath)
        {
            if (string.IsNullOrEmpty(consoleServicePath))
            {
                return;
            }

            // The process object is not disposed here, so its output keeps being read after this
            // method returns.
            var process = new Process();
            using (var consoleReadyEvent = new ManualResetEventSlim())
            {
                process.StartInfo.FileName = consoleServicePath;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = false;
                process.OutputDataReceived += (sender, args) =>
                {
                    // Readiness is detected by the console printing this banner, compared in upper
                    // case. Reading continues after it appears so the pipe keeps being drained.
                    var hasStartedListening = args.Data?.ToUpperInvariant()?.Contains("SERVER IS RUNNING WITH CHANNEL") == true;
                    if (hasStartedListening)
                    {
                        consoleReadyEvent.Set();
                    }
                };

                process.Start();
                process.BeginOutputReadLine();
                // The wait result is ignored, so after 45 seconds this returns whether or not the
                // console reported ready. The process is not killed.
                consoleReadyEvent.Wait(TimeSpan.FromSeconds(45));
            }
        }

        private static Process FindConsoleProcess()
        {
            return Process.GetProcessesByName(FENRERIA_CONSOLESERVICE_PROCESS_NAME).FirstOrDefault()
                   ?? Process.GetProcesses().FirstOrDefault(process => RunsUnderMono(process, FENRERIA_CONSOLESERVICE_EXE));
        }

        /// <summary>
        /// Under Mono a program of the suite (the console, a data server) runs as the mono runtime, by
        /// that name; its command line (read from /proc on Linux) names the program's exe.
        /// </summary>
        public static bool RunsUnderMono(Process process, string exeName)
        {
            try
            {
                return process.ProcessName.StartsWith("mono")
                       && File.ReadAllText($"/proc/{process.Id}/cmdline").Split('\0')
                           .Any(argument => Path.GetFileName(argument) == exeName);
            }
            catch
            {
                return false;
            }
        }

        private static ServiceController[] GetServices()
        {
            try
            {
                return ServiceController.GetServices(Environment.MachineName);
            }
            catch (NotImplementedException)
            {
                // Mono off Windows has no service manager, so no service is installed there.
                return new ServiceController[0];
            }
        }

        private static string GetConsoleServicePath()
        {
            var consoleServiceDir = ConsoleRegistryHelper.FindConsoleServicePath();
            if (consoleServiceDir == null)
            {
                return null;
            }

            var fullPath = Path.Combine(consoleServiceDir, FENRERIA_CONSOLESERVICE_EXE);
            // A registry entry whose exe is missing from disk counts the same as not installed.
            if (!File.Exists(fullPath))
            {
                return null;
            }

            return fullPath;
        }
    }
}
