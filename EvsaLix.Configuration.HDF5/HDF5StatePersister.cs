/*
 * Writes state trees into an open HDF5 file while holding the shared HDF5Persister.Sync lock. Each
 * child dictionary becomes a new group, and each other non-null value becomes a dataset through
 * HDF5Values. PersistState first walks the path from the root group, opening or creating each
 * segment, then writes the keys below the last group.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.Diagnostics;
using HDF5DotNet;

namespace EvsaLix.Configuration.HDF5
{
    /// <summary>
    /// Writes states into an open HDF5 file; disposing it closes the file.
    /// </summary>
    public class HDF5StatePersister : IDisposable
    {
        private readonly IAppLogger _logger;
        private readonly IHDF5Serializer _serializer;
        private H5FileId _file;

        internal HDF5StatePersister(H5FileId file, IAppLogger logger, IHDF5Serializer serializer)
        {
            _file = file;
            _logger = logger ?? EmptyAppLogger.Default;
            _serializer = serializer;
        }

        /// <summary>
        /// Writes each key of the state into the group at the path, making the groups on the way
        /// that are missing. A key that the group already holds throws HDFException; a key that
        /// holds null is not written, as a state file holds no null.
        /// </summary>
        public Task PersistState(SettingPath path, IPersistentStateDictionary state)
        {
            // The walk and the write both run inside the lock, and a failure comes back as a
            // faulted task instead of being thrown.
            lock (HDF5Persister.Sync)
            {
                try
                {
                    Persist(path, state);
                }
                catch (Exception ex)
                {
                    return Task.FromException(ex);
                }
            }
            return Task.CompletedTask;
        }

        private void Persist(SettingPath path, IPersistentStateDictionary state)
        {
            var group = H5G.open(_file, "/");
            try
            {
                // Empty segments are dropped, so "/A//B/" walks A then B, and a root path writes
                // straight into "/".
                foreach (var name in path.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    H5GroupId child;
                    try
                    {
                        child = H5G.open(group, name);
                    }
                    catch (H5GopenException)
                    {
                        // A missing group makes open throw H5GopenException, which here means the
                        // group is created; other exceptions propagate.
                        child = H5G.create(group, name);
                    }
                    // Each parent is closed once its child is held, so one group handle stays open
                    // at a time, and the finally closes the last one.
                    H5G.close(group);
                    group = child;
                }
                WriteNode(group, state);
            }
            finally
            {
                H5G.close(group);
            }
        }

        private void WriteNode(H5GroupId group, IPersistentStateDictionary state)
        {
            foreach (var key in state.Keys)
            {
                var value = state[key];
                if (value is IPersistentStateDictionary child)
                {
                    // The group is created, not opened, so a child key already in the file throws
                    // and stops the write partway.
                    var childGroup = H5G.create(group, key);
                    try
                    {
                        WriteNode(childGroup, child);
                    }
                    finally
                    {
                        H5G.close(childGroup);
                    }
                }
                else if (value != null)
                {
                    HDF5Values.Write(group, key, value, _serializer);
                }
                else
                {
                    _logger.Debug("{Key} holds null and is not written", key);
                }
            }
        }

        public void Dispose()
        {
            lock (HDF5Persister.Sync)
            {
                if (_file != null)
                {
                    H5F.close(_file);
                    // Clearing the field makes a second Dispose do nothing.
                    _file = null;
                }
            }
        }
    }
}
