// Stand-in for HDF5DotNet's H5T (datatypes), handing on to libhdf5's H5T calls. H5Type names
// libhdf5's predefined types (H5T_NATIVE_INT …), read from the library when used.
using System;

namespace HDF5DotNet
{
    public static class H5T
    {
        public enum H5Type { C_S1, NATIVE_SCHAR, NATIVE_UCHAR, NATIVE_SHORT, NATIVE_USHORT, NATIVE_INT, NATIVE_UINT, NATIVE_LONG, NATIVE_ULONG, NATIVE_LLONG, NATIVE_ULLONG, NATIVE_FLOAT, NATIVE_DOUBLE, NATIVE_HBOOL }

        public enum H5TClass { NO_CLASS = -1, INTEGER = 0, FLOAT = 1, TIME = 2, STRING = 3, BITFIELD = 4, OPAQUE = 5, COMPOUND = 6, REFERENCE = 7, ENUM = 8, VLEN = 9, ARRAY = 10 }

        /// <summary> The classes that H5T.create makes. </summary>
        public enum CreateClass { STRING = 3, OPAQUE = 5, COMPOUND = 6, ENUM = 8 }

        public enum Direction { DEFAULT = 0, ASCEND = 1, DESCEND = 2 }

        public enum Norm { ERROR = -1, IMPLIED = 0, MSBSET = 1, NONE = 2 }

        public enum Sign { ERROR = -1, UNSIGNED = 0, TWOS_COMPLEMENT = 1 }

        public enum Order { ERROR = -1, LE = 0, BE = 1, VAX = 2, MIXED = 3, NONE = 4 }

        private static H5DataTypeId Id(long id, string call, string name = null) => new H5DataTypeId(Native.Check(id, call, name));

        public static void close(H5DataTypeId typeId) => Native.Check(Native.H5Tclose(typeId.Id), "H5Tclose");

        public static void commit(H5LocId location, string dataTypeName, H5DataTypeId typeId) => commit(location, dataTypeName, typeId, null, null, null);

        public static void commit(H5LocId location, string dataTypeName, H5DataTypeId typeId, H5PropertyListId linkCreationPropertyList, H5PropertyListId dataTypeCreationPropertyList, H5PropertyListId dataTypeAccessPropertyList)
        {
            Native.Check(Native.H5Tcommit2(location.Id, dataTypeName, typeId.Id, Native.P(linkCreationPropertyList), Native.P(dataTypeCreationPropertyList), Native.P(dataTypeAccessPropertyList)), "H5Tcommit2", dataTypeName);
        }

        /// <summary> A modifiable copy of the dataset's type. </summary>
        public static H5DataTypeId copy(H5DataSetId dataSetId) => Id(Native.H5Tcopy(dataSetId.Id), "H5Tcopy");

        public static H5DataTypeId copy(H5DataTypeId typeId) => Id(Native.H5Tcopy(typeId.Id), "H5Tcopy");

        public static H5DataTypeId copy(H5Type stdType) => Id(Native.H5Tcopy(Native.TypeId(stdType)), "H5Tcopy", stdType.ToString());

        public static H5DataTypeId create(CreateClass createClass, int size) => Id(Native.H5Tcreate(createClass, new IntPtr(size)), "H5Tcreate");

        public static H5DataTypeId enumCreate(H5DataTypeId parentId) => Id(Native.H5Tenum_create(parentId.Id), "H5Tenum_create");

        public static H5DataTypeId enumCreate(H5Type h5Type) => Id(Native.H5Tenum_create(Native.TypeId(h5Type)), "H5Tenum_create");

        public static void enumInsert<Type>(H5DataTypeId typeId, string name, ref Type value)
        {
            Native.Check(Native.Pin(ref value, v => Native.H5Tenum_insert(typeId.Id, name, v)), "H5Tenum_insert", name);
        }

        public static string enumNameOf<Type>(H5DataTypeId typeId, ref Type value)
        {
            // libhdf5 does not tell the length of the name: the buffer grows until the name fits.
            for (int size = 256; ; size *= 2)
            {
                byte[] name = new byte[size];
                if (Native.Pin(ref value, v => Native.H5Tenum_nameof(typeId.Id, v, name, new IntPtr(size))) >= 0)
                {
                    return System.Text.Encoding.UTF8.GetString(name, 0, Array.IndexOf(name, (byte)0));
                }
                if (size >= 65536) { throw new HDFException("H5Tenum_nameof failed"); }
            }
        }

        public static void enumValueOf<Type>(H5DataTypeId typeId, string enumName, out Type value)
        {
            value = default(Type);
            Native.Check(Native.Pin(ref value, v => Native.H5Tenum_valueof(typeId.Id, enumName, v)), "H5Tenum_valueof", enumName);
        }

        public static H5TClass getClass(H5DataTypeId typeId) => Class(Native.H5Tget_class(typeId.Id));

        public static H5TClass getClass(H5Type h5Type) => Class(Native.H5Tget_class(Native.TypeId(h5Type)));

        private static H5TClass Class(H5TClass typeClass) => (H5TClass)Native.Check((int)typeClass, "H5Tget_class");

        public static H5FloatingBitFields getFields(H5DataTypeId typeId)
        {
            Native.Check(Native.H5Tget_fields(typeId.Id, out IntPtr sign, out IntPtr exponent, out IntPtr exponentSize, out IntPtr mantissa, out IntPtr mantissaSize), "H5Tget_fields");
            return new H5FloatingBitFields(sign.ToInt32(), exponent.ToInt32(), exponentSize.ToInt32(), mantissa.ToInt32(), mantissaSize.ToInt32());
        }

