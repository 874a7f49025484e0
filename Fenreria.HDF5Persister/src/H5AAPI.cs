/*
 * Exposes HDF5DotNet's static H5A attribute functions as instance methods behind IH5AAPI, so code
 * that holds the interface can be given another implementation. Every method passes its arguments
 * through unchanged and returns the library's result. None keeps state, locks or catches, so any
 * exception from the library reaches the caller. A typical sequence is create or open to get an
 * H5AttributeId, then getType, getSpace, read or write with that id, then close.
 */
using HDF5DotNet;
using System;

namespace Fenreria.HDF5Persister
{
	public class H5AAPI : IH5AAPI
	{
		/// <summary>
		/// Takes an id from create, createByName or one of the open methods here. HDF5 expects each
		/// such id to be closed once, after its last use; ids returned by getSpace and getType are
		/// separate handles and are not released by this call.
		/// </summary>
		public void close(H5AttributeId id)
		{
			H5A.close(id);
		}

		/// <summary>
		/// Attaches a new attribute named attributeName directly to objectId, with element type
		/// typeId and shape spaceId. The shorter overloads pass fewer property lists, and the
		/// library decides what the omitted ones are.
		/// </summary>
		public H5AttributeId create(H5ObjectWithAttributes objectId, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId)
		{
			return H5A.create(objectId, attributeName, typeId, spaceId);
		}

		public H5AttributeId create(H5ObjectWithAttributes objectId, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId creationPropertyListId)
		{
			return H5A.create(objectId, attributeName, typeId, spaceId, creationPropertyListId);
		}

		public H5AttributeId create(H5ObjectWithAttributes objectId, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId creationPropertyListId, H5PropertyListId accessPropertyListId)
		{
			return H5A.create(objectId, attributeName, typeId, spaceId, creationPropertyListId, accessPropertyListId);
		}

		public H5AttributeId createByName(H5ObjectWithAttributes @object, string objectName, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId)
		{
			return H5A.createByName(@object, objectName, attributeName, typeId, spaceId);
		}

		public H5AttributeId createByName(H5ObjectWithAttributes @object, string objectName, string attributeName, H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId attributeCreationProperties,	 H5PropertyListId attributePermissionsProperties, H5PropertyListId linkAccessProperties)
		{
			return H5A.createByName(@object, objectName, attributeName, typeId, spaceId, attributeCreationProperties, attributePermissionsProperties, linkAccessProperties);
		}

		public void Delete(H5ObjectWithAttributes objectId, string attributeName)
		{
			H5A.Delete(objectId, attributeName);
		}

		/// <summary>
		/// Removes the attribute from the object named by objectName under objectId, not from
		/// objectId itself as Delete does.
		/// </summary>
		public void DeleteByName(H5ObjectWithAttributes objectId, string objectName, string attributeName)
		{
			H5A.DeleteByName(objectId, objectName, attributeName);
		}

		public void DeleteByName(H5ObjectWithAttributes objectId, string objectName, string attributeName, H5PropertyListId linkAccessPropertyListId)
		{
			H5A.DeleteByName(objectId, objectName, attributeName, linkAccessPropertyListId);
		}

		public H5AttributeInfo getInfo(H5AttributeId id)
		{
			return H5A.getInfo(id);
		}

		public string getName(H5AttributeId attributeId)
		{
			return H5A.getName(attributeId);
		}

		/// <summary>
		/// position counts from zero along indexType in iterationOrder; for example, position 0
		/// with increasing order names the first attribute in that index.
		/// </summary>
		public string getNameByIndex(H5ObjectWithAttributes objectId, string objName, H5IndexType indexType, H5IterationOrder iterationOrder, ulong position)
		{
			return H5A.getNameByIndex(objectId, objName, indexType, iterationOrder, position);
		}

		public string getNameByIndex(H5ObjectWithAttributes objectId, string objName, H5IndexType indexType, H5IterationOrder iterationOrder, ulong position, H5PropertyListId propertyList)
		{
			return H5A.getNameByIndex(objectId, objName, indexType, iterationOrder, position, propertyList);
		}

		/// <summary>
		/// For attributes addressed by position, valid values run from 0 to this count minus one;
		/// on an object with no attributes there is no valid position.
		/// </summary>
		public int getNumberOfAttributes(H5ObjectWithAttributes objectId)
		{
			return H5A.getNumberOfAttributes(objectId);
		}

		/// <summary>
		/// Returns a new dataspace handle describing the attribute's shape, which sets how many
		/// elements read and write move.
		/// </summary>
		public H5DataSpaceId getSpace(H5AttributeId attributeId)
		{
			return H5A.getSpace(attributeId);
		}

	   

