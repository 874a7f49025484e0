using System;

namespace Fenreria.Logger.UI
{
    /// <summary>
    /// The file names that the logging tab's file set bar hands the logger for each kind of log, apart
    /// from its controls: a typed name from its drive on, a browsed file without its extensions.
    /// </summary>
    public static class LogFileNames
    {
        /// <summary>
        /// Starts the name one character before the last colon, so a drive letter such as
        /// "C:\data\run1" is kept whole and anything before it is dropped; with no colon the full
        /// string is used.
        /// </summary>
        public static string FromDrive(string file)
        {
            var start = file.LastIndexOf(":", StringComparison.Ordinal) - 1;
            if (start < 0)
                start = 0;
            return file.Substring(start, file.Length - start);
        }

        /// <summary>
        /// Strips up to two extensions found after the last backslash, so "run1.dat.gz" becomes
        /// "run1"; a dot within a folder name is left alone. The logger gets the name without any
        /// extension.
        /// </summary>
        public static string WithoutExtensions(string fullName)
        {
            var backslash = fullName.LastIndexOf(@"\", StringComparison.Ordinal);
            var dotS = fullName.LastIndexOf(".", StringComparison.Ordinal);
            if (dotS > backslash)
            {
                fullName = fullName.Substring(0, dotS);
                dotS = fullName.LastIndexOf(".", StringComparison.Ordinal);
                if (dotS > backslash)
                    fullName = fullName.Substring(0, dotS);
            }
            return fullName;
        }
    }
}
