/*
 * Prepares the application's folders and seeds the setup folder with setup files shipped beside
 * the entry executable. All the work happens in the constructor: it creates the data and setup
 * folders, creates the custom-calculations folder when one is configured, then copies the files.
 */
using System;
using System.IO;
using System.Reflection;
using Fenreria.Interfaces.Setup;
using EvsaLix.Extensions;
using EvsaLix.Application;

namespace Fenreria.BeamGage
{
    using Fenreria.Shared;

    public class InstallSetup
    {
        readonly private IApplicationInfo _applicationInfo;
        public InstallSetup(IApplicationInfo applicationInfo)
        {
            _applicationInfo = applicationInfo;

            // Graceful creation of directory path assuming all the sub directories don't already exist
            string directory = string.Empty;

            // DirectoryInfo.Create builds any missing parent folders and does nothing when the
            // folder already exists, so running this again on an existing tree does not fail.
            directory = _applicationInfo.DataFileInfo.DefaultDirectory;
            DirectoryInfo dir = new DirectoryInfo(directory);
            dir.Create();

            directory = _applicationInfo.SetupFileInfo.DefaultDirectory;
            dir = new DirectoryInfo(directory);
            dir.Create();

            // A null or empty result means no custom-calculations folder is configured, so none is
            // created.
            var customCalcs = _applicationInfo.GetCustomCalculationsDirectory();
            if (!string.IsNullOrEmpty(customCalcs))
            {
                dir = new DirectoryInfo(customCalcs);
                dir.Create();
            }

            CopyFiles();
        }

        /// <summary>
        /// copy setup files from Setups subdirectory to the setup files directory
        /// </summary>
        private void CopyFiles()
        {
            string path; //where this exe is running from
            try
            {
                // GetEntryAssembly can return null when there is no managed entry point; the
                // resulting NullReferenceException makes the method skip copying entirely.
                path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Setups";
            }
            catch(System.NullReferenceException){ return; }
            DirectoryInfo dir = new DirectoryInfo(path);

            string destinationDir = _applicationInfo.SetupFileInfo.DefaultDirectory;
            if (!dir.Exists) return;

            string [] files = Directory.GetFiles(path,"*.*Setup");
            foreach (string sourcefile in files)
			{
				string destinationFile = Path.Combine(destinationDir, Path.GetFileName(sourcefile));
                // Copying over a read-only file fails, so the attribute is cleared first; existing
                // copies are always overwritten, and each copied file is then marked read-only
                // again.
                if (File.Exists(destinationFile)) new FileInfo(destinationFile).Attributes = FileAttributes.Normal;
                File.Copy(sourcefile, destinationFile, true);
                new FileInfo(destinationFile).Attributes = FileAttributes.ReadOnly;
			}
        }
    }
}
