using System.Runtime.InteropServices;

namespace Fenreria.Source.SPCamera
{
    /// <summary>
    /// Win32 imports used to steer native DLL loading.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets a failure be read back through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError=true)]
        internal static extern bool SetDllDirectory(string lpPathName);
    }
}
