/*
 * Exposes HDF5DotNet's static H5D dataset functions behind IH5DAPI, passing every argument through
 * unchanged with no state, locking or exception handling. Callers create or open an H5DataSetId,
 * then read or write through it, and close it when done. The overloads that take memSpaceId,
 * fileSpaceId and xferPropListId move a selection instead of the whole dataset.
 */
using HDF5DotNet;
using System;

namespace Fenreria.HDF5Persister
{
	public class H5DAPI : IH5DAPI
	{
		public void close(H5DataSetId id)
		{
			H5D.close(id);
		}

		/// <summary>
		/// This pair differs only in how the element type arrives: an open H5DataTypeId, or an
		/// H5T.H5Type enum value of a predefined type that needs no separate handle.
		/// </summary>
		public H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5DataTypeId dataTypeId, H5DataSpaceId dataspaceId)
		{
			return H5D.create(groupOrFileId, dataSetName, dataTypeId, dataspaceId);
		}

		public H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5T.H5Type dataType, H5DataSpaceId dataspaceId)
		{
			return H5D.create(groupOrFileId, dataSetName, dataType, dataspaceId);
		}

		public H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5DataTypeId dataType, H5DataSpaceId dataspaceId, H5PropertyListId linkCreationPropertyList, H5PropertyListId dataSetCreationPropertyList, H5PropertyListId dataSetAccessPropertyList)
		{
			return H5D.create(groupOrFileId, dataSetName, dataType, dataspaceId, linkCreationPropertyList, dataSetCreationPropertyList, dataSetAccessPropertyList);
		}

		public H5DataSetId create(H5FileOrGroupId groupOrFileId, string dataSetName, H5T.H5Type dataType, H5DataSpaceId dataspaceId, H5PropertyListId linkCreationPropertyList, H5PropertyListId dataSetCreationPropertyList, H5PropertyListId dataSetAccessPropertyList)
		{
			return H5D.create(groupOrFileId, dataSetName, dataType, dataspaceId, linkCreationPropertyList, dataSetCreationPropertyList, dataSetAccessPropertyList);
		}

		public H5DataSpaceId getSpace(H5DataSetId dataSetId)
		{
			return H5D.getSpace(dataSetId);
		}

		/// <summary>
		/// Reports the bytes the dataset occupies in the file, which can differ from element count
		/// times element size, for example before data is written.
		/// </summary>
		public long getStorageSize(H5DataSetId dataSetId)
		{
			return H5D.getStorageSize(dataSetId);
		}

		public H5DataTypeId getType(H5DataSetId dataSetId)
		{
			return H5D.getType(dataSetId);
		}

		public H5DataSetId open(H5FileOrGroupId groupOrFileId, string dataSetName)
		{
			return H5D.open(groupOrFileId, dataSetName);
		}

		public H5DataSetId open(H5FileOrGroupId groupOrFileId, string dataSetName, H5PropertyListId dataSetAccessPropertyList)
		{
			return H5D.open(groupOrFileId, dataSetName, dataSetAccessPropertyList);
		}

		public void read<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5Array<Type> data)
		{
			H5D.read(dataSetId, memTypeId, data);
		}

		/// <summary>
		/// memSpaceId chooses the elements in data and fileSpaceId chooses the elements in the
		/// dataset; the two selections need the same number of elements for the transfer to match.
		/// </summary>
		public void read<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, H5Array<Type> data)
		{
			H5D.read(dataSetId, memTypeId, memSpaceId, fileSpaceId, xferPropListId, data);
		}

		/// <summary>
		/// For a dataset of a single element; the value is written back through the ref parameter
		/// rather than into an H5Array.
		/// </summary>
		public void readScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, ref Type data)
		{
			H5D.readScalar<Type>(dataSetId, memTypeId, ref data);
		}

		public void readScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, ref Type data)
		{
			H5D.readScalar<Type>(dataSetId, memTypeId, memSpaceId, fileSpaceId, xferPropListId, ref data);
		}

		/// <summary>
		/// Releases memory that the library allocated for variable-length elements during a read
		/// into data; typeId, spaceId and plistId should describe that read.
		/// </summary>
		public void vlenReclaim<Type>(H5DataTypeId typeId, H5DataSpaceId spaceId, H5PropertyListId plistId, H5Array<Type> data)
		{
			H5D.vlenReclaim(typeId, spaceId, plistId, data);
		}

		public void write<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5Array<Type> data)
		{
			H5D.write(dataSetId, memTypeId, data);
		}

		/// <summary>
		/// Writes only the elements chosen by fileSpaceId, taken from those chosen by memSpaceId in
		/// data, so part of a dataset can be updated.
		/// </summary>
		public void write<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, H5Array<Type> data)
		{
			H5D.write(dataSetId, memTypeId, memSpaceId, fileSpaceId, xferPropListId, data);
		}

		public void writeScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, ref Type data)
		{
			H5D.writeScalar<Type>(dataSetId, memTypeId, ref data);
		}

		public void writeScalar<Type>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId, H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, ref Type data)
		{
			H5D.writeScalar<Type>(dataSetId, memTypeId, memSpaceId, fileSpaceId, xferPropListId, ref data);
		}
	}
}
