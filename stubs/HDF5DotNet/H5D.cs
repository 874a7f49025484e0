// Stand-in for HDF5DotNet's H5D (datasets), handing on to libhdf5's H5D calls. A null dataspace
// stands for the whole dataset (H5S_ALL), a null property list for the default.
namespace HDF5DotNet
{
    public static class H5D
    {
        public static H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5DataTypeId dataTypeId, H5DataSpaceId dataspaceId)
            => create(groupOrFileId, dataSetName, dataTypeId.Id, dataspaceId, null, null, null);

        public static H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5T.H5Type dataType, H5DataSpaceId dataspaceId)
            => create(groupOrFileId, dataSetName, Native.TypeId(dataType), dataspaceId, null, null, null);

        public static H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5DataTypeId dataType, H5DataSpaceId dataspaceId, H5PropertyListId linkCreationPropertyList, H5PropertyListId dataSetCreationPropertyList, H5PropertyListId dataSetAccessPropertyList)
            => create(groupOrFileId, dataSetName, dataType.Id, dataspaceId, linkCreationPropertyList, dataSetCreationPropertyList, dataSetAccessPropertyList);

        public static H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5T.H5Type dataType, H5DataSpaceId dataspaceId, H5PropertyListId linkCreationPropertyList, H5PropertyListId dataSetCreationPropertyList, H5PropertyListId dataSetAccessPropertyList)
            => create(groupOrFileId, dataSetName, Native.TypeId(dataType), dataspaceId, linkCreationPropertyList, dataSetCreationPropertyList, dataSetAccessPropertyList);

        private static H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, long dataType, H5DataSpaceId dataspaceId, H5PropertyListId linkCreation, H5PropertyListId dataSetCreation, H5PropertyListId dataSetAccess)
        {
            return new H5DataSetId(Native.Check(Native.H5Dcreate2(groupOrFileId.Id, dataSetName, dataType, dataspaceId.Id, Native.P(linkCreation), Native.P(dataSetCreation), Native.P(dataSetAccess)), "H5Dcreate2", dataSetName));
        }

        public static H5DataSetId open(H5FileOrGroupId groupOrFileId, string dataSetName) => open(groupOrFileId, dataSetName, null);

        public static H5DataSetId open(H5FileOrGroupId groupOrFileId, string dataSetName, H5PropertyListId dataSetAccessPropertyList)
        {
            return new H5DataSetId(Native.Check(Native.H5Dopen2(groupOrFileId.Id, dataSetName, Native.P(dataSetAccessPropertyList)), "H5Dopen2", dataSetName));
        }

        public static void close(H5DataSetId dataSetId) => Native.Check(Native.H5Dclose(dataSetId.Id), "H5Dclose");

        public static H5DataSpaceId getSpace(H5DataSetId dataSetId) => new H5DataSpaceId(Native.Check(Native.H5Dget_space(dataSetId.Id), "H5Dget_space"));

        public static H5DataTypeId getType(H5DataSetId dataSetId) => new H5DataTypeId(Native.Check(Native.H5Dget_type(dataSetId.Id), "H5Dget_type"));

        /// <summary> The bytes that the dataset's data takes in the file. </summary>
        public static long getStorageSize(H5DataSetId dataSetId) => (long)Native.H5Dget_storage_size(dataSetId.Id);

        public static void read<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5Array<Type> data) => read(dataSetId, memTypeId, null, null, null, data);

        public static void read<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, H5Array<Type> data)
        {
            Native.Check(Native.Pin(data.Data, buffer => Native.H5Dread(dataSetId.Id, memTypeId.Id, S(memSpaceId), S(fileSpaceId), Native.P(xferPropListId), buffer)), "H5Dread");
        }

        public static void readScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, ref Type data) => readScalar(dataSetId, memTypeId, null, null, null, ref data);

        public static void readScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, ref Type data)
        {
            Native.Check(Native.Pin(ref data, buffer => Native.H5Dread(dataSetId.Id, memTypeId.Id, S(memSpaceId), S(fileSpaceId), Native.P(xferPropListId), buffer)), "H5Dread");
        }

        public static void write<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5Array<Type> data) => write(dataSetId, memTypeId, null, null, null, data);

        public static void write<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, H5Array<Type> data)
        {
            Native.Check(Native.Pin(data.Data, buffer => Native.H5Dwrite(dataSetId.Id, memTypeId.Id, S(memSpaceId), S(fileSpaceId), Native.P(xferPropListId), buffer)), "H5Dwrite");
        }

        public static void writeScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, ref Type data) => writeScalar(dataSetId, memTypeId, null, null, null, ref data);

        public static void writeScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, ref Type data)
        {
            Native.Check(Native.Pin(ref data, buffer => Native.H5Dwrite(dataSetId.Id, memTypeId.Id, S(memSpaceId), S(fileSpaceId), Native.P(xferPropListId), buffer)), "H5Dwrite");
        }

        /// <summary> Frees what libhdf5 allocated for variable-length elements that a read put into data. </summary>
        public static void vlenReclaim<Type>(H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId plistId, H5Array<Type> data)
        {
            Native.Check(Native.Pin(data.Data, buffer => Native.H5Dvlen_reclaim(typeId.Id, spaceId.Id, Native.P(plistId), buffer)), "H5Dvlen_reclaim");
        }

        private static long S(H5DataSpaceId space) => space?.Id ?? 0;
    }
}
