using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HDF5DotNet;

namespace EvsaLix.Configuration.HDF5
{
    /// <summary>
    /// One value of a state as one dataset. Numbers, booleans and one-dimensional arrays of numbers
    /// are HDF5 numbers, strings are HDF5 text; any other value is the text dataset of the bytes
    /// that the serializer makes of it. The "Type" attribute holds the type's name and "Assembly"
    /// that name with its assembly's, so a reader finds the type again.
    /// </summary>
    internal static class HDF5Values
    {
        private const string TypeAttribute = "Type";
        private const string AssemblyAttribute = "Assembly";

        private static readonly Dictionary<Type, H5T.H5Type> Numbers = new Dictionary<Type, H5T.H5Type>
        {
            { typeof(bool), H5T.H5Type.NATIVE_HBOOL },
            { typeof(sbyte), H5T.H5Type.NATIVE_SCHAR },
            { typeof(byte), H5T.H5Type.NATIVE_UCHAR },
            { typeof(short), H5T.H5Type.NATIVE_SHORT },
            { typeof(ushort), H5T.H5Type.NATIVE_USHORT },
            { typeof(int), H5T.H5Type.NATIVE_INT },
            { typeof(uint), H5T.H5Type.NATIVE_UINT },
            { typeof(long), H5T.H5Type.NATIVE_LLONG },
            { typeof(ulong), H5T.H5Type.NATIVE_ULLONG },
            { typeof(float), H5T.H5Type.NATIVE_FLOAT },
            { typeof(double), H5T.H5Type.NATIVE_DOUBLE },
        };

        private static readonly Dictionary<string, Type> NumbersByName = Numbers.Keys.ToDictionary(t => t.FullName);

        public static void Write(H5FileOrGroupId group, string name, object value, IHDF5Serializer serializer)
        {
            var type = value.GetType();
            var elementType = type.IsArray && type.GetArrayRank() == 1 ? type.GetElementType() : type;
            if (Numbers.TryGetValue(elementType, out var h5Type))
            {
                var values = value as Array;
                if (values == null)
                {
                    values = Array.CreateInstance(type, 1);
                    values.SetValue(value, 0);
                }
                var bytes = new byte[Buffer.ByteLength(values)];
                Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
                WriteDataSet(group, name, H5T.copy(h5Type), values.Length, bytes, type);
            }
            else
            {
                var bytes = value is string text ? Encoding.UTF8.GetBytes(text) : serializer.Serialize(value);
                var textType = H5T.copy(H5T.H5Type.C_S1);
                // A text type holds one character at least: an empty text is stored as one NUL.
                H5T.setSize(textType, Math.Max(bytes.Length, 1));
                WriteDataSet(group, name, textType, 1, bytes.Length == 0 ? new byte[1] : bytes, type);
            }
        }

        private static void WriteDataSet(H5FileOrGroupId group, string name, H5DataTypeId dataType, long length, byte[] bytes, Type type)
        {
            var space = H5S.create_simple(1, new[] { length });
            try
            {
                var dataSet = H5D.create(group, name, dataType, space);
                try
                {
                    if (length > 0)
                    {
                        H5D.write(dataSet, dataType, new H5Array<byte>(bytes));
                    }
                    WriteText(dataSet, TypeAttribute, type.FullName);
                    WriteText(dataSet, AssemblyAttribute, type.FullName + ", " + type.Assembly.GetName().Name);
                }
                finally
                {
                    H5D.close(dataSet);
                }
            }
            finally
            {
                H5S.close(space);
                H5T.close(dataType);
            }
        }

        private static void WriteText(H5DataSetId dataSet, string name, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            var textType = H5T.copy(H5T.H5Type.C_S1);
            var space = H5S.create_simple(1, new long[] { 1 });
            try
            {
                H5T.setSize(textType, bytes.Length);
                var attribute = H5A.create(dataSet, name, textType, space);
                try
                {
                    H5A.write(attribute, textType, new H5Array<byte>(bytes));
                }
                finally
                {
                    H5A.close(attribute);
                }
            }
            finally
            {
                H5S.close(space);
                H5T.close(textType);
            }
        }

        /// <summary>
        /// The value of the dataset, or null when the serializer cannot read its type back.
        /// </summary>
        public static object Read(H5FileOrGroupId group, string name, IHDF5Serializer serializer)
        {
            var dataSet = H5D.open(group, name);
            try
            {
                var typeName = ReadText(dataSet, TypeAttribute);
                var assemblyName = ReadText(dataSet, AssemblyAttribute);
                if (assemblyName.StartsWith(typeName + ",", StringComparison.Ordinal))
                {
                    assemblyName = assemblyName.Substring(typeName.Length + 1).Trim();
                }
                var bytes = new byte[H5D.getStorageSize(dataSet)];
                var isArray = typeName.EndsWith("[]", StringComparison.Ordinal);
                if (NumbersByName.TryGetValue(isArray ? typeName.Substring(0, typeName.Length - 2) : typeName, out var elementType))
                {
                    var values = Array.CreateInstance(elementType, bytes.Length / Buffer.ByteLength(Array.CreateInstance(elementType, 1)));
                    ReadDataSet(dataSet, H5T.copy(Numbers[elementType]), bytes);
                    Buffer.BlockCopy(bytes, 0, values, 0, bytes.Length);
                    return isArray ? values : values.GetValue(0);
                }
                var textType = H5T.copy(H5T.H5Type.C_S1);
                H5T.setSize(textType, Math.Max(bytes.Length, 1));
                ReadDataSet(dataSet, textType, bytes);
                if (typeName == typeof(string).FullName)
                {
                    return Encoding.UTF8.GetString(bytes).TrimEnd('\0');
                }
                return serializer.Deserialize(assemblyName, typeName, bytes);
            }
            finally
            {
                H5D.close(dataSet);
            }
        }

        private static void ReadDataSet(H5DataSetId dataSet, H5DataTypeId dataType, byte[] bytes)
        {
            try
            {
                if (bytes.Length > 0)
                {
                    H5D.read(dataSet, dataType, new H5Array<byte>(bytes));
                }
            }
            finally
            {
                H5T.close(dataType);
            }
        }

        private static string ReadText(H5DataSetId dataSet, string name)
        {
            var attribute = H5A.open(dataSet, name);
            try
            {
                var bytes = new byte[H5A.getInfo(attribute).dataSize];
                var textType = H5A.getType(attribute);
                try
                {
                    H5A.read(attribute, textType, new H5Array<byte>(bytes));
                }
                finally
                {
                    H5T.close(textType);
                }
                return Encoding.UTF8.GetString(bytes).TrimEnd('\0');
            }
            finally
            {
                H5A.close(attribute);
            }
        }
    }
}
