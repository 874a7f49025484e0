/*
 * Exposes HDF5DotNet's H5F file functions behind IH5FAPI, forwarding every argument unchanged; the
 * returned H5FileId is what the group, dataset and type wrappers take as their location.
 */
using HDF5DotNet;

namespace Fenreria.HDF5Persister
{
	public class H5FAPI : IH5FAPI
	{
		public void close(H5FileId id)
		{
			H5F.close(id);
		}

		public H5FileId create(string filename, H5F.CreateMode mode)
		{
			return H5F.create(filename, mode);
		}

		public H5FileId create(string filename, H5F.CreateMode mode, H5PropertyListId accessPropertyList)
		{
			return H5F.create(filename, mode, accessPropertyList);
		}

		public H5FileId create(string filename, H5F.CreateMode mode, H5PropertyListId creationPropertyList, H5PropertyListId accessPropertyList)
		{
			return H5F.create(filename, mode, creationPropertyList, accessPropertyList);
		}

		/// <summary>
		/// Only this overload locks, so the lock orders it against itself on the same instance but
		/// not against the three-argument open or any create.
		/// </summary>
		public H5FileId open(string filename, H5F.OpenMode mode)
		{
			lock (this)
			{
				return H5F.open(filename, mode);
			}
		}

		public H5FileId open(string filename, H5F.OpenMode mode, H5PropertyListId propertyListId)
		{
			return H5F.open(filename, mode, propertyListId);
		}
	}
}
