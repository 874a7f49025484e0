using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Fenreria.Interfaces;

namespace Fenreria.Shared
{
    /// <summary>
    /// Gives native and unsafe code (camera drivers, the processors' loops) a fixed pointer to a raw
    /// frame's buffer: the buffer stays pinned from the first GetMemoryPointer until UnmapAll, which
    /// the data server's provider calls when it replaces its frames or shuts down.
    /// </summary>
    public static class MemoryMap
    {
        private static readonly Dictionary<int[], GCHandle> PinnedBuffers = new Dictionary<int[], GCHandle>();

        /// <summary>
        /// The access is the view access of the Win32 file mapping the callers name; a pinned buffer
        /// is read and written alike, and a frame asked for twice gives the same pointer.
        /// </summary>
        public static IntPtr GetMemoryPointer(IRawFrame rawFrame, FileMapAccessType access)
        {
            var data = rawFrame.Data;
            lock (PinnedBuffers)
            {
                if (!PinnedBuffers.TryGetValue(data, out var handle))
                {
                    handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                    PinnedBuffers.Add(data, handle);
                }

                return handle.AddrOfPinnedObject();
            }
        }

        /// <summary>
        /// The size of the frame's buffer in bytes.
        /// </summary>
        public static int Sizeof(IRawFrame rawFrame)
        {
            return rawFrame.Data.Length * sizeof(int);
        }

        /// <summary>
        /// Releases every buffer pinned in this process; pointers given out before are no longer valid.
        /// </summary>
        public static void UnmapAll()
        {
            lock (PinnedBuffers)
            {
                foreach (var handle in PinnedBuffers.Values)
                {
                    handle.Free();
                }

                PinnedBuffers.Clear();
            }
        }
    }
}
