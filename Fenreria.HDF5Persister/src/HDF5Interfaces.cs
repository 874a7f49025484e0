/*
 * Declares, as interfaces, the HDF5 calls made through HDF5DotNet, one interface per API group:
 * datatypes (IH5TAPI), datasets (IH5DAPI), files (IH5FAPI), attributes (IH5AAPI) and groups
 * (IH5GAPI). Method names and parameters follow the matching HDF5DotNet classes. Ids pass between
 * the groups: a file id from IH5FAPI is the location for groups and datasets, and datatype and
 * dataspace ids are handed to dataset and attribute creation. In HDF5, an id that an open, create
 * or copy returns stays held until the close of the same group releases it.
 */
using System;
using HDF5DotNet;

namespace Fenreria.HDF5Persister
{
    /// <summary>
    /// One member for each API group declared below; each name is the prefix of the interface it
    /// matches, so H5D pairs with IH5DAPI.
    /// </summary>
    public enum HDF5Interfaces
    {
        H5D,
        H5F,
        H5G,
        H5A,
        H5T
    }

    /// <summary>
    /// Datatype calls. In the generic members, Type is the type parameter, not System.Type, even
    /// though System is imported.
    /// </summary>
    public interface IH5TAPI
    {
        /// <summary>
        /// Releases an id returned by copy, create, enumCreate, vlenCreate, getNativeType,
        /// getMemberType or open; each such id stays held until it is closed.
        /// </summary>
        void close(H5DataTypeId typeId);
        /// <summary>
        /// Stores a transient datatype under a name at the location, so that open can later find it
        /// by that name; the longer overload adds link, creation and access property lists.
        /// </summary>
        void commit(H5LocId location, string dataTypeName, H5DataTypeId typeId);
        void commit(H5LocId location, string dataTypeName, H5DataTypeId typeId, H5PropertyListId linkCreationPropertyList, H5PropertyListId dataTypeCreationPropertyList, H5PropertyListId dataTypeAccessPropertyList);
        H5DataTypeId copy(H5DataSetId dataSetId);
        H5DataTypeId copy(H5DataTypeId typeId);
        /// <summary>
        /// Overloads taking H5T.H5Type start from a predefined HDF5 type instead of an id; copying
        /// one gives a type that can be changed, for example with setSize or setOrder.
        /// </summary>
        H5DataTypeId copy(H5T.H5Type stdType);
        /// <summary>
        /// Creates a datatype of the given class with the size in bytes; for a compound type the
        /// members are then added with insert.
        /// </summary>
        H5DataTypeId create(H5T.CreateClass createClass, int size);
        H5DataTypeId enumCreate(H5DataTypeId parentId);
        H5DataTypeId enumCreate(H5T.H5Type h5Type);
        /// <summary>
        /// The value is passed by reference and must have the integer size of the enum's parent
        /// type.
        /// </summary>
        void enumInsert<Type>(H5DataTypeId typeId, string name, ref Type value);
        string enumNameOf<Type>(H5DataTypeId typeId, ref Type value);
        void enumValueOf<Type>(H5DataTypeId typeId, string enumName, out Type value);
        H5T.H5TClass getClass(H5DataTypeId typeId);
        H5T.H5TClass getClass(H5T.H5Type h5Type);
        H5FloatingBitFields getFields(H5DataTypeId typeId);
        H5T.H5TClass getMemberClass(H5DataTypeId typeId, int memberNumber);
        int getMemberIndex(H5DataTypeId typeId, string fieldName);
        string getMemberName(H5DataTypeId typeId, int fieldIndex);
        int getMemberOffset(H5DataTypeId typeId, int memberNumber);
        H5DataTypeId getMemberType(H5DataTypeId typeId, int fieldIndex);
        void getMemberValue<Type>(H5DataTypeId typeId, int memberNumber, out Type value);
        /// <summary>
        /// Maps a stored type to a matching in-memory type; the direction decides which native type
        /// HDF5 picks when several fit.
        /// </summary>
        H5DataTypeId getNativeType(H5DataTypeId typeId, H5T.Direction direction);
        H5DataTypeId getNativeType(H5T.H5Type h5Type, H5T.Direction direction);
        int getNMembers(H5DataTypeId typeId);
        H5T.Norm getNorm(H5DataTypeId typeId);
        int getOffset(H5DataTypeId typeId);
        int getPrecision(H5DataTypeId typeId);
        H5T.Sign getSign(H5DataTypeId typeId);
        H5T.Sign getSign(H5T.H5Type h5Type);
        int getSize(H5DataTypeId typeId);
        int getSize(H5T.H5Type h5Type);
        /// <summary>
        /// Adds a compound member at a byte offset within the record; the offset plus the member's
        /// size must fit inside the size given to create.
        /// </summary>
        void insert(H5DataTypeId compoundDataType, string fieldName, int offset, H5DataTypeId fieldId);
        void insert(H5DataTypeId compoundDataType, string fieldName, int offset, H5T.H5Type fieldId);
        /// <summary>
        /// True when the string type has variable length, as setVariableSize makes it.
        /// </summary>
        bool isVariableString(H5DataTypeId typeId);
        H5DataTypeId open(H5FileOrGroupId groupOrFileId, string datatypeName);
        H5DataTypeId open(H5FileOrGroupId groupOrFileId, string datatypeName, H5PropertyListId accessPropertyList);
        void setOrder(H5DataTypeId typeId, H5T.Order order);
        void setSize(H5DataTypeId typeId, int size);
        void setVariableSize(H5DataTypeId typeId);
        /// <summary>
        /// Builds a variable-length sequence type whose elements are of the base type.
        /// </summary>
        H5DataTypeId vlenCreate(H5DataTypeId baseId);
        H5DataTypeId vlenCreate(H5T.H5Type h5Type);
    }

