using System;

namespace Fenreria.Shared
{
    /// <summary>
    /// Values match the Win32 FILE_MAP_* flags passed to MapViewOfFile.
    /// </summary>
    public enum FileMapAccessType : uint
    {
        Copy = 0x01,
        Write = 0x02,
        Read = 0x04,
        /// <summary>
        /// 0x1f sets bits beyond Copy, Write and Read together.
        /// </summary>
        AllAccess = 0x1f,
        // The names that 033's processors read frames with.
        FILE_MAP_READ = Read,
        FileMapRead = Read,
        // The name that the simulated beam's generator (029) writes frames through.
        Map = AllAccess,
    }

    internal enum AccessBits : uint
    {
        SECTION_MAP_WRITE = (0x0002u),
        SECTION_MAP_READ = (0x0004u),
        SECTION_MAP_READWRITE = (SECTION_MAP_WRITE | SECTION_MAP_READ),
    }

    /// <summary>
    /// Values match Win32 PAGE_* and SEC_* flags for CreateFileMapping; one page value may be
    /// combined with SEC values.
    /// </summary>
    [Flags]
    public enum MapProtection : int
    {
        PageNone = 0,
        PageReadOnly = 0x02,
        PageReadWrite = 0x04,
        PageWriteCopy = 0x08,
        SecImage = 0x1000000, // Image section
        SecReserve = 0x4000000,  // Reserve without allocating pagefile storage
        SecCommit = 0x8000000,   // Commit pages; The default
        SecNoCache = 0x10000000,  // Cache disabled
    }
}
