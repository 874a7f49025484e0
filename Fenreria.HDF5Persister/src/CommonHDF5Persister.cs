using System;
using System.IO;
using Fenreria.Interfaces.Setup;
using Fenreria.Interfaces.DataSource;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Configuration.HDF5;

namespace Fenreria.HDF5Persister
{
    /// <summary>
    /// HDF5 Persister for the BeamGage 6.0 product. It is a standard HDF 5.0 that all platforms that support HDF5 
    /// can read. It is used to persist the setup, background data, and camera frame data.
    /// </summary>
    public class CommonHDF5Persister : IPersistSettings, IRestoreSettings, IAppLoggerConsumer
    {
        private string _filePath = string.Empty;
        private IAppLogger _logger;
        private readonly IHDF5Serializer _serializer;
        private IApplicationInfo _applicationInfo;
        private bool _toFromIso;

        
        /// <summary>
        /// Proper way to create this object with the new installer for 6.0
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="serializer"></param>
        /// <param name="applicationInfo"></param>
        public CommonHDF5Persister(IAppLogger logger, IHDF5Serializer serializer, IApplicationInfo applicationInfo = null)
        {
            _logger = logger;
            // Only the serializer is required; a null logger is tolerated because every logging
            // call is null-conditional.
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _applicationInfo = applicationInfo;
        }

        /// <summary>
        /// The names of these members become the top-level group names in the file, so renaming one
        /// breaks reading files that already exist.
        /// </summary>
        public enum BaseKeys
        {
            BG_SETUP = 0,
            BG_DATA,
            OTHER_DATA,
        }

        private static readonly SettingPath SetupPath = SettingPath.Root.Combine(BaseKeys.BG_SETUP.ToString());
        private static readonly SettingPath DataPath = SettingPath.Root.Combine(BaseKeys.BG_DATA.ToString());
        private static readonly SettingPath OtherDataPath = SettingPath.Root.Combine(BaseKeys.OTHER_DATA.ToString());

