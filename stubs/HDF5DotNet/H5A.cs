// Stand-in for HDF5DotNet's H5A (attributes), handing on to libhdf5's H5A calls; openIndex, openName
// and getNumberOfAttributes use libhdf5's H5Aopen_idx, H5Aopen_name and H5Aget_num_attrs.
using System;
using System.Runtime.ExceptionServices;

namespace HDF5DotNet
{
    public static class H5A
    {
        private static H5AttributeId Id(long id, string call, string name) => new H5AttributeId(Native.Check(id, call, name));

        public static H5AttributeId create(H5ObjectWithAttributes objectId, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId)
            => create(objectId, attributeName, typeId, spaceId, null, null);

        public static H5AttributeId create(H5ObjectWithAttributes objectId, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId creationPropertyListId)
            => create(objectId, attributeName, typeId, spaceId, creationPropertyListId, null);

        public static H5AttributeId create(H5ObjectWithAttributes objectId, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId creationPropertyListId, H5PropertyListId accessPropertyListId)
        {
            return Id(Native.H5Acreate2(objectId.Id, attributeName, typeId.Id, spaceId.Id, Native.P(creationPropertyListId), Native.P(accessPropertyListId)), "H5Acreate2", attributeName);
        }

        public static H5AttributeId createByName(H5ObjectWithAttributes @object, string objectName, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId)
            => createByName(@object, objectName, attributeName, typeId, spaceId, null, null, null);

        public static H5AttributeId createByName(H5ObjectWithAttributes @object, string objectName, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId attributeCreationProperties, H5PropertyListId attributePermissionsProperties, H5PropertyListId linkAccessProperties)
        {
            return Id(Native.H5Acreate_by_name(@object.Id, objectName, attributeName, typeId.Id, spaceId.Id, Native.P(attributeCreationProperties), Native.P(attributePermissionsProperties), Native.P(linkAccessProperties)), "H5Acreate_by_name", attributeName);
        }

        public static void close(H5AttributeId id) => Native.Check(Native.H5Aclose(id.Id), "H5Aclose");

        public static void Delete(H5ObjectWithAttributes objectId, string attributeName) => Native.Check(Native.H5Adelete(objectId.Id, attributeName), "H5Adelete", attributeName);

        public static void DeleteByName(H5ObjectWithAttributes objectId, string objectName, string attributeName) => DeleteByName(objectId, objectName, attributeName, null);

        public static void DeleteByName(H5ObjectWithAttributes objectId, string objectName, string attributeName, H5PropertyListId linkAccessPropertyListId)
        {
            Native.Check(Native.H5Adelete_by_name(objectId.Id, objectName, attributeName, Native.P(linkAccessPropertyListId)), "H5Adelete_by_name", attributeName);
        }

        public static H5AttributeInfo getInfo(H5AttributeId id)
        {
            Native.Check(Native.H5Aget_info(id.Id, out Native.AInfo info), "H5Aget_info");
            return new H5AttributeInfo(info);
        }

        public static string getName(H5AttributeId attributeId) => Native.Name((buffer, size) => Native.H5Aget_name(attributeId.Id, size, buffer), "H5Aget_name");

        public static string getNameByIndex(H5ObjectWithAttributes objectId, string objName, H5IndexType indexType, H5IterationOrder iterationOrder, ulong position)
            => getNameByIndex(objectId, objName, indexType, iterationOrder, position, null);

        public static string getNameByIndex(H5ObjectWithAttributes objectId, string objName, H5IndexType indexType, H5IterationOrder iterationOrder, ulong position, H5PropertyListId propertyList)
        {
            return Native.Name((buffer, size) => Native.H5Aget_name_by_idx(objectId.Id, objName, indexType, iterationOrder, position, buffer, size, Native.P(propertyList)), "H5Aget_name_by_idx");
        }

        public static int getNumberOfAttributes(H5ObjectWithAttributes objectId) => Native.Check(Native.H5Aget_num_attrs(objectId.Id), "H5Aget_num_attrs");

        public static H5DataSpaceId getSpace(H5AttributeId attributeId) => new H5DataSpaceId(Native.Check(Native.H5Aget_space(attributeId.Id), "H5Aget_space"));

        public static H5DataTypeId getType(H5AttributeId attributeId) => new H5DataTypeId(Native.Check(Native.H5Aget_type(attributeId.Id), "H5Aget_type"));

        public static H5IterationResult iterate(H5ObjectWithAttributes objectId, H5IndexType indexType, H5IterationOrder iterationOrder, ref long position, H5AIterateCallback iterateDelegate, object opData)
        {
            return Iterate(objectId, iterateDelegate, opData, ref position, (Native.AIterate op, ref long n) => Native.H5Aiterate2(objectId.Id, indexType, iterationOrder, ref n, op, IntPtr.Zero));
        }