    /// <summary>
    /// Dataset calls. Read and write take a memory type describing the buffer, and HDF5 converts
    /// between it and the stored type.
    /// </summary>
    public interface IH5DAPI
    {
        void close(H5DataSetId id);
        /// <summary>
        /// Creates a dataset of the given type under a file or group; its shape comes from the
        /// dataspace id.
        /// </summary>
        H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5DataTypeId dataTypeId, H5DataSpaceId dataspaceId);
        H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5T.H5Type dataType, H5DataSpaceId dataspaceId);
        H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5DataTypeId dataType, H5DataSpaceId dataspaceId, H5PropertyListId linkCreationPropertyList, H5PropertyListId dataSetCreationPropertyList, H5PropertyListId dataSetAccessPropertyList);
        H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5T.H5Type dataType, H5DataSpaceId dataspaceId, H5PropertyListId linkCreationPropertyList, H5PropertyListId dataSetCreationPropertyList, H5PropertyListId dataSetAccessPropertyList);
        H5DataSpaceId getSpace(H5DataSetId dataSetId);
        long getStorageSize(H5DataSetId dataSetId);
        H5DataTypeId getType(H5DataSetId dataSetId);
        H5DataSetId open(H5FileOrGroupId groupOrFileId, string dataSetName);
        H5DataSetId open(H5FileOrGroupId groupOrFileId, string dataSetName, H5PropertyListId dataSetAccessPropertyList);
        /// <summary>
        /// Fills the H5Array with the whole dataset; the longer overload narrows the transfer with
        /// memory and file dataspaces and a transfer property list.
        /// </summary>
        void read<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5Array<Type> data);
        void read<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, H5Array<Type> data);
        /// <summary>
        /// Reads into a single variable through a reference, for datasets that hold one element.
        /// </summary>
        void readScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, ref Type data);
        void readScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, ref Type data);
        /// <summary>
        /// Frees the memory HDF5 allocated while reading variable-length data into the array; the
        /// type, space and buffer are those of that read.
        /// </summary>
        void vlenReclaim<Type>(H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId plistId, H5Array<Type> data);
        void write<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5Array<Type> data);
        void write<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, H5Array<Type> data);
        void writeScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, ref Type data);
        void writeScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, ref Type data);
    }

    /// <summary>
    /// File calls; the returned H5FileId serves as the location for the group, dataset and datatype
    /// calls.
    /// </summary>
    public interface IH5FAPI
    {
        void close(H5FileId id);
        /// <summary>
        /// The create mode decides what happens when a file of that name already exists.
        /// </summary>
        H5FileId create(string filename, H5F.CreateMode mode);
        H5FileId create(string filename, H5F.CreateMode mode, H5PropertyListId accessPropertyList);
        H5FileId create(string filename, H5F.CreateMode mode, H5PropertyListId creationPropertyList, H5PropertyListId accessPropertyList);
        /// <summary>
        /// The open mode selects read-only or read-write access.
        /// </summary>
        H5FileId open(string filename, H5F.OpenMode mode);
        H5FileId open(string filename, H5F.OpenMode mode, H5PropertyListId propertyListId);
    }

    /// <summary>
    /// Attribute calls on any object that carries attributes: a dataset, a group or a named
    /// datatype.
    /// </summary>
    public interface IH5AAPI
    {
        void close(H5AttributeId id);
        H5AttributeId create(H5ObjectWithAttributes objectId, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId);
        H5AttributeId create(H5ObjectWithAttributes objectId, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId creationPropertyListId);
        H5AttributeId create(H5ObjectWithAttributes objectId, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId creationPropertyListId, H5PropertyListId accessPropertyListId);
        /// <summary>
        /// The ByName forms reach the target through a path relative to the given object, so the
        /// target itself need not be open.
        /// </summary>
        H5AttributeId createByName(H5ObjectWithAttributes @object, string objectName, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId);
        H5AttributeId createByName(H5ObjectWithAttributes @object, string objectName, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId attributeCreationProperties, H5PropertyListId attributePermissionsProperties, H5PropertyListId linkAccessProperties);
        void Delete(H5ObjectWithAttributes objectId, string attributeName);
        void DeleteByName(H5ObjectWithAttributes objectId, string objectName, string attributeName);
        void DeleteByName(H5ObjectWithAttributes objectId, string objectName, string attributeName, H5PropertyListId linkAccessPropertyListId);
        H5AttributeInfo getInfo(H5AttributeId id);
        string getName(H5AttributeId attributeId);
        /// <summary>
        /// Position counts from zero in the chosen index and iteration order.
        /// </summary>
        string getNameByIndex(H5ObjectWithAttributes objectId, string objName, H5IndexType indexType, H5IterationOrder iterationOrder, UInt64 position);
        string getNameByIndex(H5ObjectWithAttributes objectId, string objName, H5IndexType indexType, H5IterationOrder iterationOrder, UInt64 position, H5PropertyListId propertyList);
        int getNumberOfAttributes(H5ObjectWithAttributes objectId);
        H5DataSpaceId getSpace(H5AttributeId attributeId);
        H5DataTypeId getType(H5AttributeId attributeId);
        /// <summary>
        /// Calls the delegate once for each attribute; position is updated so an interrupted
        /// iteration can resume from where it stopped.
        /// </summary>
        H5IterationResult iterate(H5ObjectWithAttributes objectId, H5IndexType indexType, H5IterationOrder iterationOrder, ref Int64 position, H5AIterateCallback iterateDelegate, object opData);
        H5IterationResult iterate(H5ObjectWithAttributes objectId, H5IndexType indexType, H5IterationOrder iterationOrder, ref Int64 position, H5AIterateCallback iterateDelegate, object opData, H5PropertyListId linkAccessPropertyListId);
        H5AttributeId open(H5ObjectWithAttributes objectWithAttributes, string attributeName);
        H5AttributeId open(H5ObjectWithAttributes objectWithAttributes, string attributeName, H5PropertyListId propertyList);
        H5AttributeId openByIndex(H5ObjectWithAttributes dataSetOrGroupOrDataTypeId, string objectName, H5IndexType indexType, H5IterationOrder traversalOrder, UInt64 position);
        H5AttributeId openByIndex(H5ObjectWithAttributes dataSetOrGroupOrDataTypeId, string objectName, H5IndexType indexType, H5IterationOrder traversalOrder, UInt64 position, H5PropertyListId attributeAccessPropertyList);
        H5AttributeId openByIndex(H5ObjectWithAttributes dataSetOrGroupOrDataTypeId, string objectName, H5IndexType indexType, H5IterationOrder traversalOrder, UInt64 position, H5PropertyListId attributeAccessPropertyList, H5PropertyListId linkAccessPropertyList);
        H5AttributeId openByName(H5ObjectWithAttributes objectId, string objectName, string attributeName);
        H5AttributeId openByName(H5ObjectWithAttributes objectId, string objectName, string attributeName, H5PropertyListId attributeAccessPropertyListId, H5PropertyListId linkAccessPropertyListId);
        H5AttributeId openIndex(H5ObjectWithAttributes objectId, uint index);
        H5AttributeId openName(H5ObjectWithAttributes objectId, string name);
        /// <summary>
        /// Reads the attribute's whole value into the buffer; unlike dataset reads, no dataspace
        /// selection is offered.
        /// </summary>
        void read<Type>(H5AttributeId attributeId, H5DataTypeId memTypeId, H5Array<Type> buffer);
        void write<Type>(H5AttributeId attributeId, H5DataTypeId memTypeId, H5Array<Type> buffer);
    }

    /// <summary>
    /// Group calls; a group id can in turn be the location for further groups and datasets.
    /// </summary>
    public interface IH5GAPI
    {
        void close(H5GroupId groupId);
        H5GroupId create(H5LocId groupOrFileId, string groupName);
        H5GroupId create(H5LocId groupOrFileId, string groupName, H5PropertyListId linkCreation, H5PropertyListId groupCreation, H5PropertyListId groupAccess);
        H5GInfo getInfo(H5GroupId groupId);
        H5GInfo getInfoByName(H5GroupId fileOrGroup);
        H5GInfo getInfoByName(H5FileOrGroupId fileOrGroup, string groupName);
        H5GInfo getInfoByName(H5FileOrGroupId fileOrGroup, string groupName, H5PropertyListId linkAccessPropertyList);
        Int64 getNumObjects(H5GroupId groupId);
        /// <summary>
        /// followLink decides whether a symbolic link is reported as itself or resolved to its
        /// target.
        /// </summary>
        ObjectInfo getObjectInfo(H5LocId groupOrFileId, string name, bool followLink);
        string getObjectNameByIndex(H5GroupId groupId, UInt64 objectIndex);
        /// <summary>
        /// startIndex, passed by reference, gives where to begin and afterwards holds where
        /// iteration stopped.
        /// </summary>
        int iterate(H5LocId loc, string name, H5GIterateCallback func, object parameters, ref int startIndex);
        H5GroupId open(H5LocId groupOrFileId, string groupName);
        H5GroupId open(H5LocId groupOrFileId, string groupName, H5PropertyListId groupAccessPropertyListId);
    }
}
