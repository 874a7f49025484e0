// Stand-in for HDF5DotNet's id types: each wraps one libhdf5 id (hid_t, 64-bit in libhdf5 1.10).
// The classes say what a call takes: a file or group is a location, datasets and named types carry
// attributes too.
namespace HDF5DotNet
{
    public abstract class H5Id
    {
        internal readonly long Id;

        internal H5Id(long id) { Id = id; }

        public override string ToString() => GetType().Name + "(" + Id + ")";
    }

    public abstract class H5ObjectWithAttributes : H5Id
    {
        internal H5ObjectWithAttributes(long id) : base(id) { }
    }

    public abstract class H5LocId : H5ObjectWithAttributes
    {
        internal H5LocId(long id) : base(id) { }
    }

    public abstract class H5FileOrGroupId : H5LocId
    {
        internal H5FileOrGroupId(long id) : base(id) { }
    }

    public sealed class H5FileId : H5FileOrGroupId
    {
        internal H5FileId(long id) : base(id) { }
    }

    public sealed class H5GroupId : H5FileOrGroupId
    {
        internal H5GroupId(long id) : base(id) { }
    }

    public sealed class H5DataSetId : H5ObjectWithAttributes
    {
        internal H5DataSetId(long id) : base(id) { }
    }

    public sealed class H5DataTypeId : H5ObjectWithAttributes
    {
        internal H5DataTypeId(long id) : base(id) { }
    }

    public sealed class H5DataSpaceId : H5Id
    {
        internal H5DataSpaceId(long id) : base(id) { }
    }

    public sealed class H5AttributeId : H5Id
    {
        internal H5AttributeId(long id) : base(id) { }
    }

    /// <summary> Callers pass null for the library's default property list. </summary>
    public sealed class H5PropertyListId : H5Id
    {
        internal H5PropertyListId(long id) : base(id) { }
    }
}
