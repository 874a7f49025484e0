/*
 * Loads a saved setup file into the application, and falls back to an embedded default setup when
 * the file cannot be read, or was written for an incompatible application type or a newer file
 * version. Load does all the work: it stops a running data source, reads the file through the
 * persister, and checks the type and version with the private helpers. It then may swap in the
 * default resource, applies the settings, saves the recent-file list and default flag, and
 * restarts the source. It shares the inherited flags _loadingSetup, _ignoreDSChangeEvents,
 * _loadingDefault and _dsChangeFailed, setting them on entry and clearing them at the end.
 */
using System;
using System.IO;
using System.Reflection;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.Setup;
using Fenreria.Setup;
using Fenreria.TreePattern.Interfaces;

namespace BG.Setup
{
    public class BGSetupManager : SetupManager
    {
        public BGSetupManager(ICoreLogicTrunk trunk, Fenreria.Interfaces.DataSource.IManageRibbonVisibility dsManager = null) : base(trunk, dsManager)
        {
        }

        /// <summary>
        /// loadDefaultOnFailure decides whether a failed or refused file is replaced by the
        /// embedded default setup or leaves the current state untouched.
        /// </summary>
        public override void Load(string fileName, bool loadDefaultOnFailure)
        {
            // Data source change events are ignored from here until the end of the method, where
            // these flags are cleared.
            _loadingSetup = true;
            _ignoreDSChangeEvents = true;
            _currentWorkingFile = fileName;
            _failedFileName = string.Empty;

            // An empty name is accepted: it reads as a failed load, and no load error callback is
            // raised for it at the check further down.
            if (fileName == null)
            {
                throw new ArgumentException("A file name must be supplied");
            }
            // The source is stopped before reading; it is started again at the end only when every
            // condition of the final check holds.
            if (_sourceStartStop.Status == Fenreria.Interfaces.DataSourceManager.DataSourceStatus.Running)
            {
                _sourceStartStop.Stop();
            }

            // _loadingDefault is false while SetupManagerWorking listeners run, then restored; the
            // next read overwrites it anyway.
            bool prevStartupState = _loadingDefault;
            _loadingDefault = false;

            _persister.Set(fileName);
            _status = FileManagerStatus.LOADING;
            _callbackImp.CallAll(cb => cb.SetupManagerWorking(this));
            _loadingDefault = prevStartupState;

            IPersistentStateDictionary settings = new PersistentStateDictionary();
            PersisterStatus status = _persister.ReadSetup(settings);
            // Any persister status other than GOOD counts as a load that needs the defaults.
            _loadingDefault = status != PersisterStatus.GOOD;
            _persistedType = ApplicationTypes.Standard;

            if (status == PersisterStatus.GOOD)
            {
                _persistedType = ExtractApplicationType(settings);
                Version version = ExtractFileVersion(settings);
                // Example: a Standard application with file version 3.0 accepts a Microscope file
                // of version 2.0. It refuses a Profiler file of any version, and a Standard file
                // of version 3.1.
                bool settingsAreVersionCompatible = SettingsAreValidForApplicationType(_appInfo.ApplicationType, _persistedType) && version <= _appInfo.VersionInfo.FileVersion;
                if (!settingsAreVersionCompatible)
                {
                    _failedFileName = fileName;
                    _recentFiles.Remove(_failedFileName);
                    _status = FileManagerStatus.INCOMPATIBLE_APPTYPE;
                    _callbackImp.CallAll(cb => cb.SetupManagerLoadError(this));
                    // After a refusal the defaults are used only if the caller asked for them, and
                    // the emptied settings keep anything from the refused file from being applied.
                    _loadingDefault = loadDefaultOnFailure;
                    settings = new PersistentStateDictionary();
                }
            }

            if (_loadingDefault)
            {
                _recentFiles.Remove(_currentWorkingFile);
                _failedFileName = _currentWorkingFile;
                // A refused file has already raised its load error, so it is not raised a second
                // time here.
                if (fileName != string.Empty && _status != FileManagerStatus.INCOMPATIBLE_APPTYPE)
                {
                    // Translated first, so that the listeners of the error read what went wrong.
                    TranslateStatus(status);
                    _callbackImp.CallAll(cb => cb.SetupManagerLoadError(this));
                }
                (_mainApplication as Fenreria.Interfaces.Applications.IMVCManager).SetupType = SetupType.Default;
            }

            // Both operands are plain bools, so & gives the same result as &&.
            if (_loadingDefault & loadDefaultOnFailure)
            {
                // Falls back to the current directory if looking up the assembly location throws.
                String path = ".";
                try
                {
                    path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }
                catch (NullReferenceException)
                {
                }
                // The default setups are embedded resources in Fenreria.Setup.dll, loaded from the
                // directory found above.
                Assembly setupAssemb = Assembly.LoadFrom(Path.Combine(path, @"Fenreria.Setup.dll"));
                // The resource is copied to a temporary file so the persister can read it like a
                // user file; the file is disposed after the read.
                using (TempFile temp = TempFile.Create(null))
                {
                    fileName = temp.File;
                    var tempstream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                    // Profiler and Microscope each have their own default resource; every other
                    // type gets the standard one.
                    ApplicationTypes appType = _trunk.GetInterface<IApplicationInfo>("APPLICATION_INFO").ApplicationType;
                    
                    System.IO.Stream setupStream;
                    switch (appType)
                    {
                        case ApplicationTypes.Profiler:
                            setupStream = setupAssemb.GetManifestResourceStream("Fenreria.Setup.Resources.defaultPro.bgSetup");
                            break;
                        case ApplicationTypes.Microscope:
                            setupStream = setupAssemb.GetManifestResourceStream("Fenreria.Setup.Resources.defaultMic.bmSetup");
                            break;
                        default:
                            setupStream = setupAssemb.GetManifestResourceStream("Fenreria.Setup.Resources.defaultStd.bgSetup");
                            break;
                    }

                    using (setupStream)
                    {
                        TransferFile(setupStream, tempstream);

                    }
                    _persister.Set(fileName);
                    status = _persister.ReadSetup(settings);
                    // Setting SUCCESS here lets the apply step below run when defaults replaced a
                    // refused file.
                    _status = FileManagerStatus.SUCCESS;
                }
            }

            // A refused file that was not replaced by the defaults applies nothing and keeps its
            // error status.
            if (status == PersisterStatus.GOOD && _status != FileManagerStatus.INCOMPATIBLE_APPTYPE)
            {
                // SetState comes before UpdateState, and both receive the same dictionary.
                _mainApplication.SetState(settings);
                _mainApplication.UpdateState(settings);
                (_mainApplication as Fenreria.Interfaces.Applications.IMVCManager).SetupType = SetupType.UserSaved;
                _status = FileManagerStatus.SUCCESS;
            }

            // When defaults were loaded, the data source subsystem is also reset with empty state.
            if (_loadingDefault & loadDefaultOnFailure)
            {
                (_sss as IPersistentUpdate).SetState(new PersistentStateDictionary());
                (_sss as IPersistentUpdate).UpdateState(new PersistentStateDictionary());
            }

            // Only a setup that loaded without falling back is added to the recent list.
            if (!_loadingDefault)
            {
                AddSetupToList();
            }
            if (!_dsChangeFailed)
            {
                // The default flag is not stored when a data source change failed during the load.
                _settingsHelper.WriteBoolean("loading_default_setup", _loadingDefault);
            }
            _settingsHelper.WriteStringList("recent_setup", _recentFiles);
            _settingsHelper.Persist();

            _currentWorkingFile = String.Empty;

            _callbackImp.CallAll(cb => cb.SetupManagerWorking(this));

            if (_sss.RawDataSourceTrunk != null && //we have a RDS trunk
                !_sss.DataSourceInfo.IsFileConsole() && //and the DS is not FileConsole
                DSIsLicensed() && //and the license is valid
                !_dsChangeFailed) //and no DS change has failed
            {
                _sourceStartStop.Start();
                // A microscope that fell back to defaults also has AutoX switched on if it is off.
                if (_loadingDefault && _appInfo.ApplicationType == ApplicationTypes.Microscope)
                {
                    var autoX = (IAutoX)_DsTrunk.GetInterfaceX(Fenreria.Interfaces.DataSource.DataSourceInterfaces.AUTOX.ToString());
                    if (!autoX.AutoXOn)
                    {
                        autoX.ToggleStart();
                    }
                }
            }
            // The flags set on entry, and any data source change failure, are cleared for the next
            // load.
            _ignoreDSChangeEvents = false;
            _dsChangeFailed = false;
            _loadingSetup = false;
        }