        public static H5TClass getMemberClass(H5DataTypeId typeId, int memberNumber)
        {
            return (H5TClass)Native.Check((int)Native.H5Tget_member_class(typeId.Id, (uint)memberNumber), "H5Tget_member_class");
        }

        public static int getMemberIndex(H5DataTypeId typeId, string fieldName) => Native.Check(Native.H5Tget_member_index(typeId.Id, fieldName), "H5Tget_member_index", fieldName);

        public static string getMemberName(H5DataTypeId typeId, int fieldIndex)
        {
            IntPtr name = Native.H5Tget_member_name(typeId.Id, (uint)fieldIndex);
            if (name == IntPtr.Zero) { throw new HDFException("H5Tget_member_name failed"); }
            try { return Native.Text(name); }
            finally { Native.H5free_memory(name); }
        }

        /// <summary> The member's byte offset; libhdf5 gives 0 for a bad member too. </summary>
        public static int getMemberOffset(H5DataTypeId typeId, int memberNumber) => Native.H5Tget_member_offset(typeId.Id, (uint)memberNumber).ToInt32();

        public static H5DataTypeId getMemberType(H5DataTypeId typeId, int fieldIndex) => Id(Native.H5Tget_member_type(typeId.Id, (uint)fieldIndex), "H5Tget_member_type");

        public static void getMemberValue<Type>(H5DataTypeId typeId, int memberNumber, out Type value)
        {
            value = default(Type);
            Native.Check(Native.Pin(ref value, v => Native.H5Tget_member_value(typeId.Id, (uint)memberNumber, v)), "H5Tget_member_value");
        }

        public static H5DataTypeId getNativeType(H5DataTypeId typeId, Direction direction) => Id(Native.H5Tget_native_type(typeId.Id, direction), "H5Tget_native_type");

        public static H5DataTypeId getNativeType(H5Type h5Type, Direction direction) => Id(Native.H5Tget_native_type(Native.TypeId(h5Type), direction), "H5Tget_native_type");

        public static int getNMembers(H5DataTypeId typeId) => Native.Check(Native.H5Tget_nmembers(typeId.Id), "H5Tget_nmembers");

        public static Norm getNorm(H5DataTypeId typeId) => (Norm)Native.Check((int)Native.H5Tget_norm(typeId.Id), "H5Tget_norm");

        public static int getOffset(H5DataTypeId typeId) => Native.Check(Native.H5Tget_offset(typeId.Id), "H5Tget_offset");

        public static int getPrecision(H5DataTypeId typeId) => Positive(Native.H5Tget_precision(typeId.Id), "H5Tget_precision");

        public static Sign getSign(H5DataTypeId typeId) => (Sign)Native.Check((int)Native.H5Tget_sign(typeId.Id), "H5Tget_sign");

        public static Sign getSign(H5Type h5Type) => (Sign)Native.Check((int)Native.H5Tget_sign(Native.TypeId(h5Type)), "H5Tget_sign");

        public static int getSize(H5DataTypeId typeId) => Positive(Native.H5Tget_size(typeId.Id), "H5Tget_size");

        public static int getSize(H5Type h5Type) => Positive(Native.H5Tget_size(Native.TypeId(h5Type)), "H5Tget_size");

        // Sizes and precisions are never 0: libhdf5 gives 0 where it fails.
        private static int Positive(IntPtr value, string call) => value == IntPtr.Zero ? throw new HDFException(call + " failed") : (int)value.ToInt64();

        public static void insert(H5DataTypeId compoundDataType, string fieldName, int offset, H5DataTypeId fieldId)
        {
            Native.Check(Native.H5Tinsert(compoundDataType.Id, fieldName, new IntPtr(offset), fieldId.Id), "H5Tinsert", fieldName);
        }

        public static void insert(H5DataTypeId compoundDataType, string fieldName, int offset, H5Type h5Type)
        {
            Native.Check(Native.H5Tinsert(compoundDataType.Id, fieldName, new IntPtr(offset), Native.TypeId(h5Type)), "H5Tinsert", fieldName);
        }

        public static bool isVariableString(H5DataTypeId typeId) => Native.Check(Native.H5Tis_variable_str(typeId.Id), "H5Tis_variable_str") > 0;

        public static H5DataTypeId open(H5FileOrGroupId groupOrFileId, string datatypeName) => open(groupOrFileId, datatypeName, null);

        public static H5DataTypeId open(H5FileOrGroupId groupOrFileId, string datatypeName, H5PropertyListId accessPropertyList)
        {
            return Id(Native.H5Topen2(groupOrFileId.Id, datatypeName, Native.P(accessPropertyList)), "H5Topen2", datatypeName);
        }

        public static void setOrder(H5DataTypeId typeId, Order order) => Native.Check(Native.H5Tset_order(typeId.Id, order), "H5Tset_order");

        public static void setSize(H5DataTypeId typeId, int size) => Native.Check(Native.H5Tset_size(typeId.Id, new IntPtr(size)), "H5Tset_size");

        /// <summary> Makes a string type variable in length (H5T_VARIABLE). </summary>
        public static void setVariableSize(H5DataTypeId typeId) => Native.Check(Native.H5Tset_size(typeId.Id, new IntPtr(-1)), "H5Tset_size");

        public static H5DataTypeId vlenCreate(H5DataTypeId baseId) => Id(Native.H5Tvlen_create(baseId.Id), "H5Tvlen_create");

        public static H5DataTypeId vlenCreate(H5Type h5Type) => Id(Native.H5Tvlen_create(Native.TypeId(h5Type)), "H5Tvlen_create");
    }
}
