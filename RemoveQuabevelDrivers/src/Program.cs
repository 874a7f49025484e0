/*
 * Uninstalls camera driver packages whose driver-store folder path contains "lwcam", "lmcam" or
 * "ltcam", then deletes a fixed set of .sys files from the system drivers folder. Main picks the
 * driver-store path from the OS major and minor version. It reads the processor architecture from
 * the registry to choose the 32- or 64-bit dpinst beside the executable, and runs it once per .inf
 * file found. The .sys deletion runs only when the version switch set the drivers folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Reflection;

namespace RemoveQuabevelDrivers
{
    class Program
    {
        static void Main(string[] args)
        {
            List<string> sysfilelist = InitializeSysFileList();

            // Starts as the system folder; versions other than 5.x, 6.0 and 6.1 leave it
            // unchanged, so the directory scan then runs over the system folder itself.
            string driverpath = Environment.GetFolderPath(Environment.SpecialFolder.System); ;
            string driverdllpath = string.Empty;
            switch (Environment.OSVersion.Version.Major)
            {
                case 5:
                    driverpath = Path.Combine(driverpath, @"DRVSTORE");
                    break;
                case 6:
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 0:
                            driverpath = Path.Combine(driverpath, @"DriverStore\FileRepository");
                            // Only the 6.0 and 6.1 cases set this path; on any other version it
                            // stays empty and the .sys cleanup at the end is skipped.
                            driverdllpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"drivers");
                            break;
                        case 1:
                            driverpath = Path.Combine(driverpath, @"DriverStore\FileRepository");
                            driverdllpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"drivers");
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

            RegistryKey subkey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment");
            string valueName = "PROCESSOR_ARCHITECTURE";
            string architecture = subkey.GetValue(valueName) as string;

            // Any value without "x86", such as "AMD64", selects dpinst64.exe.
            bool x86 = architecture.Contains("x86");

            string[] folders = Directory.GetDirectories(driverpath);
            foreach (string dir in folders)
            {
                // The match is case-insensitive and checks the full path returned by
                // GetDirectories, not only the last folder name.
                if (dir.ToLower().Contains("lwcam") || dir.ToLower().Contains("lmcam") || dir.ToLower().Contains("ltcam"))
                {
                    string[] infiles = Directory.GetFiles(dir, "*.inf");
                    foreach (string infile in infiles)
                    {
                        ProcessStartInfo cmdStartInfo = new ProcessStartInfo();
                        string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        if (x86)
                            cmdStartInfo.FileName = Path.Combine(executingDir, "dpinst32.exe");
                        else
                            cmdStartInfo.FileName = Path.Combine(executingDir, "dpinst64.exe");
                        cmdStartInfo.WorkingDirectory = executingDir;
                        // For C:\x\a.inf this yields the arguments: /u "C:\x\a.inf" /s /d.
                        cmdStartInfo.Arguments = "/u \"" + infile + "\" " + "/s" + " " + "/d";
                        cmdStartInfo.UseShellExecute = false;
                        Process uninstaller = Process.Start(cmdStartInfo);
                        // Waiting here makes the uninstalls run one after another.
                        uninstaller.WaitForExit();
                    }
                }
            }

            if (driverdllpath == string.Empty)
                return;
            foreach (string filename in sysfilelist)
            {
                FileInfo info = new FileInfo(Path.Combine(driverdllpath, filename));
                if (info.Exists)
                {
                    try
                    {
                        // Any exception from Delete is ignored, so the loop still tries the
                        // remaining file names.
                        info.Delete();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds the fixed list of file names that Main looks for in the drivers folder.
        /// </summary>
        private static List<string> InitializeSysFileList()
        {
            List<string> sysfiles = new List<string>();
            sysfiles.Add("lwcam180.sys");
            sysfiles.Add("lwldr180.sys");
            sysfiles.Add("lwcam1c8.sys");
            sysfiles.Add("lwldr1c8.sys");
            sysfiles.Add("lmcam2c8.sys");
            sysfiles.Add("lmldr2c8.sys");
            sysfiles.Add("ltcamusb.sys");
            return sysfiles;
        }
    }
}
