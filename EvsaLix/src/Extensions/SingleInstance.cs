using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// One running copy of a program: the first to Lock holds an exclusive lock on a file of the program's name (in the
    /// common application data when global, else in the user's) until it is disposed. Unlike a mutex, the lock is the
    /// process's, not the thread's: it may be released from whichever thread ends the program; and under Mono, whose
    /// named mutexes only their own process sees, another process finds it held.
    /// </summary>
    public sealed class SingleInstanceApplication : IDisposable
    {
        private readonly string _path;
        private FileStream _file;

        public SingleInstanceApplication(string name, bool global)
        {
            var folder = global ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData;
            _path = Path.Combine(Environment.GetFolderPath(folder), name + ".lock");
        }

        public bool Lock()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            FileStream file = null;
            try
            {
                // Windows refuses a second open of the file; Mono refuses a second process its byte lock.
                file = new FileStream(_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                file.Lock(0, 1);
                _file = file;
                return true;
            }
            catch (IOException)
            {
                file?.Dispose();
                return false;
            }
        }

        public void Dispose()
        {
            _file?.Dispose();
            _file = null;
        }
    }

    public static class ProcessExtensions
    {
        /// <summary>
        /// Brings the process's main window to the front (on Windows).
        /// </summary>
        public static void BringToFront(this Process process)
        {
            var window = process.MainWindowHandle;
            if (window != IntPtr.Zero && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                ShowWindow(window, 9);
                SetForegroundWindow(window);
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr window, int command);
    }
}