		public H5DataTypeId getType(H5AttributeId attributeId)
		{
			return H5A.getType(attributeId);
		}

		/// <summary>
		/// position is read as the starting index and, as in HDF5, updated to where iteration
		/// stopped, so a later call can resume from there. The callback's return value decides
		/// whether iteration goes on, and opData is handed to each callback call.
		/// </summary>
		public H5IterationResult iterate(H5ObjectWithAttributes objectId, H5IndexType indexType, H5IterationOrder iterationOrder, ref long position, H5AIterateCallback iterateDelegate, object opData)
		{
			return H5A.iterate(objectId, indexType, iterationOrder, ref position, iterateDelegate, opData);
		}

		public H5IterationResult iterate(H5ObjectWithAttributes objectId, H5IndexType indexType, H5IterationOrder iterationOrder, ref long position, H5AIterateCallback iterateDelegate, object opData, H5PropertyListId linkAccessPropertyListId)
		{
			return H5A.iterate(objectId, indexType, iterationOrder, ref position, iterateDelegate, opData, linkAccessPropertyListId);
		}

		/// <summary>
		/// Finds the attribute by name on objectWithAttributes itself; openByName reaches it
		/// through a path first.
		/// </summary>
		public H5AttributeId open(H5ObjectWithAttributes objectWithAttributes, string attributeName)
		{
			return H5A.open(objectWithAttributes, attributeName);
		}

		public H5AttributeId open(H5ObjectWithAttributes objectWithAttributes, string attributeName, H5PropertyListId propertyList)
		{
			return H5A.open(objectWithAttributes, attributeName, propertyList);
		}

		/// <summary>
		/// Opens the attribute at position within indexType and traversalOrder on the object at
		/// path objectName, so the same position can select different attributes depending on the
		/// index and order chosen.
		/// </summary>
		public H5AttributeId openByIndex(H5ObjectWithAttributes dataSetOrGroupOrDataTypeId, string objectName, H5IndexType indexType, H5IterationOrder traversalOrder, ulong position)
		{
			return H5A.openByIndex(dataSetOrGroupOrDataTypeId, objectName, indexType, traversalOrder, position);
		}

		public H5AttributeId openByIndex(H5ObjectWithAttributes dataSetOrGroupOrDataTypeId, string objectName, H5IndexType indexType, H5IterationOrder traversalOrder, ulong position, H5PropertyListId attributeAccessPropertyList)
		{
			return H5A.openByIndex(dataSetOrGroupOrDataTypeId, objectName, indexType, traversalOrder, position, attributeAccessPropertyList);
		}

		public H5AttributeId openByIndex(H5ObjectWithAttributes dataSetOrGroupOrDataTypeId, string objectName, H5IndexType indexType, H5IterationOrder traversalOrder, ulong position, H5PropertyListId attributeAccessPropertyList, H5PropertyListId linkAccessPropertyList)
		{
			return H5A.openByIndex(dataSetOrGroupOrDataTypeId, objectName, indexType, traversalOrder, position, attributeAccessPropertyList, linkAccessPropertyList);
		}

		public H5AttributeId openByName(H5ObjectWithAttributes objectId, string objectName, string attributeName)
		{
			return H5A.openByName(objectId, objectName, attributeName);
		}

		public H5AttributeId openByName(H5ObjectWithAttributes objectId, string objectName, string attributeName, H5PropertyListId attributeAccessPropertyListId, H5PropertyListId linkAccessPropertyListId)
		{
			return H5A.openByName(objectId, objectName, attributeName, attributeAccessPropertyListId, linkAccessPropertyListId);
		}

		/// <summary>
		/// Selects by a plain uint position among the object's attributes, with no choice of index
		/// type or order as openByIndex offers.
		/// </summary>
		public H5AttributeId openIndex(H5ObjectWithAttributes objectId, uint index)
		{
			return H5A.openIndex(objectId, index);
		}

		public H5AttributeId openName(H5ObjectWithAttributes objectId, string name)
		{
			return H5A.openName(objectId, name);
		}

		/// <summary>
		/// memTypeId describes the in-memory element layout and the library converts from the
		/// stored type into it. buffer must have room for every element of the attribute's
		/// dataspace.
		/// </summary>
		public void read<Type>(H5AttributeId attributeId, H5DataTypeId memTypeId, H5Array<Type> buffer)
		{
			H5A.read(attributeId, memTypeId, buffer);
		}

		/// <summary>
		/// Writes the whole attribute from buffer; memTypeId describes buffer's layout and the
		/// library converts it to the attribute's stored type.
		/// </summary>
		public void write<Type>(H5AttributeId attributeId, H5DataTypeId memTypeId, H5Array<Type> buffer)
		{
			H5A.write(attributeId, memTypeId, buffer);
		}
	}
}
