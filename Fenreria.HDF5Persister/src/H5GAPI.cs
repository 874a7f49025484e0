/*
 * Exposes HDF5DotNet's H5G group functions behind IH5GAPI. Most methods forward directly, while
 * close, iterate and the two-argument open lock on the instance. A lock on this only excludes
 * other locked calls on the same object, not calls on other instances or other wrappers.
 */
using HDF5DotNet;
using System;

namespace Fenreria.HDF5Persister
{
	public class H5GAPI : IH5GAPI
	{
		/// <summary>
		/// Any exception from H5G.close is discarded, so a caller cannot tell whether the group id
		/// was released.
		/// </summary>
		public void close(H5GroupId groupId)
		{
			lock (this)
			{
				try
				{
					H5G.close(groupId);
				}
				catch (Exception)
				{
				}
			}
		}

		public H5GroupId create(H5LocId groupOrFileId, string groupName)
		{
			return H5G.create(groupOrFileId, groupName);
		}

		public H5GroupId create(H5LocId groupOrFileId, string groupName, H5PropertyListId linkCreation, H5PropertyListId groupCreation, H5PropertyListId groupAccess)
		{
			return H5G.create(groupOrFileId, groupName, linkCreation, groupCreation, groupAccess);
		}

		public H5GInfo getInfo(H5GroupId groupId)
		{
			return H5G.getInfo(groupId);
		}

		/// <summary>
		/// Takes the group itself with no name, unlike the other overloads, which look the group up
		/// by name under a file or group.
		/// </summary>
		public H5GInfo getInfoByName(H5GroupId fileOrGroup)
		{
			return H5G.getInfoByName(fileOrGroup);
		}

		public H5GInfo getInfoByName(H5FileOrGroupId fileOrGroup, string groupName)
		{
			return H5G.getInfoByName(fileOrGroup, groupName);
		}

		public H5GInfo getInfoByName(H5FileOrGroupId fileOrGroup, string groupName, H5PropertyListId linkAccessPropertyList)
		{
			return H5G.getInfoByName(fileOrGroup, groupName, linkAccessPropertyList);
		}

		public long getNumObjects(H5GroupId groupId)
		{
			return H5G.getNumObjects(groupId);
		}

		public ObjectInfo getObjectInfo(H5LocId groupOrFileId, string name, bool followLink)
		{
			return H5G.getObjectInfo(groupOrFileId, name, followLink);
		}

		public string getObjectNameByIndex(H5GroupId groupId, ulong objectIndex)
		{
			return H5G.getObjectNameByIndex(groupId, objectIndex);
		}

		/// <summary>
		/// startIndex is read as the first member to visit and written back by the library, so the
		/// caller can continue a stopped iteration from the returned value.
		/// </summary>
		public int iterate(H5LocId loc, string name, H5GIterateCallback func, object parameters, ref int startIndex)
		{
			lock (this)
			{
				return H5G.iterate(loc, name, func, parameters, ref startIndex);
			}
		}


		/// <summary>
		/// Runs under the same lock as close and iterate on this instance, so those three calls do
		/// not overlap for one instance.
		/// </summary>
		public H5GroupId open(H5LocId groupOrFileId, string groupName)
		{
			lock (this)
			{
				return H5G.open(groupOrFileId, groupName);
			}
		}

		public H5GroupId open(H5LocId groupOrFileId, string groupName, H5PropertyListId groupAccessPropertyListId)
		{
			return H5G.open(groupOrFileId, groupName, groupAccessPropertyListId);
		}
	}
}
