using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace QuabevelSetup
{
    /// <summary>
    /// Class <c>Program</c> installs the 64-bit version of the Quabevel
    /// Lucam SDK software. Exit codes are defined to
    /// signal the wrapping Python program about the successes or failures
    /// of this setup script.
    /// </summary>
    class Program
    {
        // Error codes
        private const int ERROR_UNKNOWN         = -1;
        private const int ERROR_SUCCESS         = 0;

        // Quabevel driver error codes
        private const int ERROR_FAILURE         = 2001;
        /// <summary>
        /// Codes in the 2000 range stay clear of 0 and of the -1 unknown code, so the caller can
        /// tell these setup errors apart from success.
        /// </summary>
        private const int ERROR_FILE_NOT_FOUND  = 2002;
        private const int ERROR_WRONG_BITNESS   = 2005;

        /// <summary>
        /// Method <c>Main</c> contains the body of the <c>Program</c> class.
        /// It checks whether the operating system this program is run on is
        /// 64-bit, and then calls the 64-bit installer file if it is applicable.
        /// </summary>
        /// <returns>An exit code to signal success or failure to the wrapping environment, i.e. the Python code this EXE is called from.</returns>
        static int Main(string[] args)
        {

            // Get path to folder containing this script -> containing MSI files.
            string location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The "*64*" pattern matches any file name containing "64", not only MSI files, and
            // may also match this executable itself if its name contains "64".
            string[] msiFilesAll = Directory.GetFiles(location, "*64*");
            // Directory.GetFiles returns no fixed order, so with several matches the chosen file
            // is not predictable; null means nothing matched.
            string msiFile64 = msiFilesAll.FirstOrDefault();

            // Files are listed before the bitness check, so a 32-bit system still scans the folder
            // but never uses the result.
            if (Environment.Is64BitOperatingSystem)
            {
                if (msiFile64 == null)
                {
                    Console.WriteLine("Installation failed: no 64-bit installer file found.");
                    return ERROR_FILE_NOT_FOUND;
                }

                // Attempt to run the 64-bit Quabevel MSI
                try
                {
                    var startInfo = new ProcessStartInfo("msiexec.exe")
                    {
                        // Seems ridiculous we need double-quotes for msiexec, but we do.
                        // Otherwise, only the argument to this script are given to msiexec.
                        Arguments = "/i \"" + msiFile64 + "\"",

                        // The file we are running is here.
                        WorkingDirectory = location
                    };

                    // Configure process thread to run this installer file
                    var process = new Process
                    {
                        StartInfo = startInfo
                    };

                    // Run the MSI installer
                    process.Start();
                    // Without waiting, ExitCode would throw because the process has not ended, and
                    // the Python caller would see a result before installation finishes.
                    process.WaitForExit();  // Block before returning any error code

                    // Pass the installer's exit code on to the caller
                    return process.ExitCode;
                } catch (Exception e)
                {
                    // Otherwise report generic error
                    Console.WriteLine(string.Format("Installation failed: {0}", e.ToString()));
                    // Covers failures to start msiexec, for example when it cannot be found or
                    // launched.
                    return ERROR_FAILURE;  // Signal general failure to Python code that called this program
                }
                
            } else {
                // 64-bit software cannot be installed on a 32-bit OS.  Alert user.
                Console.WriteLine("Error: This installer is not supported on 32-bit operating systems.");

                // Return failure code.
                return ERROR_WRONG_BITNESS;  // Signal general failure to Python code that called this program
            }

        }

    }
}
