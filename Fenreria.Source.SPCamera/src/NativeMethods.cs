using System;
using System.Runtime.InteropServices;

namespace Fenreria.Source.SPCamera
{
    /// <summary>
    /// Win32 imports used to steer native DLL loading.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Adds the folder to those that Windows searches for SPAPIDLL.dll. Elsewhere (Mono) there is
        /// no kernel32 and no such search path: the assembly's dllmap finds the library, and this
        /// does nothing, as 039's NativeMethods does.
        /// </summary>
        internal static bool SetDllDirectory(string lpPathName)
        {
            return Environment.OSVersion.Platform != PlatformID.Win32NT || SetDllDirectoryW(lpPathName);
        }

        /// <summary>
        /// SetLastError lets a failure be read back through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", SetLastError=true)]
        private static extern bool SetDllDirectoryW(string lpPathName);
    }
}
