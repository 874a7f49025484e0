// Stand-in for HDF5DotNet's H5S (dataspaces): the simple dataspaces that 090 makes and closes.
namespace HDF5DotNet
{
    public static class H5S
    {
        /// <summary> A dataspace of the given dimensions, fixed in size. </summary>
        public static H5DataSpaceId create_simple(int rank, long[] dims)
        {
            return new H5DataSpaceId(Native.Check(Native.H5Screate_simple(rank, dims, null), "H5Screate_simple"));
        }

        public static void close(H5DataSpaceId spaceId) => Native.Check(Native.H5Sclose(spaceId.Id), "H5Sclose");
    }
}
