/*
 * Moves frame data and setup between a persistence file and the application's in-memory frame
 * buffer, and reports progress and errors to registered IDataManagerChange callbacks. The
 * constructor pulls each collaborator out of the supplied trunk or the data source trunk, and
 * throws if one is missing. Load reads and checks the persisted setup, may apply it (or an
 * embedded default) to the main application, then copies the most recent frames into buffer slots.
 * Save writes the setup and then each non-empty buffer frame under a numbered key. Both stop a
 * running source first, share the inherited _status and _failedFileName fields that callbacks
 * read, and use the range fields set by SetRange, where a starting key of zero means the whole
 * file or buffer.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Reflection;

using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Extensions;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Setup
{
    public class DataManager : FileManager, IDataManager
    {
        public DataManager(ICoreLogicTrunk trunk)
        {
            // Each collaborator is looked up by string key and cast; a missing key and an object
            // of the wrong type both end in InvalidOperationException, so construction fails at
            // once instead of leaving null fields.
            _persister = trunk.GetInterfaceX("BG_PERSISTER") as IPersistSettings ?? throw new InvalidOperationException("No Persister found in the trunk");
            
            _mainApp = trunk.GetInterfaceX("MAIN_APPLICATION") as IPersistentUpdate ?? throw new InvalidOperationException("No Main Application in the trunk");

            // The data source trunk is reached through the main application, which must itself be
            // a trunk; the frame buffer and the source start/stop service are then read from it
            // rather than from the outer trunk.
            _dsTrunk = (_mainApp as ICoreLogicTrunk)?.GetInterfaceX("DATA_SOURCE_TRUNK") as ICoreLogicTrunk ?? throw new InvalidOperationException("No Data Source trunk");

            _frameBuffer = _dsTrunk.GetInterfaceX("FRAMEBUFFER") as IFrameBuffer ?? throw new InvalidOperationException("No FrameBuffer found in the Data Source trunk");
            _settingsHelper = trunk.GetInterfaceX("SETTINGS_HELPER") as ISettingsHelper ?? throw new InvalidOperationException("No SettingsHelper found in the trunk");
            _sourceStartStop = _dsTrunk.GetInterfaceX("START_STOP_SOURCE") as ISourceStartStop ?? throw new InvalidOperationException("No SourceStartStop found in the Data Source trunk");

            var resultEngine = trunk.GetInterfaceX("RESULT_ENGINE") as ISupportGetInterfaceX ?? throw new InvalidOperationException("No results engine in the trunk");
            _masterStatistic = resultEngine.GetInterfaceX("MASTER_STATISTIC") as IMasterStatistic ?? throw new InvalidOperationException("No master statistic in the results engine");

            _appInfo = trunk.GetInterface<IApplicationInfo>("APPLICATION_INFO");

            _defaultDir = _appInfo.DataFileInfo.DefaultDirectory;
            _callbackImp = new ServerChangeCollection<IDataManagerChange>();

            // Fills the inherited recent-file list from persisted settings; the same key is
            // written back after loads, saves and pruning.
            _settingsHelper.ReadStringList("Recent_DataFileList", _recentFiles);

            // Nothing is loaded yet, so status starts as DOESNT_EXIST until FileName is assigned.
            _status = FileManagerStatus.DOESNT_EXIST;   
        }

        public override void Save(string fileName)
        {
            // An empty name only raises a save error; status is left as it was.
            if (string.IsNullOrEmpty(fileName))
            {
                _callbackImp.CallAll(cb => cb.DataManagerSaveError(this));
            }
            else
            {
                // A read-only target is rejected before any work, recording READ_ONLY and the path
                // so callbacks can report which file failed.
                if (File.Exists(fileName) && new FileInfo(fileName).IsReadOnly)
                {
                    _status = FileManagerStatus.READ_ONLY;
                    _failedFileName = fileName;

                    _callbackImp.CallAll(cb => cb.DataManagerSaveError(this));

                    return;
                }
                // Overwrite mode still refuses an existing file with APPEND_OVERWRITE, so this
                // path only goes on to create a new file holding the setup plus the buffer frames.
                Save(fileName, AppendOverwrite.Overwrite);
            }
        }

        public override List<string> RecentFileList
        {
            get
            {
                // Prunes missing files from the head of the list only; a missing entry further
                // down stays until it reaches the front. Each removal raises a load error naming
                // the file, persists the shortened list, and makes the new head (or an empty
                // string) the current working file.
                while(_recentFiles.Count > 0 && !(new FileInfo(_recentFiles[0])).Exists)
                {
                    _failedFileName = _recentFiles[0];
                    _status = FileManagerStatus.DOESNT_EXIST;
                    _callbackImp.CallAll(cb => cb.DataManagerLoadError(this));
                    _recentFiles.RemoveAt(0);
                    _settingsHelper.WriteStringList("Recent_DataFileList", _recentFiles);
                    _settingsHelper.Persist();

                    _currentWorkingFile = (_recentFiles.Count > 0) ? _recentFiles[0] : string.Empty;
                }
                return base.RecentFileList;
            }
        }

        public override void Load()
        {
            // Read persisted setup
            IPersistentStateDictionary settings = new PersistentStateDictionary();
            // This first read serves the version check below; the setup is read again when
            // settings are applied.
            TranslateStatus(_persister.ReadSetup(settings));

            // Check against current available version
            if (PersistedApplicationVersion(settings) > new Version(_appInfo.GetFullVersion()))
            {
                // A setup with no recorded version yields null, which the Version comparison does
                // not treat as greater, so only a known newer version is rejected; the version
                // text goes into _failedFileName for the error callback.
                _status = FileManagerStatus.FUTURE_VERSION;
                _failedFileName = PersistedApplicationVersion(settings).ToString();
                _callbackImp.CallAll(cb => cb.DataManagerLoadError(this));
                return;
            }

            // The count comes from whichever file the persister currently targets, set through
            // FileName or Load(string).
            ulong numFrames = _persister.NumFramesPersisted;
            if (numFrames == 0L)
            {
                // An empty file is reported as DFANoFrames, but if the working file is missing
                // altogether the status becomes DOESNT_EXIST and the path is dropped from the
                // recent list; either way a load error is raised and the buffer is not touched.
                _status = FileManagerStatus.DFANoFrames;
                if(!File.Exists(_currentWorkingFile))
                {
                    _status = FileManagerStatus.DOESNT_EXIST;
                    _failedFileName = _currentWorkingFile;
                    _recentFiles.Remove(_currentWorkingFile);
                    _settingsHelper.WriteStringList("Recent_DataFileList", _recentFiles);
                    _settingsHelper.Persist();
                }
                _callbackImp.CallAll(cb => cb.DataManagerLoadError(this));
                return;
            }

            // Stop current operation if the source is starting.
            if(_sourceStartStop.Status == DataSourceStatus.Running)
            { // When this happens we do need to stop the source before we can manipulate the buffer.
                _sourceStartStop.Stop();
            }

            // LOADING is one of the statuses for which NumFrames returns a count, which
            // RetrieveFrame depends on when settings are not being loaded.
            _status = FileManagerStatus.LOADING;
            _callbackImp.CallAll(cb => cb.DataManagerWorking(this));

            // Normal Mode.. Don't exit-  Load and Store the persisted information in local varables. 
            if (LoadSettings)
            {
                (_mainApp as IMVCManager).SetupType = SetupType.File;

                // Re-reading overwrites the status from the first read; the compatibility checks
                // and the SUCCESS test below depend on this value.
                TranslateStatus(_persister.ReadSetup(settings));

                // Example: a Pro application reading a setup saved by BeamMapMic is compatible;
                // the persisted state version must also be no newer than this build's file
                // version.
                bool appTypesAreCompatible = SettingsAreValidForApplicationType(
                    _appInfo.ApplicationType,
                    ExtractApplicationType(settings));

                bool persistenceVersionIsCompatible = appTypesAreCompatible && ExtractPersistenceVersion(settings) <= _appInfo.VersionInfo.FileVersion;

                if (!appTypesAreCompatible || !persistenceVersionIsCompatible)
                {
                    // An incompatible setup raises a load error but does not stop the load: the
                    // block below swaps in the embedded default setup for this application type
                    // and frames are still read.
                    _status = FileManagerStatus.INCOMPATIBLE_APPTYPE;
                    _callbackImp.CallAll(cb => cb.DataManagerLoadError(this));
                }

                // Resetting to SUCCESS discards the INCOMPATIBLE_APPTYPE status, so after this
                // block only a failed read of the default resource stops the load.
                if (settings.Keys.Count == 0 || _status == FileManagerStatus.INCOMPATIBLE_APPTYPE)
                {
                    // File with no settings are probably old installable settings files.
                    // Import file WITHOUT the DataFiles section, load a default setup file.
                    _status = FileManagerStatus.SUCCESS;

                    var assemblyPath = ".";
                    try
                    {
                        // GetEntryAssembly can return null, for example when called from unmanaged
                        // code; the catch then leaves the current directory as the search path.
                        assemblyPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    }
                    catch (NullReferenceException)
                    {
                        // just use current directory.
                    }
                    // The default setups are manifest resources of the setup assembly loaded from
                    // that directory.
                    var setupAssembly = Assembly.LoadFrom(Path.Combine(assemblyPath, "Fenreria.Setup.dll"));
                    using (TempFile persistenceFile = TempFile.Create())
                    {
                        // create a temporary file of our persistence data in the same format
                        // as the persistence file produced by the data manager. This allows us to use the same
                        // file reading code to populate the settings fom this resource
                        System.IO.FileStream writeStream = new System.IO.FileStream(persistenceFile.File, System.IO.FileMode.Create, System.IO.FileAccess.Write);

                        Stream readStream;
                        // Pro and BeamMapMic have their own default; every other application type
                        // uses the standard default.
                        switch(_appInfo.ApplicationType)
                        {
                            case ApplicationTypes.Pro:
                                readStream = setupAssembly.GetManifestResourceStream("Fenreria.Setup.Resources.defaultPro.bgSetup");
                                break;
                            case ApplicationTypes.BeamMapMic:
                                readStream = setupAssembly.GetManifestResourceStream("Fenreria.Setup.Resources.defaultMic.bmSetup");
                                break;
                            default:
                                readStream = setupAssembly.GetManifestResourceStream("Fenreria.Setup.Resources.defaultStd.bgSetup");
                                break;
                        }
                        // Copies the resource into the temp file and closes both streams, so the
                        // persister can open the temp file next.
                        TransferFile(readStream, writeStream);

                        // Read that file to populate the settings
                        _persister.Set(persistenceFile.File);
                        // A fresh dictionary keeps no keys from the rejected or empty setup in the
                        // default.
                        settings = new PersistentStateDictionary();
                        TranslateStatus(_persister.ReadSetup(settings));

                        // re set the persister back to original file
                        _persister.Set(_currentWorkingFile);
                    }
                }
                if(_status != FileManagerStatus.SUCCESS)
                {
                    _callbackImp.CallAll(cb => cb.DataManagerLoadError(this));
                    _callbackImp.CallAll(cb => cb.DataManagerWorking(this));
                    return;
                }

                // The settings are applied to the main application before any frame is read into
                // the buffer.
                _mainApp.SetState(settings);
                _mainApp.UpdateState(settings);
            }

            // A starting key of zero means no range was set, so the whole file goes into the
            // buffer starting at the current frame slot. The key then stays 1, so later loads and
            // saves reuse this range until SetRange changes it.
            if(_startingKey == 0)
            {   // Load entire file.
                _startingKey = 1;
                _numToLoad = numFrames;
                _startingFbSlot = CurrentFrame;
            }

            int bufferSize = CurrentFrameBufferSize;
            // Only as many frames as the buffer holds are loaded, skipping the oldest. Example:
            // 500 frames into a 100-slot buffer gives numFramesLoaded 100, extraFrames 400 and
            // loadKey 401, so keys 401 to 500 are read.
            ulong numFramesLoaded = Math.Min(_numToLoad, (ulong)bufferSize);
            ulong extraFrames = 0;
            if (numFramesLoaded < _numToLoad)
            {
                extraFrames = _numToLoad - numFramesLoaded;
            }
            ulong loadKey = _startingKey + extraFrames; // Load the most recent frames.
            int startingSlot = _startingFbSlot;

            // Validate that the buffer is not write protected
            List<int> currentProtectList = _frameBuffer.WriteProtectList;
            // Before any frame is overwritten, walks the same 1-based slots the loop below will
            // fill and stops with WRITE_PROTECTED if one is protected. Example: buffer size 100,
            // starting slot 99 and three frames checks slots 99, 100 and 1, since 100 % 100 is 0
            // and maps back to 100, and 101 % 100 is 1.
            if (currentProtectList.Count > 0)
            {
                int nextVacantSlot = startingSlot;
                for (int i = (int)numFramesLoaded; i > 0; --i)
                {
                    int newMemLocation = nextVacantSlot % bufferSize;
                    if (newMemLocation == 0) newMemLocation = bufferSize;
                    if (currentProtectList.Contains(newMemLocation))
                    {
                        // This exit raises only the working callback, not a load error, and leaves
                        // the buffer untouched.
                        _status = FileManagerStatus.WRITE_PROTECTED;
                        _callbackImp.CallAll(cb => cb.DataManagerWorking(this));
                        return; 
                    }
                    ++nextVacantSlot;
                }
            }
  

            // this deserializes and writes all frames from file to the fb in normal Mode.
            double incValue = (100.0 / numFramesLoaded);
            DataPercentage = 0;
            for (ulong i = 1; i <= numFramesLoaded; ++i)
            {
                var frame = (IFrameExtended)_frameBuffer.GetFrame(startingSlot);
                // loadKey is post-incremented, so this frame is read at the current key and the
                // next key is prepared. A failed read marks FILETYPE_ERROR and stops the loop;
                // frames already written stay in the buffer.
                if (RetrieveFrame(loadKey++, frame) != FileManagerStatus.SUCCESS)
                {
                    _status = FileManagerStatus.FILETYPE_ERROR;
                    break;
                }

                // Update writing position in the buffer - we do NOT want sync to frame counter
                if (++startingSlot > bufferSize) startingSlot = 1;

                // Adjust load key.
                if (loadKey > numFrames) loadKey = 1; // a rude wraparound.

                DataPercentage += incValue;

                // Frames saved without data source or serial metadata take them from the source
                // selected in the setup; each value is set only if one was found.
                if (frame.GetMetadata<string>(FrameMetadataKeys.DataSource) == null ||
                    frame.GetMetadata<string>(FrameMetadataKeys.DataSourceSerialNumber) == null)
                {
                    var cameraModelAndSerial = GetCameraModelAndSerialFromSettings(settings);
                    var modelName = cameraModelAndSerial.Item1;
                    var serial = cameraModelAndSerial.Item2;
                    if (modelName != null)
                        frame.SetMetadata(FrameMetadataKeys.DataSource, modelName);
                    if (serial != null)
                        frame.SetMetadata(FrameMetadataKeys.DataSourceSerialNumber, serial);
                }

                _callbackImp.CallAll(cb => cb.FrameProcessed(this));
            }

            
            if (_status != FileManagerStatus.FILETYPE_ERROR)
            {
                // After a good load the frame at the current slot is passed to the frame computer
                // manager, if one is registered, so it goes through the normal processing path.
                _status = FileManagerStatus.SUCCESS;

                var fc = (IManageFrameComputers)_dsTrunk.GetInterfaceX("FRAME_COMPUTER_MANAGER");

                if (fc != null) fc.ComputeFrame(_frameBuffer.GetFrame(CurrentFrame));  //Send frame back in the normal path.
            }
            else
            {
                _callbackImp.CallAll(cb => cb.DataManagerLoadError(this));
            } 

            
            // The working callback fires whether the frames loaded or a read failed.
            _callbackImp.CallAll(cb => cb.DataManagerWorking(this));

            // Base handling runs before the recent-file list is written back; the list is
            // persisted even after a frame read error.
            base.Load();

            // Save as recent file.
            _settingsHelper.WriteStringList("Recent_DataFileList", _recentFiles);
            _settingsHelper.Persist();

            // In Load() we seldom want to restore the statistics. Resetting is always faster than laboriously restoring them.
            if (!LoadSettings) _masterStatistic.Reset();
        }

        /// <summary>
        /// Looks under DATA_SOURCE_MANAGER, then SOURCE_SELECT_CONNECT, for SELECTED_DATA_SOURCE. A
        /// DSInfo gives model and serial directly; a string is split on '~' and its second and
        /// third fields are used, so "a~b~c" gives ("b", "c"). If an outer level is missing the
        /// result is (null, null).
        /// </summary>
        private (string modelName, string serial) GetCameraModelAndSerialFromSettings(IPersistentStateDictionary settings)
        {
            //for some reason we store the selected device info under CameraSourceDataAsDSInfo or DataSource__CameraSource (depending
            //on when the setup was created). The keys are named the same, but have different casing.
            IPersistentStateDictionary dataSourceInterface;
            if (settings.TryGetValue(DataSourceInterfaces.DATA_SOURCE_MANAGER.ToString(), out dataSourceInterface))
            {
                IPersistentStateDictionary dataSourceAsDSInfo;
                if (dataSourceInterface.TryGetValue(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString(), out dataSourceAsDSInfo))
                {
                    var dsInfoOrTrueName = dataSourceAsDSInfo["SELECTED_DATA_SOURCE"];
                    if (dsInfoOrTrueName is DSInfo)
                    {
                        return ((dsInfoOrTrueName as DSInfo).ModelNumber, (dsInfoOrTrueName as DSInfo).SerialNumber);
                    }
                    else if (dsInfoOrTrueName is string)
                    {
                        //old setups may store the camera serial number and model amended on the front of the device info
                        string[] modelAndSerial = (dsInfoOrTrueName as string).Split('~');
                        return (modelAndSerial[1], modelAndSerial[2]);
                    }
                }
            }
            return (null, null);
        }

        /// <summary>
        /// Maps the running application type to the persisted types it accepts. Example: Pro
        /// accepts Pro, BeamMapProto, BeamMapMic and FrameBuffer setups; BeamMapMic accepts only
        /// its own; the listed types from NA to FrameBuffer accept none; any type not named accepts
        /// Pro or BeamMapProto.
        /// </summary>
        private bool SettingsAreValidForApplicationType(ApplicationTypes actualType, ApplicationTypes persistedType)
        {
            bool isCompatible = false;
            switch (actualType)
            {
                case ApplicationTypes.BeamMapMic:
                    {
                        isCompatible = persistedType == ApplicationTypes.BeamMapMic;
                        break;
                    }
                case ApplicationTypes.BeamMapProto:
                    {
                        isCompatible = persistedType == ApplicationTypes.BeamMapProto || 
                                        persistedType == ApplicationTypes.BeamMapMic ||
                                        persistedType == ApplicationTypes.FrameBuffer;
                        break;
                    }
                case ApplicationTypes.Pro:
                    {
                        isCompatible = persistedType == ApplicationTypes.Pro ||
                                        persistedType == ApplicationTypes.BeamMapProto ||
                                        persistedType == ApplicationTypes.BeamMapMic ||
                                        persistedType == ApplicationTypes.FrameBuffer;
                        break;
                    }
                case ApplicationTypes.NA:
                case ApplicationTypes.Spotlight:
                case ApplicationTypes.Dashboard:
                case ApplicationTypes.Analyzer:
                case ApplicationTypes.DataCaptor:
                case ApplicationTypes.FileUtility:
                case ApplicationTypes.FrameBuffer:
                    break;
                default:
                {
                    isCompatible = persistedType == ApplicationTypes.Pro || persistedType == ApplicationTypes.BeamMapProto;
                        break;
                }
            }
            return isCompatible;
        }

        /// <summary>
        /// The type may be stored as an enum name or as a number, so a name is parsed first and a
        /// numeric conversion tried next; a missing key gives NA. The result is also stored in
        /// PersistedAppType as a side effect.
        /// </summary>
        private ApplicationTypes ExtractApplicationType(IPersistentStateDictionary settings)
        {
            const string settingKey = "SETUP_APPLICATION_TYPE";
            ApplicationTypes parsedType = ApplicationTypes.NA;

            if (settings.ContainsKey(settingKey))
            {
                var appType = settings[settingKey] as string;
                // "BeamMap Prostandalone App does not use a string, or an int, great"

                if (string.IsNullOrEmpty(appType) ||
                    !Enum.TryParse(settings["SETUP_APPLICATION_TYPE"] as string, out parsedType))
                {
                    try
                    {
                        int numericAppTypes = Convert.ToInt32(settings[settingKey]);
                        parsedType = (ApplicationTypes)numericAppTypes;
                    }
                    catch (InvalidCastException)
                    {
                        // NOP - we couldn't cast it to an int so use defaults.
                    }
                    catch (FormatException)
                    {
                        // NOP - we couldn't cast it to an int so use defaults.
                    }
                }
            }

            PersistedAppType = parsedType;
            return PersistedAppType;
        }

        /// <summary>
        /// Accepts StateVersion stored either as a Version or as text; a missing or unparsable
        /// value counts as 1.0, so the setup is treated as old.
        /// </summary>
        private static Version ExtractPersistenceVersion(IPersistentStateDictionary settings)
        {
            Version version;
            if (!settings.TryGetValue("StateVersion", out version))
            {
                string s;
                if(!settings.TryGetValue("StateVersion", out s))
                {
                    return new Version(1, 0);  //Dummy Version in case we are desperate, indicating oldness.
                }
                Version v;
                if (!Version.TryParse(s, out v))
                {
                    return new Version(1, 0);
                }
                return v;
            }
            return version;
        }

        /// <summary>
        /// Assigning FileName also re-targets the persister and sets status, which Load's frame
        /// count and NumFrames rely on.
        /// </summary>
        public void Load(string fileName)
        {
            FileName = fileName; //Sets _currentWorkingFile. 
            Load();
        }

        public void Save(string fileName, AppendOverwrite overWrite)
        {
            // Stop current operation if the source is starting.
            if (_sourceStartStop.Status == DataSourceStatus.Running)
            {  // When this happens we do need to stop the source before we can manipulate the buffer.
                _sourceStartStop.Stop();
            }

            if (string.IsNullOrEmpty(fileName))
            {
                _callbackImp.CallAll(cb => cb.DataManagerSaveError(this));
            }
            else
            {
                // Save to current working file
                _currentWorkingFile = fileName;
                _status = FileManagerStatus.SAVING;
                _callbackImp.CallAll(cb => cb.DataManagerWorking(this));

                // The persister must target the new file before its frame count is read.
                _persister.Set(_currentWorkingFile);

                ulong numFrames = _persister.NumFramesPersisted;
                if (overWrite == AppendOverwrite.Overwrite)
                {
                    if (_currentWorkingFile != string.Empty && new FileInfo(_currentWorkingFile).Exists)
                    {
                        _status = FileManagerStatus.APPEND_OVERWRITE;
                        _failedFileName = _currentWorkingFile;
                        _callbackImp.CallAll(cb => cb.DataManagerSaveError(this));
                        _callbackImp.CallAll(cb => cb.DataManagerWorking(this));
                        return;
                    }
                    overWrite = AppendOverwrite.Configuration; // All settings - No data
                }
                if (overWrite == AppendOverwrite.Configuration)
                {
                    IPersistentStateDictionary mvmApplicationState = _mainApp.GetState();
                    TranslateStatus(_persister.WriteSetup(mvmApplicationState));
                    if (_status != FileManagerStatus.SUCCESS)
                    {
                        base.Save(_currentWorkingFile);
                        _failedFileName = _currentWorkingFile;
                        _callbackImp.CallAll(cb => cb.DataManagerSaveError(this));
                        _callbackImp.CallAll(cb => cb.DataManagerWorking(this));
                        return;
                    }
                    // A fresh setup write makes frame keys start at 1; a mode that is neither
                    // Overwrite nor Configuration keeps the persister's count so new frames follow
                    // the existing ones.
                    numFrames = 0; // Do not overwrite settings.
                }

                int sequence = _startingFbSlot;
                ulong bufferSize = (ulong)CurrentFrameBufferSize;

                // Without a range the whole buffer is saved, starting from the current frame slot.
                if (_startingKey == 0)
                {   // Normal Mode - Save entire buffer.
                    _numToLoad = bufferSize;
                    sequence = CurrentFrame;
                }

                ulong numFramesToSave = Math.Min(_numToLoad, bufferSize);

                // verify the sequence # is valid.
                sequence = Math.Max(sequence, 1);
                // The start slot is clamped to at least 1 and reduced into the buffer. Example:
                // start 150 with a 100-slot buffer becomes 50.
                if (sequence > (int)bufferSize)
                {
                    sequence = sequence % (int)bufferSize;
                }

                // This serializes and writes all FBframes to file in normal mode.
                DataPercentage = 0;
                double incValue = 100.0/numFramesToSave;
                ulong framesWritten = 0ul;
                for (ulong i = 1; i <= numFramesToSave; ++i)
                {
                    IPersistentStateDictionary settings = new PersistentStateDictionary();
                    IFrame frame = _frameBuffer.GetFrame(sequence);
                    // Empty slots still advance the progress and the slot but write no key, so
                    // keys stay consecutive while the file may hold fewer frames than
                    // numFramesToSave.
                    if (!frame.HasData)
                    {
                        // Skip this one - but it may begin the buffer rather than end the buffer - cater for both
                        // by including a remainder.
                        DataPercentage += incValue;
                        if (++sequence > CurrentFrameBufferSize) sequence = 1; 
                        continue;
                        
                    }
                    
                    var f1Frame = frame as Frame;
                    if (f1Frame != null)
                    {
                        f1Frame.FrameDataStorageType = DataType;
                    }

                    // Each frame is written as its own one-entry dictionary keyed by its number;
                    // framesWritten counts only written frames. Example: appending to a file
                    // holding 10 frames writes keys "11", "12" and so on.
                    settings[(++framesWritten + numFrames).ToString()] = frame.GetState();
                    PersisterStatus stat = _persister.WriteFrame(settings);
                    TranslateStatus(stat);
                    // A failed write drops the file from the in-memory recent list, without
                    // persisting it, and reports the error.
                    if (stat != PersisterStatus.GOOD)
                    {
                        _recentFiles.Remove(_currentWorkingFile);
                        _failedFileName = _currentWorkingFile;
                        _callbackImp.CallAll(cb => cb.DataManagerSaveError(this));
                        _callbackImp.CallAll(cb => cb.DataManagerWorking(this));
                        return;
                    }

                    // This is where we will update the progress bar.
                    DataPercentage += incValue;
                    _callbackImp.CallAll(cb => cb.FrameProcessed(this));

                    if (++sequence > CurrentFrameBufferSize) sequence = 1;
                }

                // Save as recent file.
                base.Save(fileName);
                _settingsHelper.WriteStringList("Recent_DataFileList", _recentFiles);
                _settingsHelper.Persist();

                _callbackImp.CallAll(cb => cb.DataManagerWorking(this));
            }
        }

        #region IDataManager Members

        public string FileName
        {
            get { return _currentWorkingFile; }
            set
            {
                // Assigning a path re-targets the persister at once and resets status: SUCCESS if
                // the file exists, DOESNT_EXIST for an empty or missing path, which clears any
                // earlier error.
                _currentWorkingFile = value;
                _persister.Set(_currentWorkingFile);
                _status = FileManagerStatus.SUCCESS;
                if (_currentWorkingFile == string.Empty || !new FileInfo(_currentWorkingFile).Exists)
                {
                    _status = FileManagerStatus.DOESNT_EXIST; // The File does NOT exist - who knows how we got here.
                }
            }
        }

        public ulong NumFrames
        {
        get
        {
            // Returns zero unless status is SUCCESS, LOADING, SAVING or INCOMPATIBLE_APPTYPE, so
            // after an error the persister is not asked for a count; RetrieveFrame then rejects
            // every key.
            _numFrames = 0;
            if(_status == FileManagerStatus.SUCCESS ||
                _status == FileManagerStatus.LOADING ||
                _status == FileManagerStatus.SAVING ||
                _status == FileManagerStatus.INCOMPATIBLE_APPTYPE)
            {
                _numFrames = _persister.NumFramesPersisted;
            }
            return _numFrames;
        }
        }

        /// <summary>
        /// Sets the range the next Load or Save uses: first file key, frame count and first 1-based
        /// buffer slot. A start of zero requests the whole file or buffer.
        /// </summary>
        public void SetRange(ulong start, ulong count, int fbSlot)
        {
            _startingKey = start;
            _numToLoad = count;
            _startingFbSlot = fbSlot;
        }

        /// <summary>
        /// Walks the same 1-based slot sequence as Load's protection check and, when a slot in the
        /// range is write-protected, sets the buffer's WriteProtectOn flag to false.
        /// </summary>
        public void ClearRange()
        {
            List<int> currentProtectList = _frameBuffer.WriteProtectList;
            int bufferSize = CurrentFrameBufferSize;
            int nextVacantSlot = _startingFbSlot;

            for (int i = (int)_numToLoad; i > 0; --i)
            {
                int newMemLocation = nextVacantSlot % bufferSize;
                if (newMemLocation == 0) newMemLocation = bufferSize;
                if (currentProtectList.Contains(newMemLocation))
                {
                    IFrame frame = _frameBuffer.GetFrame(newMemLocation);
                    _frameBuffer.WriteProtectOn = false;
                }
                nextVacantSlot++;
            }
        }

        /// <summary>
        /// Progress from 0 toward 100, reset at the start of each frame loop and raised by 100
        /// divided by the frame count at each step.
        /// </summary>
        public double DataPercentage { get; private set; }

        public int CurrentFrame
        {
            get { return _frameBuffer.CurrentFrameNum; }
        }

        /// <summary>
        /// When true, Load applies the persisted setup to the main application; when false only
        /// frames are loaded and the master statistic is reset afterwards. BufferSize reads from
        /// the file only when this is true.
        /// </summary>
        public bool LoadSettings { get; set; }

        /// <summary>
        /// The buffer size of the application that persisted this setup (not necessarly the current buffer size). Note that this will return the current frame buffer size
        /// if the buffer size persisted as part of the file is zero
        /// </summary>
        public int BufferSize
        {
            get
            {
                if (!LoadSettings) return CurrentFrameBufferSize;
                // Re-targets the persister at the working file as a side effect.
                _persister.Set(_currentWorkingFile);
                int size = _persister.PersistedFrameBufferSize;
                return size == 0 ? CurrentFrameBufferSize : size;
            }
        }

        /// <summary>The ApplicationType of the application that persisted the setup</summary>
        public ApplicationTypes PersistedAppType { get; private set; }

        #endregion

        #region Private Methods

        private FileManagerStatus RetrieveFrame(ulong frameNum, IFrame frame)
        {
            // Keys are 1-based and bounded by NumFrames, which is zero unless status is one of the
            // values NumFrames accepts.
            if (frameNum < 1 || frameNum > NumFrames) return FileManagerStatus.ParamInvalid;  // bogus incoming value.
            IPersistentStateDictionary settings = new PersistentStateDictionary();
            PersisterStatus ps = _persister.ReadFrame(frameNum, settings);
            frame.SetState(settings);
            return FileManagerStatus.SUCCESS;
        }

        private int CurrentFrameBufferSize
        {
            get { return _frameBuffer.NumFrames; }
        }

        /// <summary>
        /// Copies the stream one byte at a time for its full length, then closes both streams, so
        /// the caller cannot reuse either.
        /// </summary>
        private void TransferFile(Stream inStream, Stream outStream)
        {
            byte byteValue;
            for (var i = 0; i < inStream.Length; i++)
            {
                byteValue = (byte) inStream.ReadByte();
                outStream.WriteByte(byteValue);
            }
            inStream.Close();
            outStream.Close();
        }

        /// <summary>
        /// Prefers VERSION_NUMBER stored as text, then ApplicationVersion stored as a Version; with
        /// neither it returns null, which Load's comparison does not treat as newer.
        /// </summary>
        private Version PersistedApplicationVersion(IPersistentStateDictionary settings)
        {
            if (!settings.ContainsKey("VERSION_NUMBER"))
            {
                if(!settings.ContainsKey("ApplicationVersion"))
                {
                    return null;
                }
                return settings["ApplicationVersion"] as Version;
            }
            else
            {
                // Yes this is an odd twisting and unwrapping of a 2.2 ApplicationInfo.VersionInfo.FileVersion class to 
                // turn it into a string to turn it back into a version.
                return new Version(settings["VERSION_NUMBER"] as string);
            }
        }

        #endregion

        #region ISupportServerChange Members(IDataManager) 

        /// <summary>
        /// Registration is locked on the collection, and the callback is cast to IDataManagerChange
        /// before it is added.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.AddCallback(callback as IDataManagerChange);
            }
        }

        /// <summary>
        /// Removal takes the same lock and cast as AddCallback.
        /// </summary>
        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbackImp)
            {
                return _callbackImp.RemoveCallback(callback as IDataManagerChange);
            }
        }

        public void EventRefresh(IServerChange callback)
        {
            
        }


        #endregion

        /// <summary>
        /// Collaborators resolved once in the constructor.
        /// </summary>
        private readonly IPersistSettings _persister;
        private readonly IFrameBuffer _frameBuffer;
        private readonly ICoreLogicTrunk _dsTrunk;
        private readonly ISettingsHelper _settingsHelper;
        private readonly IPersistentUpdate _mainApp;
        private readonly ISourceStartStop _sourceStartStop;
        private readonly IMasterStatistic _masterStatistic;

        /// <summary>
        /// Last count returned by NumFrames.
        /// </summary>
        private ulong _numFrames;
        /// <summary>
        /// First file key for the next Load; zero means no range was set, and a full load changes
        /// it to 1.
        /// </summary>
        private ulong _startingKey;
        /// <summary>
        /// Number of frames for the next load or save; capped at the buffer size when used.
        /// </summary>
        private ulong _numToLoad;
        /// <summary>
        /// First 1-based buffer slot of the range.
        /// </summary>
        private int _startingFbSlot;

        /// <summary>
        /// Collection that every notification goes through; it is also the lock object for
        /// registration.
        /// </summary>
        private readonly ServerChangeCollection<IDataManagerChange> _callbackImp;

        private readonly IApplicationInfo _appInfo;
    }
}
