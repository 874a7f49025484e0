using System;
using EvsaLix.Configuration;
using EvsaLix.Configuration.HDF5;
using EvsaLix.Application;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;
using Fenreria.HDF5Persister;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using EvsaLix.Diagnostics;
using System.IO;
using System.Linq;

namespace Fenreria.Shared
{
    /// <summary>
    /// Persister class to persist settings to HDF5 file
    /// </summary>
    public class Persister : IPersistSettings
        , IRestoreSettings
    {
        private readonly IHDF5Serializer _hdf5Serializer;
        private readonly IAppLogger _logger;
        private readonly ICoreLogicTrunk _trunk;
        private IPersistSettings _persister;
        /// <summary>
        /// initializes a new instance of the Persister class
        /// </summary>
        public Persister(ICoreLogicTrunk trunk)
        {
            _trunk = trunk;
            _logger = trunk?.GetInterface<IAppLogger>(Fenreria.Interfaces.Logger.LoggerInterfaces.APP_LOGGER.ToString()) ?? EmptyAppLogger.Default;
            _hdf5Serializer = trunk?.GetInterface<IHDF5Serializer>(nameof(IHDF5Serializer)) ?? new HDF5Serializer(_logger, new CommonHDF5SerializationBinder());
        }
        /// <summary>
        /// Lazily creates the HDF5 handler on first use, so reads and writes before any Set call go
        /// to the hierarchical format.
        /// </summary>
        private IPersistSettings HardPersister
        {
            get
            {
                if (_persister == null)
                {
                    CreateHDF5Persister();
                }
                return _persister;
            }
        }
        private void CreateHDF5Persister()
        {
            _persister = new CommonHDF5Persister(_logger, _hdf5Serializer, _trunk?.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString()));
        }
        /// <summary>
        /// Picks the storage format from the file header; any missing file, unreadable file or
        /// unrecognised version falls back to the hierarchical BEAMGAGE format.
        /// </summary>
        private TPersister DataFilePersister (string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return TPersister.BEAMGAGE;
            }
            try
            {
                // Only the first 16384 bytes are read, so the Header section and its Version key
                // must appear within them; a shorter file leaves the rest of the buffer as zero
                // bytes.
                byte[] bytes = new byte[16384];
                var stream = File.OpenRead(fileName);
                stream.Read(bytes, 0, 16384);
                stream.Close();
                // The header bytes are copied to a temporary file because the ini reader takes a
                // path, not a stream, and the temporary file is removed when the using block ends.
                using (TempFile tmp = TempFile.Create())
                {
                    File.WriteAllBytes(tmp.File, bytes);
                    var iniReader = new IniReader(tmp.File);
                    var version = iniReader.ReadString("Header", "Version", "");
                    if (version != string.Empty)
                    {
                        switch (version[0])
                        {
                            // A version starting with 't' is deliberately left to the default
                            // format.
                            case 't':
                                break;
                            case 'm':
                                // Both "mf4.50" and "m4.00" map to the M2 format; any other 'm'
                                // version falls through to the default.
                                if (version.Contains("mf4.50")) return TPersister.M2;
                                if (version.Contains("m4.00")) return TPersister.M2;
                                break;
                            case 'f':
                            case 's':
                            case 'u':
                            case 'v':
                                // For versions starting with 'f', 's', 'u' or 'v', any occurrence
                                // of "4.00" selects the LBA format, so "v4.001" would match as
                                // well.
                                if (version.Contains("4.00")) return TPersister.LBA;
                                break;
                        }
                    }
                    return TPersister.BEAMGAGE;
                }
            }
            catch
            {
                return TPersister.BEAMGAGE;
            }
        }
        /// <summary>
        /// Write a setting to the persistence layer. 
        /// </summary>
        public PersisterStatus WriteSetup(IPersistentStateDictionary state)
        { return HardPersister.WriteSetup(state); }

        /// <summary>
        /// Write a frame to the persistence layer. 
        /// </summary>
        public PersisterStatus WriteFrame(IPersistentStateDictionary state)
        { return HardPersister.WriteFrame(state); }

        /// <summary>
        /// Write data to the persistence layer.
        /// </summary>
        public PersisterStatus WriteData(IPersistentStateDictionary state)
        { return HardPersister.WriteData(state); }

        /// <summary>
        /// Read a setting from the persistence layer.
        /// </summary>
        public PersisterStatus ReadSetup(IPersistentStateDictionary state)
        {
            return HardPersister.ReadSetup(state);
        }

        /// <summary>
        /// Read a frame from the persistance layer.
        /// </summary>
        public PersisterStatus ReadFrame(ulong key, IPersistentStateDictionary state)
        {
            return HardPersister.ReadFrame(key, state);
        }

        /// <summary>
        /// Read data from the persistance layer.
        /// </summary>
        public PersisterStatus ReadData(IPersistentStateDictionary state)
        {
            return HardPersister.ReadData(state);
        }

        /// <summary>
        /// Set the source of the data to be persisted (i.e. the source file or HDF5 file that contains the data).
        /// </summary>
        public void Set(string fileName)
        {
            // Each call replaces the current handler, so state held by an earlier handler is
            // dropped.
            switch (DataFilePersister(fileName))
            {
                case TPersister.BEAMGAGE:
                    CreateHDF5Persister();
                    break;
                case TPersister.LBA:
                    // Unlike the HDF5 path, this needs a trunk; a Persister built with a null
                    // trunk throws here.
                    _persister = new LBAPersister(_trunk.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString()));
                    break;
                case TPersister.M2:
                    _persister = new M2Persister(_trunk.GetInterface<IApplicationInfo>(ApplicationInterfaces.APPLICATION_INFO.ToString()));
                    break;
            }
            _persister.Set(fileName);
        }

        /// <summary>
        /// Sets the data source info on a new HDF5 persister.
        /// </summary>
        public void Set(IDSInfo dsInfo)
        {
            // Always starts a fresh HDF5 handler, discarding any handler chosen earlier by
            // Set(fileName).
            CreateHDF5Persister();
            _persister.Set(dsInfo);
        }

        /// <summary>
        /// Clears the ISO state on a new HDF5 persister.
        /// </summary>
        public void ClearIso()
        {
            CreateHDF5Persister();
            _persister.ClearIso();
        }

        /// <summary>
        /// Gets the number of frames persisted.
        /// </summary>
        public ulong NumFramesPersisted
        { get { return HardPersister.NumFramesPersisted; } }

        /// <summary>
        /// Gets the size of the frame data buffer in bytes
        /// </summary>
        public int PersistedFrameBufferSize
        { get { return HardPersister.PersistedFrameBufferSize; } }
    }
}
