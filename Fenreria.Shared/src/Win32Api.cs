/*
 * Declares two plain value structs; one pairs a file handle with its memory-map handle.
 */
using System;

namespace Fenreria.Shared
{
    public struct MemMap
    {
        public IntPtr fileHandle;
        public IntPtr memMapHandle;
    }


    /// <summary>
    /// Mirrors the Win32 SYSTEM_INFO field order; with default sequential layout, reordering fields
    /// breaks native marshalling.
    /// </summary>
    public struct SYSTEM_INFO
    {
        public uint dwOemId;
        public uint dwPageSize;
        public UIntPtr lpMinimumApplicationAddress;
        public UIntPtr lpMaximumApplicationAddress;
        public UIntPtr dwActiveProcessorMask;
        public uint dwNumberOfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public uint dwProcessorLevel;
        public uint dwProcessorRevision;
    }
}
