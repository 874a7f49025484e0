using System.Runtime.InteropServices;

namespace Fenreria.Source.PGRCamera
{
    /// <summary>
    /// Win32 entry points used by the camera source to find vendor driver DLLs.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Returns false on failure; Marshal.GetLastWin32Error then gives the cause.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetDllDirectory(string lpPathName);
    }
}
