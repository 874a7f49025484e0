using System;

namespace EvsaLix
{
    /// <summary>
    /// The machine's folders that programs keep their files in (the second program's log under the common
    /// program data).
    /// </summary>
    public static class WellKnownWindowsDirectories
    {
        public static FilePath ProgramData => (FilePath)Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public static FilePath CombineWithFilePath(this FilePath folder, FilePath file) =>
            (FilePath)System.IO.Path.Combine((string)folder, ((string)file).Replace('\\', System.IO.Path.DirectorySeparatorChar));
    }
}
