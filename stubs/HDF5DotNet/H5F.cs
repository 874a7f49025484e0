// Stand-in for HDF5DotNet's H5F (files), handing on to libhdf5's H5Fcreate, H5Fopen and H5Fclose.
namespace HDF5DotNet
{
    public static class H5F
    {
        public enum CreateMode : uint { TRUNCATE = 2, EXCLUSIVE = 4 }

        public enum OpenMode : uint { READ_ONLY = 0, READ_WRITE = 1 }

        public static H5FileId create(string filename, CreateMode mode) => create(filename, mode, null, null);

        public static H5FileId create(string filename, CreateMode mode, H5PropertyListId accessPropertyList) => create(filename, mode, null, accessPropertyList);

        public static H5FileId create(string filename, CreateMode mode, H5PropertyListId creationPropertyList, H5PropertyListId accessPropertyList)
        {
            return new H5FileId(Native.Check(Native.H5Fcreate(Native.FileName(filename), (uint)mode, Native.P(creationPropertyList), Native.P(accessPropertyList)), "H5Fcreate", filename));
        }

        public static H5FileId open(string filename, OpenMode mode) => open(filename, mode, null);

        public static H5FileId open(string filename, OpenMode mode, H5PropertyListId accessPropertyList)
        {
            return new H5FileId(Native.Check(Native.H5Fopen(Native.FileName(filename), (uint)mode, Native.P(accessPropertyList)), "H5Fopen", filename));
        }

        public static void close(H5FileId fileId) => Native.Check(Native.H5Fclose(fileId.Id), "H5Fclose");
    }
}
