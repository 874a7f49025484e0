using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// One running copy of a program: the first to Lock holds a named mutex (machine-wide when global, else for the
    /// user's session) until it is disposed.
    /// </summary>
    public sealed class SingleInstanceApplication : IDisposable
    {
        private readonly Mutex _mutex;
        private bool _locked;

        public SingleInstanceApplication(string name, bool global)
        {
            _mutex = new Mutex(false, (global ? @"Global\" : @"Local\") + name);
        }

        public bool Lock()
        {
            try
            {
                _locked = _mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                _locked = true;
            }

            return _locked;
        }

        public void Dispose()
        {
            if (_locked)
            {
                _mutex.ReleaseMutex();
                _locked = false;
            }

            _mutex.Dispose();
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
