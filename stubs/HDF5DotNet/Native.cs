// Stand-in for HDF5DotNet, which no registry serves: the native layer beneath H5A, H5D, H5F, H5G,
// H5S and H5T. Every call hands on to Debian's libhdf5 (1.10: hid_t is 64-bit) through P/Invoke;
// HDF5DotNet.dll.config maps the library's name for Mono. Failures (negative results) become
// HDFException, so libhdf5's own printing of its error stack is turned off.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace HDF5DotNet
{
    internal static class Native
    {
        private const string Lib = "hdf5.dll";
        // The library that the dllmap names, opened once more to read the ids of the predefined types.
        private const string Soname = "libhdf5_serial.so.103";
        private static readonly IntPtr Library;

        static Native()
        {
            Check(H5open(), "H5open");
            H5Eset_auto2(0, IntPtr.Zero, IntPtr.Zero);
            Library = dlopen(Soname, 2 /* RTLD_NOW */);
        }

        /// <summary> The predefined types (H5T_NATIVE_INT …) are global ids that libhdf5 sets when it opens. </summary>
        internal static long TypeId(H5T.H5Type type)
        {
            IntPtr symbol = Library == IntPtr.Zero ? IntPtr.Zero : dlsym(Library, "H5T_" + type + "_g");
            if (symbol == IntPtr.Zero) { throw new HDFException("libhdf5 has no type " + type); }
            return Marshal.ReadInt64(symbol);
        }

        /// <summary>
        /// A file's name as managed IO takes it: under Mono's IO mapping (MONO_IOMAP, as the tests run) a backslash
        /// separates folders, so libhdf5 opens the file that File and Directory name.
        /// </summary>
        internal static string FileName(string name) => Environment.GetEnvironmentVariable("MONO_IOMAP") == null ? name : name.Replace('\\', '/');

        /// <summary> A null property list is the library's default (H5P_DEFAULT). </summary>
        internal static long P(H5PropertyListId propertyList) => propertyList?.Id ?? 0;

        internal static long Check(long result, string call, string name = null)
        {
            if (result < 0) { throw new HDFException(call + " failed" + (name == null ? "" : " for '" + name + "'")); }
            return result;
        }

        internal static int Check(int result, string call, string name = null) => (int)Check((long)result, call, name);

        /// <summary> Hands the library the address of the array's elements for the length of one call. </summary>
        internal static int Pin(Array data, Func<IntPtr, int> call)
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { return call(handle.AddrOfPinnedObject()); }
            finally { handle.Free(); }
        }

        internal static int Pin<T>(ref T value, Func<IntPtr, int> call)
        {
            T[] box = { value };
            int result = Pin(box, call);
            value = box[0];
            return result;
        }

        /// <summary> Calls a name getter twice: for the length, then into a buffer of that length. </summary>
        internal static string Name(Func<byte[], IntPtr, IntPtr> call, string what)
        {
            long length = Check(call(null, IntPtr.Zero).ToInt64(), what);
            byte[] buffer = new byte[length + 1];
            Check(call(buffer, new IntPtr(buffer.Length)).ToInt64(), what);
            return Encoding.UTF8.GetString(buffer, 0, (int)length);
        }

        internal static string Text(IntPtr text)
        {
            int length = 0;
            while (Marshal.ReadByte(text, length) != 0) { length++; }
            byte[] bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        [DllImport("libdl.so.2")] private static extern IntPtr dlopen(string file, int mode);
        [DllImport("libdl.so.2")] private static extern IntPtr dlsym(IntPtr handle, string name);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int GIterate(long group, IntPtr name, IntPtr data);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int AIterate(long location, IntPtr name, ref AInfo info, IntPtr data);

        [StructLayout(LayoutKind.Sequential)]
        internal struct AInfo { public byte CorderValid; public uint Corder; public int Cset; public ulong DataSize; }
        [StructLayout(LayoutKind.Sequential)]
        internal struct GInfo { public int StorageType; public ulong NLinks; public long MaxCorder; public byte Mounted; }
        [StructLayout(LayoutKind.Sequential)]
        internal struct GStat
        {
            public IntPtr FileNo0, FileNo1; public ulong ObjNo0, ObjNo1; public uint NLink; public int Type;
            public IntPtr MTime, LinkLen; public ulong OhdrSize, OhdrFree; public uint NMesgs, NChunks;
        }

        [DllImport(Lib)] internal static extern int H5open();
        [DllImport(Lib)] internal static extern int H5Eset_auto2(long stack, IntPtr func, IntPtr data);
        [DllImport(Lib)] internal static extern int H5free_memory(IntPtr memory);

        [DllImport(Lib)] internal static extern long H5Fcreate(string name, uint flags, long fcpl, long fapl);
        [DllImport(Lib)] internal static extern long H5Fopen(string name, uint flags, long fapl);
        [DllImport(Lib)] internal static extern int H5Fclose(long file);

        [DllImport(Lib)] internal static extern long H5Gcreate2(long loc, string name, long lcpl, long gcpl, long gapl);
        [DllImport(Lib)] internal static extern long H5Gopen2(long loc, string name, long gapl);
        [DllImport(Lib)] internal static extern int H5Gclose(long group);
        [DllImport(Lib)] internal static extern int H5Gget_info(long group, out GInfo info);
        [DllImport(Lib)] internal static extern int H5Gget_info_by_name(long loc, string name, out GInfo info, long lapl);
        [DllImport(Lib)] internal static extern int H5Gget_objinfo(long loc, string name, [MarshalAs(UnmanagedType.U1)] bool followLink, out GStat stat);
        [DllImport(Lib)] internal static extern int H5Giterate(long loc, string name, ref int index, GIterate op, IntPtr data);
        [DllImport(Lib)] internal static extern IntPtr H5Lget_name_by_idx(long loc, string group, H5IndexType indexType, H5IterationOrder order, ulong n, byte[] name, IntPtr size, long lapl);

        [DllImport(Lib)] internal static extern long H5Screate_simple(int rank, long[] dims, long[] maxDims);
        [DllImport(Lib)] internal static extern int H5Sclose(long space);

        [DllImport(Lib)] internal static extern long H5Dcreate2(long loc, string name, long type, long space, long lcpl, long dcpl, long dapl);
        [DllImport(Lib)] internal static extern long H5Dopen2(long loc, string name, long dapl);
        [DllImport(Lib)] internal static extern int H5Dclose(long dataSet);
        [DllImport(Lib)] internal static extern long H5Dget_space(long dataSet);
        [DllImport(Lib)] internal static extern ulong H5Dget_storage_size(long dataSet);
        [DllImport(Lib)] internal static extern long H5Dget_type(long dataSet);
        [DllImport(Lib)] internal static extern int H5Dread(long dataSet, long memType, long memSpace, long fileSpace, long xfer, IntPtr buffer);
        [DllImport(Lib)] internal static extern int H5Dwrite(long dataSet, long memType, long memSpace, long fileSpace, long xfer, IntPtr buffer);
        [DllImport(Lib)] internal static extern int H5Dvlen_reclaim(long type, long space, long plist, IntPtr buffer);

        [DllImport(Lib)] internal static extern int H5Tclose(long type);
        [DllImport(Lib)] internal static extern int H5Tcommit2(long loc, string name, long type, long lcpl, long tcpl, long tapl);
        [DllImport(Lib)] internal static extern long H5Tcopy(long typeOrDataSet);
        [DllImport(Lib)] internal static extern long H5Tcreate(H5T.CreateClass typeClass, IntPtr size);
        [DllImport(Lib)] internal static extern long H5Tenum_create(long baseType);
        [DllImport(Lib)] internal static extern int H5Tenum_insert(long type, string name, IntPtr value);
        [DllImport(Lib)] internal static extern int H5Tenum_nameof(long type, IntPtr value, byte[] name, IntPtr size);
        [DllImport(Lib)] internal static extern int H5Tenum_valueof(long type, string name, IntPtr value);
        [DllImport(Lib)] internal static extern H5T.H5TClass H5Tget_class(long type);
        [DllImport(Lib)] internal static extern int H5Tget_fields(long type, out IntPtr signPosition, out IntPtr exponentPosition, out IntPtr exponentSize, out IntPtr mantissaPosition, out IntPtr mantissaSize);
        [DllImport(Lib)] internal static extern H5T.H5TClass H5Tget_member_class(long type, uint member);
        [DllImport(Lib)] internal static extern int H5Tget_member_index(long type, string name);
        [DllImport(Lib)] internal static extern IntPtr H5Tget_member_name(long type, uint member);
        [DllImport(Lib)] internal static extern IntPtr H5Tget_member_offset(long type, uint member);
        [DllImport(Lib)] internal static extern long H5Tget_member_type(long type, uint member);
        [DllImport(Lib)] internal static extern int H5Tget_member_value(long type, uint member, IntPtr value);
        [DllImport(Lib)] internal static extern long H5Tget_native_type(long type, H5T.Direction direction);
        [DllImport(Lib)] internal static extern int H5Tget_nmembers(long type);
        [DllImport(Lib)] internal static extern H5T.Norm H5Tget_norm(long type);
        [DllImport(Lib)] internal static extern int H5Tget_offset(long type);
        [DllImport(Lib)] internal static extern IntPtr H5Tget_precision(long type);
        [DllImport(Lib)] internal static extern H5T.Sign H5Tget_sign(long type);
        [DllImport(Lib)] internal static extern IntPtr H5Tget_size(long type);
        [DllImport(Lib)] internal static extern int H5Tinsert(long type, string name, IntPtr offset, long member);
        [DllImport(Lib)] internal static extern int H5Tis_variable_str(long type);
        [DllImport(Lib)] internal static extern long H5Topen2(long loc, string name, long tapl);
        [DllImport(Lib)] internal static extern int H5Tset_order(long type, H5T.Order order);
        [DllImport(Lib)] internal static extern int H5Tset_size(long type, IntPtr size);
        [DllImport(Lib)] internal static extern long H5Tvlen_create(long baseType);

        [DllImport(Lib)] internal static extern int H5Aclose(long attribute);
        [DllImport(Lib)] internal static extern long H5Acreate2(long loc, string name, long type, long space, long acpl, long aapl);
        [DllImport(Lib)] internal static extern long H5Acreate_by_name(long loc, string objectName, string name, long type, long space, long acpl, long aapl, long lapl);
        [DllImport(Lib)] internal static extern int H5Adelete(long loc, string name);
        [DllImport(Lib)] internal static extern int H5Adelete_by_name(long loc, string objectName, string name, long lapl);
        [DllImport(Lib)] internal static extern int H5Aget_info(long attribute, out AInfo info);
        [DllImport(Lib)] internal static extern IntPtr H5Aget_name(long attribute, IntPtr size, byte[] name);
        [DllImport(Lib)] internal static extern IntPtr H5Aget_name_by_idx(long loc, string objectName, H5IndexType indexType, H5IterationOrder order, ulong n, byte[] name, IntPtr size, long lapl);
        [DllImport(Lib)] internal static extern int H5Aget_num_attrs(long loc);
        [DllImport(Lib)] internal static extern long H5Aget_space(long attribute);
        [DllImport(Lib)] internal static extern long H5Aget_type(long attribute);
        [DllImport(Lib)] internal static extern int H5Aiterate2(long loc, H5IndexType indexType, H5IterationOrder order, ref long n, AIterate op, IntPtr data);
        [DllImport(Lib)] internal static extern int H5Aiterate_by_name(long loc, string objectName, H5IndexType indexType, H5IterationOrder order, ref long n, AIterate op, IntPtr data, long lapl);
        [DllImport(Lib)] internal static extern long H5Aopen(long loc, string name, long aapl);
        [DllImport(Lib)] internal static extern long H5Aopen_by_idx(long loc, string objectName, H5IndexType indexType, H5IterationOrder order, ulong n, long aapl, long lapl);
        [DllImport(Lib)] internal static extern long H5Aopen_by_name(long loc, string objectName, string name, long aapl, long lapl);
        [DllImport(Lib)] internal static extern long H5Aopen_idx(long loc, uint index);
        [DllImport(Lib)] internal static extern long H5Aopen_name(long loc, string name);
        [DllImport(Lib)] internal static extern int H5Aread(long attribute, long memType, IntPtr buffer);
        [DllImport(Lib)] internal static extern int H5Awrite(long attribute, long memType, IntPtr buffer);
    }
}
