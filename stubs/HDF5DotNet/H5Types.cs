// Stand-in for HDF5DotNet's buffers, enums, infos, callbacks and exceptions, as 090 uses them.
using System;

namespace HDF5DotNet
{
    /// <summary> The elements that a read fills or a write takes; pinned for each call. </summary>
    public class H5Array<Type>
    {
        internal readonly Array Data;

        public H5Array(Type[] data) { Data = data; }
    }

    public enum H5IndexType { UNKNOWN = -1, NAME = 0, CRT_ORDER = 1 }

    public enum H5IterationOrder { UNKNOWN = -1, INCREASING = 0, DECREASING = 1, NATIVE = 2 }

    /// <summary> What an iteration ended with: a callback's positive value stops it early. </summary>
    public enum H5IterationResult { FAILURE = -1, SUCCESS = 0, SHORT_CIRCUIT = 1 }

    /// <summary> Object types of H5G.getObjectInfo, as libhdf5 numbers them (H5G_obj_t). </summary>
    public enum H5GType { UNKNOWN = -1, GROUP = 0, DATASET = 1, TYPE = 2, LINK = 3, UDLINK = 4 }

    public class ObjectInfo
    {
        public readonly H5GType objectType;

        internal ObjectInfo(H5GType objectType) { this.objectType = objectType; }
    }

    public class H5GInfo
    {
        public readonly int storageType;
        public readonly long nLinks;
        public readonly long maxCreationIndex;
        public readonly bool isMounted;

        internal H5GInfo(Native.GInfo info)
        {
            storageType = info.StorageType;
            nLinks = (long)info.NLinks;
            maxCreationIndex = info.MaxCorder;
            isMounted = info.Mounted != 0;
        }
    }

    /// <summary> An attribute's info; H5A.getInfo gives it as H5AttributeInfo. </summary>
    public class H5AInfo
    {
        public readonly bool creationOrderValid;
        public readonly uint creationOrder;
        public readonly int characterSet;
        public readonly long dataSize;

        internal H5AInfo(Native.AInfo info)
        {
            creationOrderValid = info.CorderValid != 0;
            creationOrder = info.Corder;
            characterSet = info.Cset;
            dataSize = (long)info.DataSize;
        }
    }

    public class H5AttributeInfo : H5AInfo
    {
        internal H5AttributeInfo(Native.AInfo info) : base(info) { }
    }

    /// <summary> Bit positions and sizes of a floating-point type's fields. </summary>
    public class H5FloatingBitFields
    {
        public readonly int signBitPosition;
        public readonly int exponentBitPosition;
        public readonly int nExponentBits;
        public readonly int mantissaBitPosition;
        public readonly int nMantissaBits;

        internal H5FloatingBitFields(int signBitPosition, int exponentBitPosition, int nExponentBits, int mantissaBitPosition, int nMantissaBits)
        {
            this.signBitPosition = signBitPosition;
            this.exponentBitPosition = exponentBitPosition;
            this.nExponentBits = nExponentBits;
            this.mantissaBitPosition = mantissaBitPosition;
            this.nMantissaBits = nMantissaBits;
        }
    }

    /// <summary> Called for each member of a group; a non-zero result stops the iteration. </summary>
    public delegate int H5GIterateCallback(H5GroupId groupId, string objectName, object param);

    /// <summary> Called for each attribute of an object; anything but SUCCESS stops the iteration. </summary>
    public delegate H5IterationResult H5AIterateCallback(H5ObjectWithAttributes objectId, string attributeName, H5AttributeInfo info, object param);

    /// <summary> A libhdf5 call failed. </summary>
    public class HDFException : Exception
    {
        public HDFException(string message) : base(message) { }
    }

    /// <summary> H5G.open found no such group. </summary>
    public class H5GopenException : HDFException
    {
        public H5GopenException(string message) : base(message) { }
    }
}