        public void UseLogger(IAppLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Write the setup
        /// </summary>
        /// <param name="state"></param>
        public PersisterStatus WriteSetup(IPersistentStateDictionary state)
        {
            if (state == null)
            {
                return PersisterStatus.BAD_DICTIONARY;
            }
            
            // A missing file passes this check and is created below, unlike the frame and data
            // writers, which require the file to exist.
            if (File.Exists(_filePath) && new FileInfo(_filePath).IsReadOnly)
            {
                return PersisterStatus.READ_ONLY;
            }
            
            var fileName = _filePath;
            try
            {
                // Truncate discards any frames and other data already in the file, so the setup
                // must be written before WriteFrame or WriteData, which append to an existing file
                // only.
                using (HDF5StatePersister writer = global::EvsaLix.Configuration.HDF5.HDF5Persister.Truncate(fileName, _logger, _serializer))
                {
                    // RunSync blocks the calling thread until the write finishes, so the file is
                    // closed by the using block only after the state is fully written.
                    AsyncHelper.RunSync(() => writer.PersistState(SetupPath, state));
                }
                
                return PersisterStatus.GOOD;
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Failed to write setup file");
                return PersisterStatus.FAILURE;
            }
        }

        public PersisterStatus WriteFrame(IPersistentStateDictionary state)
        {
            // Per-device setup files in the user settings folder hold setup only; frame and data
            // calls return NOT_VALID_ISO_STORE for them instead of touching the file.
            if (_toFromIso)
            {
                return PersisterStatus.NOT_VALID_ISO_STORE;
            }

            if (!File.Exists(_filePath))
            {
                return PersisterStatus.DOESNT_EXIST;
            }

            if (new FileInfo(_filePath).IsReadOnly)
            {
                return PersisterStatus.READ_ONLY;
            }
            
            try
            {
                using (HDF5StatePersister writer = global::EvsaLix.Configuration.HDF5.HDF5Persister.OpenForWrite(_filePath, _logger, _serializer))
                {
                    AsyncHelper.RunSync(() => writer.PersistState(DataPath, state));
                    return PersisterStatus.GOOD;
                }
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Failed to write frame to a HDF5 file");
                return PersisterStatus.FAILURE;
            }
        }

        public PersisterStatus WriteData(IPersistentStateDictionary state)
        {
            if (_toFromIso)
            {
                return PersisterStatus.NOT_VALID_ISO_STORE;
            }

            if (!File.Exists(_filePath))
            {
                return PersisterStatus.DOESNT_EXIST;
            }
            
            if (new FileInfo(_filePath).IsReadOnly)
            {
                return PersisterStatus.READ_ONLY;
            }

            try
            {
                using (HDF5StatePersister writer = global::EvsaLix.Configuration.HDF5.HDF5Persister.OpenForWrite(_filePath, _logger, _serializer))
                {
                    AsyncHelper.RunSync(() => writer.PersistState(OtherDataPath, state));
                    return PersisterStatus.GOOD;
                }
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Failed to write data");
                return PersisterStatus.FAILURE;
            }
        }

        /// <summary>
        /// Reads the setup
        /// </summary>
        /// <param name="state"></param>
        public PersisterStatus ReadSetup(IPersistentStateDictionary state)
        {
            if (state == null)
            {
                return PersisterStatus.BAD_DICTIONARY;
            }

            var filePath = _filePath;
            if (!File.Exists(filePath))
            {
                return PersisterStatus.DOESNT_EXIST;
            }

            try
            {
                using (HDF5PersistedStateReader reader = global::EvsaLix.Configuration.HDF5.HDF5Persister.OpenForRead(filePath, _logger, _serializer))
                {
                    IPersistentStateDictionary readState = AsyncHelper.RunSync(() => reader.ReadState(SetupPath));

                    // NOTE: the only reason why we're copying things and not just assigning the result to the input is
                    // because the API requires us to write back to the same dictionary object that was passed in.
                    foreach (var k in readState.Keys)
                    {
                        // Keys already in the caller's dictionary that the file lacks are kept;
                        // keys present in both take the file's value.
                        state[k] = readState[k];
                    }

                    return PersisterStatus.GOOD;
                }
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Failed to read setup");
                return PersisterStatus.FAILURE;
            }
        }
        

        /// <summary>
        /// Read the camera frame
        /// </summary>
        /// <param name="key"></param>
        /// <param name="state"></param>
        public PersisterStatus ReadFrame(ulong key, IPersistentStateDictionary state)
        {
            if (_toFromIso)
            {
                return PersisterStatus.NOT_VALID_ISO_STORE;
            }
            
            if (state == null)
            {
                return PersisterStatus.BAD_DICTIONARY;
            }

            if (!File.Exists(_filePath))
            {
                return PersisterStatus.DOESNT_EXIST;
            }

            // Frames are numbered from 1, so key 0 or any key above the stored count is reported
            // as a missing file rather than as an error.
            if ((key < 1) || (key > NumFramesPersisted))
            {
                return PersisterStatus.DOESNT_EXIST;
            }

            try
            {
                using (HDF5PersistedStateReader reader = global::EvsaLix.Configuration.HDF5.HDF5Persister.OpenForRead(_filePath, _logger, _serializer))
                {
                    // Each frame sits under the data group at a child named by its decimal key,
                    // for example frame 3 at BG_DATA/3.
                    IPersistentStateDictionary readState = AsyncHelper.RunSync(() => reader.ReadState(DataPath.Combine(key.ToString())));

                    // NOTE: the only reason why we're copying things and not just assigning the result to the input is
                    // because the API requires us to write back to the same dictionary object that was passed in.
                    foreach (string k in readState.Keys)
                    {
                        state[k] = readState[k];
                    }

                    return PersisterStatus.GOOD;
                }
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Failed to read frame");
                return PersisterStatus.FAILURE;
            }
        }

        /// <summary>
        /// Read the other data, stored in a single frame, but not part of the real frame list. Used for special stuff like multi-camera or non-camera data channels (like an analog input)
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public PersisterStatus ReadData(IPersistentStateDictionary state)
        {
            if (_toFromIso)
            {
                return PersisterStatus.NOT_VALID_ISO_STORE;
            }
            
            if (!File.Exists(_filePath))
            {
                return PersisterStatus.DOESNT_EXIST;
            }

            if (state == null)
            {
                return PersisterStatus.BAD_DICTIONARY;
            }

            try
            {
                using (HDF5PersistedStateReader reader = global::EvsaLix.Configuration.HDF5.HDF5Persister.OpenForRead(_filePath, _logger, _serializer))
                {
                    IPersistentStateDictionary readState = AsyncHelper.RunSync(() => reader.ReadState(OtherDataPath));

                    // NOTE: the only reason why we're copying things and not just assigning the result to the input is
                    // because the API requires us to write back to the same dictionary object that was passed in.
                    foreach (string k in readState.Keys)
                    {
                        state[k] = readState[k];
                    }

                    return PersisterStatus.GOOD;
                }
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Failed to read data");
                return PersisterStatus.FAILURE;
            }
        }


        /// <summary>
        /// Sets the filename
        /// </summary>
        /// <param name="fileName"></param>
        public void Set(string fileName)
        {
            _toFromIso = false;
            _filePath = fileName;
        }

        /// <summary>
        /// Set the filename for an isolated storage
        /// </summary>
        /// <param name="dsInfo"></param>
        /// <exception cref="InvalidOperationException"></exception>
        public void Set(IDSInfo dsInfo)
        {
            if (dsInfo == null)
            {
                throw new InvalidOperationException("HDF5Persister does not allow a null IDSInfo passed into it's Set function");
            }

            // Application info is optional in the constructor but required here, since the user
            // settings folder comes from it.
            if (_applicationInfo == null)
            {
                throw new InvalidOperationException("Application info must be set before writing to isolated storage file");
            }

            _toFromIso = true;
            // The file name is DataSourceName_SerialNumber.bgSetup, so ClearIso's *.bgSetup
            // pattern matches every device setup file.
            var fileName = dsInfo.DataSourceName + "_" + dsInfo.SerialNumber + ".bgSetup";
            _filePath =
                Path.Combine(_applicationInfo.DirectoryInfo.UserSettings, fileName);
        }

        /// <summary>
        /// Clears isolated storage
        /// </summary>
        public void ClearIso()
        {
            // Unlike Set(IDSInfo), this does not check for missing application info, and a failing
            // delete stops the loop with the rest of the files left in place.
            string[] filenames = Directory.GetFiles(_applicationInfo.DirectoryInfo.UserSettings, "*.bgSetup");
            foreach (string filename in filenames)
            {
                File.Delete(filename);
            }
        }

        /// <summary>
        /// The number of frames saved in the file
        /// </summary>
        public ulong NumFramesPersisted
        {
            get
            {
                // Returns 0 for device setup files, an unset path or a missing file, which also
                // makes every ReadFrame key out of range.
                if (_toFromIso || string.IsNullOrEmpty(_filePath) || !new FileInfo(_filePath).Exists)
                {
                    return 0;
                }

                try
                {
                    using (HDF5PersistedStateReader reader = global::EvsaLix.Configuration.HDF5.HDF5Persister.OpenForRead(_filePath, _logger, _serializer))
                    {
                        // The frame count is the number of children under the data group, so
                        // anything else stored there would be counted as a frame.
                        return (ulong) AsyncHelper.RunSync(() => reader.GetKeyCount(DataPath));
                    }
                }
                catch (Exception ex)
                {
                    _logger?.Error(ex, "Failed to read number of frames");
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets the buffer size that was persisted with the file. This should not
        /// be used, but is kept around for legacy purposes only
        /// </summary>
        public int PersistedFrameBufferSize
        {
            get
            {
                try
                {
                    // No existence check is made here, so a missing or unset file reaches the
                    // catch, is logged and yields 0.
                    using (HDF5PersistedStateReader reader = global::EvsaLix.Configuration.HDF5.HDF5Persister.OpenForRead(_filePath, _logger, _serializer))
                    {
                        // The value is read from the setup group at BG_SETUP/Cameras/FrameBuffer
                        // under the PhysicalBufferSize key.
                        return AsyncHelper.RunSync(() => reader.ReadStateValue<int>(SetupPath
                            .Combine(DataSourceInterfaces.DATA_SOURCE_MANAGER.ToString())
                            .Combine(DataSourceInterfaces.FRAMEBUFFER.ToString()), FrameBufferState.NUM_FRAMES.ToString()));
                    }
                }
                catch (Exception ex)
                {
                    _logger?.Error(ex, "Failed to read buffer size");
                    return 0;
                }
            }
        }
    }
}
