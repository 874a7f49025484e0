/*
 * Exposes HDF5DotNet's H5T datatype functions behind IH5TAPI, passing arguments through with no
 * state or catching. close and the H5Type overload of copy lock on the instance; the other methods
 * do not. Types are usually built in order: copy or create, then adjust with setSize, setOrder,
 * insert or enumInsert, then use them for datasets or commit them, and close the handle at the
 * end.
 */
using HDF5DotNet;
using System;

namespace Fenreria.HDF5Persister
{
	public class H5TAPI : IH5TAPI
	{
		/// <summary>
		/// Locks on the instance, so it is ordered only against copy(H5T.H5Type) on this same
		/// object.
		/// </summary>
		public void close(H5DataTypeId typeId)
		{
			lock (this)
			{
				H5T.close(typeId);
			}
		}

		/// <summary>
		/// Stores the type under dataTypeName at location so it can later be reopened by name
		/// through open.
		/// </summary>
		public void commit(H5LocId location, string dataTypeName, H5DataTypeId typeId)
		{
			H5T.commit(location, dataTypeName, typeId);
		}

		public void commit(H5LocId location, string dataTypeName, H5DataTypeId typeId, H5PropertyListId linkCreationPropertyList, H5PropertyListId dataTypeCreationPropertyList, H5PropertyListId dataTypeAccessPropertyList)
		{
			H5T.commit(location, dataTypeName, typeId, linkCreationPropertyList, dataTypeCreationPropertyList, dataTypeAccessPropertyList);
		}

		public H5DataTypeId copy(H5DataSetId dataSetId)
		{
			return H5T.copy(dataSetId);
		}

		public H5DataTypeId copy(H5DataTypeId typeId)
		{
			return H5T.copy(typeId);
		}

		/// <summary>
		/// Makes a modifiable handle from a predefined type; the handle needs close like any other.
		/// </summary>
		public H5DataTypeId copy(H5T.H5Type stdType)
		{
			lock (this)
			{
				return H5T.copy(stdType);
			}
		}

		/// <summary>
		/// size is in bytes; for a compound class it must cover every member later placed by
		/// insert.
		/// </summary>
		public H5DataTypeId create(H5T.CreateClass createClass, int size)
		{
			return H5T.create(createClass, size);
		}

		public H5DataTypeId enumCreate(H5DataTypeId parentId)
		{
			return H5T.enumCreate(parentId);
		}

		public H5DataTypeId enumCreate(H5T.H5Type h5Type)
		{
			return H5T.enumCreate(h5Type);
		}

		/// <summary>
		/// Adds a name and value pair to an enum type made by enumCreate; value must match the
		/// enum's base type.
		/// </summary>
		public void enumInsert<Type>(H5DataTypeId typeId, string name, ref Type value)
		{
			H5T.enumInsert(typeId,name, ref value);
		}

		public string enumNameOf<Type>(H5DataTypeId typeId, ref Type value)
		{
			return H5T.enumNameOf(typeId, ref value);
		}

		/// <summary>
		/// The reverse of enumNameOf: looks up enumName and returns its numeric value through out.
		/// </summary>
		public void enumValueOf<Type>(H5DataTypeId typeId, string enumName, out Type value)
		{
			H5T.enumValueOf(typeId, enumName, out value);
		}

		public H5T.H5TClass getClass(H5DataTypeId typeId)
		{
			return H5T.getClass(typeId);
		}

		public H5T.H5TClass getClass(H5T.H5Type h5Type)
		{
			return H5T.getClass(h5Type);
		}

		public H5FloatingBitFields getFields(H5DataTypeId typeId)
		{
			return H5T.getFields(typeId);
		}

		public H5T.H5TClass getMemberClass(H5DataTypeId typeId, int memberNumber)
		{
			return H5T.getMemberClass(typeId, memberNumber);
		}

		public int getMemberIndex(H5DataTypeId typeId, string fieldName)
		{
			return H5T.getMemberIndex(typeId, fieldName);
		}

		public string getMemberName(H5DataTypeId typeId, int fieldIndex)
		{
			return H5T.getMemberName(typeId, fieldIndex);
		}

