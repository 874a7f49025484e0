using EvsaLix.Diagnostics;
using HDF5DotNet;

namespace EvsaLix.Configuration.HDF5
{
    /// <summary>
    /// Opens an HDF5 file for persisting states into it or reading them back. A state is a group,
    /// its child states are groups within it and each other value is a dataset whose "Type" and
    /// "Assembly" attributes name the value's type. Each persister or reader holds the file open
    /// until it is disposed.
    /// </summary>
    public static class HDF5Persister
    {
        /// <summary>
        /// libhdf5 as Debian builds it is not thread-safe: every call into it holds this lock.
        /// </summary>
        internal static readonly object Sync = new object();

        /// <summary>
        /// Creates the file, or empties the one that is there.
        /// </summary>
        public static HDF5StatePersister Truncate(string fileName, IAppLogger logger, IHDF5Serializer serializer)
        {
            lock (Sync)
            {
                return new HDF5StatePersister(H5F.create(fileName, H5F.CreateMode.TRUNCATE), logger, serializer);
            }
        }

        /// <summary>
        /// Opens a file that is there, to add states to it.
        /// </summary>
        public static HDF5StatePersister OpenForWrite(string fileName, IAppLogger logger, IHDF5Serializer serializer)
        {
            lock (Sync)
            {
                return new HDF5StatePersister(H5F.open(fileName, H5F.OpenMode.READ_WRITE), logger, serializer);
            }
        }

        /// <summary>
        /// Opens a file read-only; a file that is no HDF5 file throws HDFException.
        /// </summary>
        public static HDF5PersistedStateReader OpenForRead(string fileName, IAppLogger logger, IHDF5Serializer serializer)
        {
            lock (Sync)
            {
                return new HDF5PersistedStateReader(H5F.open(fileName, H5F.OpenMode.READ_ONLY), logger, serializer);
            }
        }
    }
}
