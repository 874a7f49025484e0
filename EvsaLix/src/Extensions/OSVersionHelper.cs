using System;

namespace EvsaLix.Extensions
{
    /// <summary>The operating system's name and version, as the main program logs them at its start.</summary>
    public static class OSVersionHelper
    {
        public static string GetOSVersionString()
        {
            return Environment.OSVersion.VersionString;
        }
    }
}
