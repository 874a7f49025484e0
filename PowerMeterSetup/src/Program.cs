/*
 * Runs a quiet msiexec install of the first file beside the executable whose name contains "64",
 * and returns msiexec's exit code. If a folder is passed as the first argument, a verbose install
 * log is written there. A 32-bit OS gets its own return code, and an exception while starting the
 * install gets another.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PowerMeterSetup
{
    class Program
    {
        const int ERROR_UNKNOWN = -1;
        const int ERROR_SUCCESS = 0;
        const int ERROR_FAILURE = 2001;
        const int ERROR_FILE_NOT_FOUND = 2002;
        const int ERROR_WRONG_BITNESS = 2005;
        static int Main(string[] args)
        {
            string logFolder = args.FirstOrDefault();
            string assemblyFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string installerPath = Directory.GetFiles(assemblyFolder, "*64*").FirstOrDefault();

            string arguments = $"/i \"{ installerPath }\" /quiet";
            // The log is named after the executable's folder plus a timestamp, so a folder
            // C:\Tools\Setup gives "Setup-yyyyMMdd-HHmmss.txt".
            string fileName = $@"{ Path.GetFileNameWithoutExtension(assemblyFolder) }-{ DateTime.Now:yyyyMMdd-HHmmss}.txt";
            string logPath = string.IsNullOrEmpty(logFolder) ? null : Path.Combine(logFolder, fileName);
            // /l*v asks msiexec for a verbose log of all messages.
            if (!string.IsNullOrEmpty(logPath)) arguments += $" /l*v \"{ logPath }\"";
            if (Environment.Is64BitOperatingSystem)
            {
                try
                {
                    Console.WriteLine($"Starting installation with arguments \"{ arguments }\"");
                    ProcessStartInfo startInfo = new ProcessStartInfo("msiexec")
                    {
                        Arguments = arguments,
                        WorkingDirectory = assemblyFolder,
                        RedirectStandardOutput = true,
                        UseShellExecute = false
                    };
                    Process p = new Process() { StartInfo = startInfo };
                    // Output is redirected, so each non-empty line is echoed to this console.
                    p.OutputDataReceived += (sender, e) => { if (string.IsNullOrEmpty(e.Data)) return; Console.WriteLine(e.Data); };
                    p.Start();
                    // Asynchronous reading can only begin after Start.
                    p.BeginOutputReadLine();
                    p.WaitForExit();
                    // The exit code is passed through unchanged to the caller.
                    return p.ExitCode;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Installation failed: { ex }");
                    return ERROR_FAILURE;
                }
            }
            else
            {
                Console.WriteLine($"Error: This installer is not supported on 32-bit operating systems.");
                return ERROR_WRONG_BITNESS;
            }
        }
    }
}
