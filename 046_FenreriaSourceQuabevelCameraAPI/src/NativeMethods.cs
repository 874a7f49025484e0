using System.Runtime.InteropServices;

namespace Fenreria.Source.QuabevelCamera.API
{
    public static class NativeMethods
    {
        /// <summary>
        /// SetLastError lets callers read Marshal.GetLastWin32Error when this returns false.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetDllDirectory(string lpPathName);
    }
}
