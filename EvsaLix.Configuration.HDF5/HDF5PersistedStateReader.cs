using System;
using System.Threading.Tasks;
using EvsaLix.Diagnostics;
using HDF5DotNet;

namespace EvsaLix.Configuration.HDF5
{
    /// <summary>
    /// Reads states back from an open HDF5 file; disposing it closes the file. A path that the file
    /// lacks throws H5GopenException.
    /// </summary>
    public class HDF5PersistedStateReader : IDisposable
    {
        private readonly IAppLogger _logger;
        private readonly IHDF5Serializer _serializer;
        private H5FileId _file;

        internal HDF5PersistedStateReader(H5FileId file, IAppLogger logger, IHDF5Serializer serializer)
        {
            _file = file;
            _logger = logger ?? EmptyAppLogger.Default;
            _serializer = serializer;
        }

        /// <summary>
        /// The state kept in the group at the path, with its child states. A value whose type
        /// cannot be read back is left out.
        /// </summary>
        public Task<IPersistentStateDictionary> ReadState(SettingPath path)
        {
            return InGroup(path, ReadNode);
        }

        /// <summary>
        /// How many states and values the group at the path holds, as the frames of a data file.
        /// </summary>
        public Task<long> GetKeyCount(SettingPath path)
        {
            return InGroup(path, H5G.getNumObjects);
        }

        /// <summary>
        /// The value of one key in the group at the path.
        /// </summary>
        public Task<T> ReadStateValue<T>(SettingPath path, string key)
        {
            return InGroup(path, group => (T)HDF5Values.Read(group, key, _serializer));
        }

        /// <summary>
        /// What read gives for the group at the path, or the failure, as a finished task.
        /// </summary>
        private Task<TResult> InGroup<TResult>(SettingPath path, Func<H5GroupId, TResult> read)
        {
            lock (HDF5Persister.Sync)
            {
                try
                {
                    var group = H5G.open(_file, path.AbsolutePath);
                    try
                    {
                        return Task.FromResult(read(group));
                    }
                    finally
                    {
                        H5G.close(group);
                    }
                }
                catch (Exception ex)
                {
                    return Task.FromException<TResult>(ex);
                }
            }
        }

        private IPersistentStateDictionary ReadNode(H5GroupId group)
        {
            var state = new PersistentStateDictionary();
            var count = (ulong)H5G.getNumObjects(group);
            for (ulong i = 0; i < count; i++)
            {
                var name = H5G.getObjectNameByIndex(group, i);
                switch (H5G.getObjectInfo(group, name, false).objectType)
                {
                    case H5GType.GROUP:
                        var child = H5G.open(group, name);
                        try
                        {
                            state[name] = ReadNode(child);
                        }
                        finally
                        {
                            H5G.close(child);
                        }
                        break;
                    case H5GType.DATASET:
                        var value = HDF5Values.Read(group, name, _serializer);
                        if (value != null)
                        {
                            state[name] = value;
                        }
                        else
                        {
                            _logger.Warning("{Name} could not be read back and is left out", name);
                        }
                        break;
                }
            }
            return state;
        }

        public void Dispose()
        {
            lock (HDF5Persister.Sync)
            {
                if (_file != null)
                {
                    H5F.close(_file);
                    _file = null;
                }
            }
        }
    }
}