		/// <summary>
		/// Gives the byte offset of member memberNumber inside a compound type, matching the offset
		/// passed when it was inserted.
		/// </summary>
		public int getMemberOffset(H5DataTypeId typeId, int memberNumber)
		{
			return H5T.getMemberOffset(typeId, memberNumber);
		}

		public H5DataTypeId getMemberType(H5DataTypeId typeId, int fieldIndex)
		{
			return H5T.getMemberType(typeId, fieldIndex);
		}

		/// <summary>
		/// Reads the value of the enum member at position memberNumber, counting from zero up to
		/// getNMembers minus one.
		/// </summary>
		public void getMemberValue<Type>(H5DataTypeId typeId, int memberNumber, out Type value)
		{
			H5T.getMemberValue(typeId, memberNumber, out value);
		}

		public H5DataTypeId getNativeType(H5DataTypeId typeId, H5T.Direction direction)
		{
			return H5T.getNativeType(typeId, direction);
		}

		public H5DataTypeId getNativeType(H5T.H5Type h5Type, H5T.Direction direction)
		{
			return H5T.getNativeType(h5Type, direction);
		}

		public int getNMembers(H5DataTypeId typeId)
		{
			return H5T.getNMembers(typeId);
		}

		public H5T.Norm getNorm(H5DataTypeId typeId)
		{
			return H5T.getNorm(typeId);
		}

		public int getOffset(H5DataTypeId typeId)
		{
			return H5T.getOffset(typeId);
		}

		public int getPrecision(H5DataTypeId typeId)
		{
			return H5T.getPrecision(typeId);
		}

		public H5T.Sign getSign(H5DataTypeId typeId)
		{
			return H5T.getSign(typeId);
		}

		public H5T.Sign getSign(H5T.H5Type h5Type)
		{
			return H5T.getSign(h5Type);
		}

		public int getSize(H5DataTypeId typeId)
		{
			return H5T.getSize(typeId);
		}

		public int getSize(H5T.H5Type h5Type)
		{
			return H5T.getSize(h5Type);
		}

		/// <summary>
		/// offset is the member's byte position within the compound; for example an int at 0 and a
		/// double at 8 need a type of at least 16 bytes.
		/// </summary>
		public void insert(H5DataTypeId compoundDataType, string fieldName, int offset, H5DataTypeId fieldId)
		{
			H5T.insert(compoundDataType, fieldName, offset, fieldId);
		}

		public void insert(H5DataTypeId compoundDataType, string fieldName, int offset, H5T.H5Type h5Type)
		{
			H5T.insert(compoundDataType, fieldName, offset, h5Type);
		}

		/// <summary>
		/// Tells a variable-length string type apart from a fixed-size one, which decides how
		/// string data is read.
		/// </summary>
		public bool isVariableString(H5DataTypeId typeId)
		{
			return H5T.isVariableString(typeId);
		}

		public H5DataTypeId open(H5FileOrGroupId groupOrFileId, string datatypeName)
		{
			return H5T.open(groupOrFileId, datatypeName);
		}

		public H5DataTypeId open(H5FileOrGroupId groupOrFileId, string datatypeName, H5PropertyListId accessPropertyList)
		{
			return H5T.open(groupOrFileId, datatypeName, accessPropertyList);
		}

		public void setOrder(H5DataTypeId typeId, H5T.Order order)
		{
			H5T.setOrder(typeId, order);
		}

		public void setSize(H5DataTypeId typeId, int size)
		{
			H5T.setSize(typeId, size);
		}

		/// <summary>
		/// Turns a string type made by copy into a variable-length string, instead of the fixed
		/// byte count that setSize gives.
		/// </summary>
		public void setVariableSize(H5DataTypeId typeId)
		{
			H5T.setVariableSize(typeId);
		}

		/// <summary>
		/// Builds a variable-length sequence type over baseId; data read through such types is
		/// freed with H5DAPI.vlenReclaim.
		/// </summary>
		public H5DataTypeId vlenCreate(H5DataTypeId baseId)
		{
			return H5T.vlenCreate(baseId);
		}

		public H5DataTypeId vlenCreate(H5T.H5Type h5Type)
		{
			return H5T.vlenCreate(h5Type);
		}
	}
}