        /// <summary>
        /// Returns Profiler when the key is absent. A stored name such as "Standard" is parsed
        /// first; otherwise the value goes through Convert.ToInt32, so a stored integer 2 becomes
        /// enum value 2. A failed name parse leaves the enum's zero value, which is returned if the
        /// conversion then throws.
        /// </summary>
        private static ApplicationTypes ExtractApplicationType(IPersistentStateDictionary settings)
        {
            ApplicationTypes appType = ApplicationTypes.Profiler;
            string appTypeKey = ApplicationVersionState.SETUP_APPLICATION_TYPE.ToString();
            if (!settings.ContainsKey(appTypeKey))
                return appType;

            var appTypeValue = (settings[appTypeKey] as string);
            if (!String.IsNullOrEmpty(appTypeValue))
            {
                if (Enum.TryParse((settings[ApplicationVersionState.SETUP_APPLICATION_TYPE.ToString()] as string), out appType))
                    return appType;
            }
            try
            {
                int appInt = Convert.ToInt32(settings[appTypeKey]);
                appType = (ApplicationTypes)appInt;
            }
            catch (InvalidCastException)
            {
            }
            catch (FormatException)
			{
            }
            return appType;
        }

        /// <summary>
        /// Accepts the version stored either as a Version object or as a parsable string such as
        /// "2.3". Otherwise it returns 1.0, which passes the version check for any application file
        /// version of 1.0 or higher.
        /// </summary>
        private static Version ExtractFileVersion(IPersistentStateDictionary settings)
        {
            Version fileVersion;
            if (settings.TryGetValue("StateVersion", out fileVersion))
            {
                return fileVersion;
            }

            string fileVersionString;
            if (settings.TryGetValue("StateVersion", out fileVersionString))
            {
                if (Version.TryParse(fileVersionString, out fileVersion))
                {
                    return fileVersion;
                }
            }

            return new Version(1, 0);
        }

        /// <summary>
        /// Microscope accepts only Microscope files, Standard accepts Standard or Microscope, and
        /// Profiler accepts all three. Any other type accepts Profiler or Standard. Cases that
        /// break out of the switch return false.
        /// </summary>
        private bool SettingsAreValidForApplicationType(ApplicationTypes actualType, ApplicationTypes persistedType)
        {
            switch (actualType)
            {
                case ApplicationTypes.Microscope:
                    return (persistedType == ApplicationTypes.Microscope);
                case ApplicationTypes.Standard:
                {
                    if (persistedType == ApplicationTypes.Standard || persistedType == ApplicationTypes.Microscope)
                        return true;
                    break;
                }
                case ApplicationTypes.Profiler:
                {
                    if (persistedType == ApplicationTypes.Standard || persistedType == ApplicationTypes.Microscope || persistedType == ApplicationTypes.Profiler)
                        return true;
                    break;
                }
                default:
                    return persistedType == ApplicationTypes.Profiler || persistedType == ApplicationTypes.Standard;
            }
            return false;
        }
    }
}