        public static H5IterationResult iterate(H5ObjectWithAttributes objectId, H5IndexType indexType, H5IterationOrder iterationOrder, ref long position, H5AIterateCallback iterateDelegate, object opData, H5PropertyListId linkAccessPropertyListId)
        {
            return Iterate(objectId, iterateDelegate, opData, ref position, (Native.AIterate op, ref long n) => Native.H5Aiterate_by_name(objectId.Id, ".", indexType, iterationOrder, ref n, op, IntPtr.Zero, Native.P(linkAccessPropertyListId)));
        }

        private delegate int IterateCall(Native.AIterate op, ref long position);

        /// <summary>
        /// Calls the callback for each attribute from position on; position is left after the last
        /// visited. An exception in a callback stops the walk and is thrown on.
        /// </summary>
        private static H5IterationResult Iterate(H5ObjectWithAttributes objectId, H5AIterateCallback callback, object opData, ref long position, IterateCall call)
        {
            Exception failure = null;
            Native.AIterate op = (long location, IntPtr name, ref Native.AInfo info, IntPtr data) =>
            {
                try { return (int)callback(objectId, Native.Text(name), new H5AttributeInfo(info), opData); }
                catch (Exception e) { failure = e; return -1; }
            };
            int result = call(op, ref position);
            GC.KeepAlive(op);
            if (failure != null) { ExceptionDispatchInfo.Capture(failure).Throw(); }
            return (H5IterationResult)Native.Check(result, "H5Aiterate2");
        }

        public static H5AttributeId open(H5ObjectWithAttributes objectWithAttributes, string attributeName) => open(objectWithAttributes, attributeName, null);

        public static H5AttributeId open(H5ObjectWithAttributes objectWithAttributes, string attributeName, H5PropertyListId propertyList)
        {
            return Id(Native.H5Aopen(objectWithAttributes.Id, attributeName, Native.P(propertyList)), "H5Aopen", attributeName);
        }

        public static H5AttributeId openByIndex(H5ObjectWithAttributes dataSetOrGroupOrDataTypeId, string objectName, H5IndexType indexType, H5IterationOrder traversalOrder, ulong position)
            => openByIndex(dataSetOrGroupOrDataTypeId, objectName, indexType, traversalOrder, position, null, null);

        public static H5AttributeId openByIndex(H5ObjectWithAttributes dataSetOrGroupOrDataTypeId, string objectName, H5IndexType indexType, H5IterationOrder traversalOrder, ulong position, H5PropertyListId attributeAccessPropertyList)
            => openByIndex(dataSetOrGroupOrDataTypeId, objectName, indexType, traversalOrder, position, attributeAccessPropertyList, null);

        public static H5AttributeId openByIndex(H5ObjectWithAttributes dataSetOrGroupOrDataTypeId, string objectName, H5IndexType indexType, H5IterationOrder traversalOrder, ulong position, H5PropertyListId attributeAccessPropertyList, H5PropertyListId linkAccessPropertyList)
        {
            return Id(Native.H5Aopen_by_idx(dataSetOrGroupOrDataTypeId.Id, objectName, indexType, traversalOrder, position, Native.P(attributeAccessPropertyList), Native.P(linkAccessPropertyList)), "H5Aopen_by_idx", objectName);
        }

        public static H5AttributeId openByName(H5ObjectWithAttributes objectId, string objectName, string attributeName) => openByName(objectId, objectName, attributeName, null, null);

        public static H5AttributeId openByName(H5ObjectWithAttributes objectId, string objectName, string attributeName, H5PropertyListId attributeAccessPropertyListId, H5PropertyListId linkAccessPropertyListId)
        {
            return Id(Native.H5Aopen_by_name(objectId.Id, objectName, attributeName, Native.P(attributeAccessPropertyListId), Native.P(linkAccessPropertyListId)), "H5Aopen_by_name", attributeName);
        }

        /// <summary> The attribute at that place, in the order libhdf5 keeps them. </summary>
        public static H5AttributeId openIndex(H5ObjectWithAttributes objectId, uint index) => Id(Native.H5Aopen_idx(objectId.Id, index), "H5Aopen_idx", index.ToString());

        public static H5AttributeId openName(H5ObjectWithAttributes objectId, string name) => Id(Native.H5Aopen_name(objectId.Id, name), "H5Aopen_name", name);

        public static void read<Type>(H5AttributeId attributeId, H5DataTypeId memTypeId, H5Array<Type> buffer)
        {
            Native.Check(Native.Pin(buffer.Data, data => Native.H5Aread(attributeId.Id, memTypeId.Id, data)), "H5Aread");
        }

        public static void write<Type>(H5AttributeId attributeId, H5DataTypeId memTypeId, H5Array<Type> buffer)
        {
            Native.Check(Native.Pin(buffer.Data, data => Native.H5Awrite(attributeId.Id, memTypeId.Id, data)), "H5Awrite");
        }
    }
}
