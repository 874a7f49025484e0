using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Setup;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Fenreria.Setup
    {  
    /// <summary>
    /// Ties setup files to the running application and stores each data source's settings and panel
    /// visibility across data-source changes. The constructor throws if any required trunk
    /// interface is missing.
    /// </summary>
    public abstract class SetupManager : FileManager, ISetupManager, ISupportServerChange
    {
        #region Private Variables

        protected ICoreLogicTrunk _trunk;                    // the trunk object for this BeamGage/BeamMic application
        protected IPersistSettings _persister;                             // reference to the persister in the trunk
        protected bool _loadingSetup;                           // true when the Load command was executed
        protected bool _ignoreDSChangeEvents;                   // set to ignore a DataSource change episode
        protected ApplicationTypes _persistedType;              // this is what the setup was saved as - it may be different from the current running BeamGage application
        protected bool _loadingDefault;                         // true when the last load was a default (due to an error, brand new salved file or no setup file
        protected ServerChangeCollection<ISetupManagerChange> _callbackImp;
        protected bool _dsChangeFailed;                         // notes the char the DataSourceChange has failed.  (Reset on any call to DS.Connect)
        protected ISourceStartStop _sourceStartStop;
        protected EvsaLix.Application.IApplicationInfo? _appInfo;
        protected IPersistentUpdate _mainApplication;					    // basically pointer to main appllication, and can reset it's state
        protected ISettingsHelper _settingsHelper;              // Supports settings persistence
        protected ISourceSelectConnect _sss;    //  Source selection and connection interface
        protected ICoreLogicTrunk _DsTrunk;
        private readonly IProcessAPI _process;
        private bool _saving;
        private readonly IManageRibbonVisibility _dsManager;

        #endregion

        public abstract void Load(string fileName, bool loadDefaultOnFailure);

        protected SetupManager(ICoreLogicTrunk trunk, IManageRibbonVisibility dsManager = null)
        {
            _trunk = trunk;
            _dsManager = dsManager;
            _settingsHelper = _trunk.GetInterfaceX("SETTINGS_HELPER") as ISettingsHelper;
            if (_settingsHelper == null)
                throw new InvalidOperationException("SetupManager was unable to find a SettingsHelper");

            _persister = _trunk.GetInterfaceX("BG_PERSISTER") as IPersistSettings;
            if (_persister == null)
                throw new InvalidOperationException("SetupManager was unable to find a Persister");

            _mainApplication = _trunk.GetInterfaceX("MAIN_APPLICATION") as IPersistentUpdate;
            if (_mainApplication == null)
              throw new InvalidOperationException("SetupManager was unable to find a BeamGage application");

            _process = _trunk.GetInterfaceX("PROCESS") as IProcessAPI;
            if (_process == null)
                throw new InvalidOperationException("SetupManager was unable to find an API to enumerate processes");

            _DsTrunk = (_mainApplication as ICoreLogicTrunk)?.GetInterfaceX("DATA_SOURCE_TRUNK") as ICoreLogicTrunk;
            if (_DsTrunk == null)
                throw new InvalidOperationException("SetupManager was unable to extract the DataSourceTrunk from the main app");

            _sss = _DsTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISourceSelectConnect;
            if (_sss == null)
                throw new InvalidOperationException("No SourceSelectConnect found in the DataSourceTrunk");

            _sourceStartStop = _DsTrunk.GetInterfaceX("START_STOP_SOURCE") as ISourceStartStop;
            if (_sourceStartStop == null)
                throw new InvalidOperationException("No StartStopSource found in the DataSourceTrunk");

            _appInfo = _trunk.GetInterface<IApplicationInfo>("APPLICATION_INFO");
            // Overrides the Personal-folder default set by FileManager, so CurrentWorkingDir falls
            // back to the application's setup directory.
            _defaultDir = _appInfo.SetupFileInfo.DefaultDirectory;

            DataSourceChangeRouter router = new DataSourceChangeRouter();
            router.DSChanging += StoreCurrentDSToIso;
            router.DSChanged += RestoreToCurrentDSFromIso;
            router.DSChangeFailed += DSChangeFailed;
            // DSChanging saves the outgoing source, DSChanged restores the incoming one, and
            // DSChangeFailed reports errors to the callbacks.
            if (!_sss.AddCallback(router))
                throw new InvalidOperationException("SetupManager was unable to register for DataSourceChangeEvents");

            _callbackImp = new ServerChangeCollection<ISetupManagerChange>();

            // The status must be Loaded before the list is read, because InsertFile only adds
            // entries while the status is Loaded or SaveError.
            _status = FileManagerStatus.SUCCESS;
            _settingsHelper.ReadStringList("recent_setup", _recentFiles);
            // Blank entries are dropped and the rest normalised to full paths, so Remove in
            // InsertFile matches duplicates reliably.
            _recentFiles = _recentFiles.Where(f => !string.IsNullOrWhiteSpace(f)).Select(f => Path.GetFullPath(f)).ToList();
            _loadingDefault = _settingsHelper.ReadBoolean("loading_default_setup");

            // Runs last, after the persister has been obtained.
            CleanIsolatedStorageBeforeSetup();
        }


        #region private helpers

        #region callbacks

        private void StoreCurrentDSToIso(object sender)
        {
            ISourceSelectConnect? ss = sender as ISourceSelectConnect;
            if (ss is null)
                throw new Exception("Expecting an ISourceSelectConnect");

            IDSInfo? currentDataSource = ss.DataSourceInfo;
            if (currentDataSource is null)
                return;

            // Store the current DS object into Isolated storage.
            _persister.Set(currentDataSource);

            //
            // store the current DS settings into isolated storage as well.
            //
            IPersistent? ps;
            try
            {
                ps = ss.RawDataSourceTrunk as IPersistent;
            }
            catch (Exception)
            {
                return;
            }

            // Visibility is always written, even if empty, so a restore finds the key.
            // RAW_DATASOURCE is only written when the source supports IPersistent.
            IPersistentStateDictionary? dataDictionary = new PersistentStateDictionary();
            IPersistentStateDictionary? visibilityDictionary = new PersistentStateDictionary();

            // if there is a MainApplication, get the ribbon visibility.
            if (Application.Current is not null)
            {
                if (_dsManager is not null)
                {
                    visibilityDictionary = _dsManager.DSVisibleRibbons(_trunk.GetInterfaceX("MAIN_APPLICATION") as IBeamGage);
                }
            }

            // does the previous DS even support Persist ?
            if (ps is not null)
           {  
                 dataDictionary.Add("RAW_DATASOURCE", ps.GetState());
            }

            dataDictionary.Add("SOURCE_PANEL_VISIBILITY", visibilityDictionary);
            
            _persister.WriteSetup(dataDictionary);
        }

        private void RestoreToCurrentDSFromIso(object sender)
        {
            if (_ignoreDSChangeEvents)
                return;

            ISourceSelectConnect? ss = sender as ISourceSelectConnect;
            if (ss is null)
                throw new Exception("Expecting an ISourceSelectConnect");

            IDSInfo currentDataSource = ss.DataSourceInfo;

            // A source other than "FileConsole" with no setup-file load under way is treated as a
            // first use, and is started once its settings are restored or found to be absent.
            bool firstTimeDataSource = currentDataSource.DataSourceName != "FileConsole" && _currentWorkingFile == string.Empty;

            // This is all that this can do here.  The remaining DS info info will be stored into the CLT and then the DS will respond
            // by restoring it's settings to the correct point.

            _persister.Set(currentDataSource);

            IPersistentStateDictionary state = new PersistentStateDictionary();
            // If no stored settings exist for this source, nothing is restored, but a first-time
            // source is still started.
            if (_persister.ReadSetup(state) != PersisterStatus.GOOD)
            {
                if (firstTimeDataSource)
                {
                    StartIt();
                }

                return;
            }

            IPersistent? ps = null;

            try
            {
                ps = ss.RawDataSourceTrunk as IPersistent;
            }
            catch
            {
                if (firstTimeDataSource)
                {
                    StartIt();
                }

                return;
            }

            if (state is not null && state["RAW_DATASOURCE"] is IPersistentStateDictionary dictData)
            {
                ps?.SetState(dictData);
            }

            if (state is not null && state["SOURCE_PANEL_VISIBILITY"] is IPersistentStateDictionary visibilityState)
            {
                if (Application.Current is not null)
                {
                    // Panels belong to the UI thread, so the update runs synchronously at Send
                    // priority.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
                    {                           
                        var Panels = ((_mainApplication as IBeamGage)?.SourceControls);
                        if (Panels is not null)
                        {
                            foreach (var panelName in Panels)
                            {
                                // The first word of the panel's text is the key used in the stored
                                // visibility dictionary. Panels with no stored entry are skipped.
                                string[] name = panelName.ToString().Split(' ');
                                try
                                {
                                    if (visibilityState[name[0]] is Visibility vis)
                                    {
                                        panelName.Visibility = vis;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }));
                }
            }

            if (firstTimeDataSource)
            {
                StartIt();
            }
        }

        private void StartIt()
        {
            // An unlicensed source is never started automatically.
            if (!DSIsLicensed())
                return;
            _sourceStartStop.Start();

            // BeamMic also toggles AutoX right after the source starts.
            if (_appInfo.ApplicationType == ApplicationTypes.BeamMic)
            {
                IAutoX? autoX = _DsTrunk.GetInterfaceX("AUTOX") as IAutoX;
                autoX?.ToggleStart();
            }
        }

        private void DSChangeFailed(object sender)
        {
            _dsChangeFailed = true;
            // Starts as LoadFailure and takes the sender's own reason when it gives one. Callbacks
            // are told only when the final status is not Loaded.
            _status = FileManagerStatus.DS_ERROR;

            // see if there is an error because the DS could not be connected
            if (sender is ISourceSelectConnectFailed ssf)
            {
                _status = ssf.ReasonForFailure;
            }

            if (_status != FileManagerStatus.SUCCESS)
            {
                _callbackImp.CallAll(cb => cb.SetupManagerLoadError(this));
            }
        }

        #endregion      // callbacks

        // it is assumed the Load was called on this setup manager's persister for writing
        // and the filename is the name of the file to write to

        protected void Save(String fileName, Boolean doingData)
        {
            _status = FileManagerStatus.SUCCESS;

            if (String.IsNullOrEmpty(fileName))
            {
                _saving = false;
                throw new ArgumentException("A file name must be supplied");
            }

            // _loadingDefault is cleared only while SetupManagerWorking callbacks run, so they see
            // a non-default state, and it is restored before the write result is known.
            Boolean saveDefault = _loadingDefault;
            _loadingDefault = false;

            _currentWorkingFile = fileName;
            _status = FileManagerStatus.SAVING;
            _callbackImp.CallAll(cb => cb.SetupManagerWorking(this));           // let App clean up / shut down gracefully
            _loadingDefault = saveDefault;

            _persister.Set(fileName);                                           // The persister is holding the filename for the underlying writing

            // The persister must hold the target file name before WriteSetup, because it writes to
            // whatever name it was last given.
            PersisterStatus persisterStatus = _persister.WriteSetup(_mainApplication.GetState());

            TranslateStatus(persisterStatus);

            switch (persisterStatus)
            {
                case PersisterStatus.GOOD:            // All is well with the world, add it to the recent files lists
                    // Only a successful write clears the default-setup flag, both in memory and in
                    // stored preferences.
                    _settingsHelper.WriteBoolean("loading_default_setup", false);           // not loading default, IF you are able to save the current settings
                    _loadingDefault = false;
                    break;
                case PersisterStatus.FAILURE:
                    _saving = false;
                    _callbackImp.CallAll(cb => cb.SetupManagerSaveError(this));
                    break;

                default:
                    _saving = false;
                    _callbackImp.CallAll(cb => cb.SetupManagerSaveError(this));
                    break;
            }

            // The recent list is updated after any outcome, but InsertFile only adds the name when
            // TranslateStatus left the status Loaded or SaveError.
            base.Save(_currentWorkingFile);       // AddSetupToList arguments - Base Class

            // failure to write to these settings currently has no error management.

            _settingsHelper.WriteStringList("recent_setup", _recentFiles);
            // The recent list is written and flushed to disk on every save.
            _settingsHelper.Persist();

            // this ensures that it doesn't think the file came from a load
            _currentWorkingFile = string.Empty;
            _callbackImp.CallAll(cb => cb.SetupManagerWorking(this));           // let App clean up / shut down gracefully
        }

        // checks to see if the current running application has the correct DS for the file 

        protected bool DSIsLicensed()
        {
            IRawDataSourceLicense? licenseState = null;

            ICoreLogicTrunk? rawTrunk = _DsTrunk.GetInterfaceX("RAW_DATA_SOURCE_TRUNK") as ICoreLogicTrunk;

            if (rawTrunk is null)
                return true;

            try
            {
                licenseState = rawTrunk.GetInterfaceX("LICENSING") as IRawDataSourceLicense;

                // A raw trunk without a licensing interface counts as licensed, but an exception
                // while querying counts as unlicensed.
                return licenseState == null || licenseState.IsLicensed(_appInfo.ApplicationType);
            }
            catch (Exception)
            {
              return false;
            }
        }

        private void CleanIsolatedStorageBeforeSetup()
        {
            bool alreadyFound = false;
            List<string> list = _process.EnumerateProcesses();

            foreach (string processName in list)
            {

                bool found = processName.Contains("BeamGage");

                // The second process whose name contains "BeamGage" means another instance shares
                // isolated storage, so it is left untouched.
                if (alreadyFound & found)     // This is the second process so don't do this
                    return;

                alreadyFound = alreadyFound | found;
            }

            // no other process was found, so we can clear out ISO storage.

            _persister.ClearIso();

        }

        protected void TransferFile(Stream inStream, Stream outStream)
        {
            // Copies byte by byte for the full input length and always closes both streams, so
            // callers must not reuse them.
            for (int i = 0; i < inStream.Length; i++)
            {
                outStream.WriteByte((byte)inStream.ReadByte());
            }

            inStream.Close();
            outStream.Close();
        }

        #endregion

        public override void Save(string fileName)
        {
            // Guards against re-entry, for example a callback inside Save triggering another save.
            if (!_saving)
            {
                _saving = true;
                this.Save(fileName, false);
                _saving = false;
            }
        }


        // Pattern contract states that it should load the default working file

        public override void Load()
        {
            Load(CurrentWorkingFile, true);
        }

        public override String CurrentWorkingFile
        {
            get
            {
                // Returns empty after a default load or a failed recent file. The failure name is
                // cleared on read, so only the next call is affected.
                if (_loadingDefault || _failedFileName != String.Empty) // reset after every use -- failure happens first, then clear
                {
                    _failedFileName = String.Empty;
                    return String.Empty;
                }

                return base.CurrentWorkingFile;
            }
        }

        public void AddSetupToList()
        { 
            // Adds the current working file to the top of the recent list without loading it.
            base.Load();
        }

        // this checks the current state with what is in the CurrentWorkingFile.
        // if there are differences it returns true

        public bool StatesDiffer()
        {
            // if there is no setup file, then of course they are different
            if (CurrentWorkingFile == string.Empty)
                return true; 

            IPersistentStateDictionary diskSetup = new PersistentStateDictionary();

            // Redirects the persister to the working file, so a later write needs the persister
            // set again.
            _persister.Set(CurrentWorkingFile);

            if (_persister.ReadSetup(diskSetup) != PersisterStatus.GOOD)
                return true;


            PersistentStateDictionaryComparer comp = new PersistentStateDictionaryComparer();
            var (areEqual, differenceString)   = comp.Compare(diskSetup, _mainApplication.GetState());
            if (!areEqual)
            {
                // DifferenceString is only updated when the states differ, so it may hold text
                // from an earlier comparison.
                DifferenceString = differenceString;
            }
            return !areEqual;

        }

        #region Properties

        // interfaces needed by UI or external processes

        public String DifferenceString { get; private set; } = String.Empty;

        public IDSInfo FailedDataSource => _sss.DataSourceInfo;
        
        public ApplicationTypes PersistedAppType => _persistedType;
        
        public bool LoadedDefault => _loadingDefault;
        
        public bool LoadingSetup => _loadingSetup;
      

            #endregion

        #region ISupportServerChange Implementation

        // NOTE - there is no call to subordinates EventRefresh

        public bool AddCallback(IServerChange callback)
        {
            // A callback that is not an ISetupManagerChange is passed on as null.
            return _callbackImp.AddCallback(callback as ISetupManagerChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbackImp.RemoveCallback(callback as ISetupManagerChange);
        }
        public void EventRefresh(IServerChange callback)
        {
        }

        #endregion

    }

}
