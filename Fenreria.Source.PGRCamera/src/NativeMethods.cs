using System;
using System.Runtime.InteropServices;

namespace Fenreria.Source.PGRCamera
{
    /// <summary>
    /// Win32 entry points used by the camera source to find vendor driver DLLs.
    /// </summary>
    public static class NativeMethods
    {
        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", SetLastError = true)]
        private static extern bool Kernel32SetDllDirectory(string lpPathName);

        /// <summary>
        /// Returns false on failure; Marshal.GetLastWin32Error then gives the cause. Where Kernel32
        /// isn't there (Mono), the calling assembly's dllmap names the libraries, and there is no
        /// search path to set.
        /// </summary>
        internal static bool SetDllDirectory(string lpPathName)
        {
            return Environment.OSVersion.Platform != PlatformID.Win32NT || Kernel32SetDllDirectory(lpPathName);
        }
    }
}
