/*
 * Runs msiexec on an installer package found next to this executable and returns msiexec's exit
 * code as its own. An optional first argument names a folder for a verbose log, whose path is
 * appended to a fixed argument string. On a 64-bit OS the installer's standard output is echoed
 * line by line to the console. Exceptions while running it map to ERROR_FAILURE, and a 32-bit OS
 * gets ERROR_WRONG_BITNESS without launching anything.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WelroTro {
    class Program {
        private const int ERROR_UNKNOWN = -1;
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_FAILURE = 2001;
        private const int ERROR_FILE_NOT_FOUND = 2002;
        private const int ERROR_WRONG_BITNESS = 2005;

        private const string INSTALL_ARGUMENTS = "/qb /i \"{0}\" ADDLOCAL=PGR1394Drivers,PGRUsbDriver,PGRGigEDriver,Executables USINGFIREWIRE=1 PGRCAM_DRIVER=1 FIREPRO_DRIVER=1 USINGUSB=1 PGRUSB_DRIVER=1 DISABLE_IDLESTATE=1 USINGGIGE=1 PGRGIGE_DRIVER=1";

        static int Main(string[] args) {
            string logDir = args.FirstOrDefault();
            string installDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Takes the first file in the executable's folder whose name contains "64"; if none
            // matches, First throws here, outside the try block.
            string msiPath = Directory.GetFiles(installDir, "*64*").First();
            string arguments = string.Format(INSTALL_ARGUMENTS, msiPath);

            // Determine if and where to output a log file
            string logFilename = string.Format("{0}-{1:yyyyMMdd-HHmmss}.txt", Path.GetFileNameWithoutExtension(msiPath), DateTime.Now);
            // A missing or empty first argument leaves logPath null, so no /l*v switch is added.
            string logPath = string.IsNullOrEmpty(logDir) ? null : Path.Combine(logDir, logFilename);
            if (!string.IsNullOrEmpty(logPath)) {
                arguments += " /l*v \"" + logPath + "\"";
            }

            Console.WriteLine("Starting installation with arguments \"" + arguments + "\"");

            if (Environment.Is64BitOperatingSystem) {
                try {
                    // Output redirection needs UseShellExecute false, and BeginOutputReadLine
                    // below needs the redirection.
                    ProcessStartInfo installerInfo = new ProcessStartInfo("msiexec") {
                        Arguments = arguments,
                        WorkingDirectory = installDir,
                        RedirectStandardOutput = true,
                        UseShellExecute = false
                    };
                    Process installer = new Process() { StartInfo = installerInfo };
                    void OutputHandler(object sender, DataReceivedEventArgs e) {
                        if (!string.IsNullOrEmpty(e.Data)) {
                            Console.WriteLine(e.Data);
                        }
                    }
                    // The handler is attached before Start and BeginOutputReadLine so no line is
                    // missed.
                    installer.OutputDataReceived += OutputHandler;
                    installer.Start();
                    installer.BeginOutputReadLine();
                    installer.WaitForExit();

                    return installer.ExitCode;
                } catch (Exception e) {
                    Console.WriteLine(string.Format("Installation failed: {0}", e));
                    return ERROR_FAILURE;
                }
            } else {
                Console.WriteLine("Error: This installer is not supported on 32-bit operating systems.");
                return ERROR_WRONG_BITNESS;
            }
        }
    }
}
