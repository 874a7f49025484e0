using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using EvsaLix;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Setup;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.Configuration
{
    /// <summary>
    /// Reads and writes setup files through the program's persister: the state that the program's parts store under
    /// "Setup", and the connected data source's own state beside it.
    /// </summary>
    public class SetupPersistenceManager : ISetupPersistenceManager
    {
        public const string StateKey = "Setup";

        public SetupPersistenceManager(IPersistenceFactory persistenceFactory, IPersistSettings persister,
            IDataSourceController dataSourceController, IStateBroadcaster stateBroadcaster)
        {
            PersistenceFactory = persistenceFactory;
            // persistenceFactory may be null; the other arguments may not.
            Persister = persister ?? throw new ArgumentNullException(nameof(persister));
            DataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            StateBroadcaster = stateBroadcaster ?? throw new ArgumentNullException(nameof(stateBroadcaster));
        }

        protected IPersistenceFactory PersistenceFactory { get; }

        protected IPersistSettings Persister { get; }

        public IStateBroadcaster StateBroadcaster { get; }

        public IDataSourceController DataSourceController { get; }

        public IFileSystem FileSystem { get; } = System.IO.FileSystem.Default;

        /// <summary>
        /// This throws IOException when the file cannot be read. If the broadcaster refuses the
        /// state, the data source's state is left untouched.
        /// </summary>
        public void Load(string path, IProgressUpdater progressUpdater)
        {
            var state = GetSavedState(path);
            if (!StateBroadcaster.LoadState(state, StateKey))
            {
                return;
            }

            var dataSource = DataSourceController.CurrentDataSource;
            // GetSavedDataSourceState returns null unless a subclass overrides it, so by default
            // only the broadcaster's state is loaded.
            var dataSourceState = dataSource != null ? GetSavedDataSourceState(dataSource) : null;
            if (dataSourceState != null && DataSourceController.RawDataSourceTrunk is IPersistent persistent)
            {
                persistent.SetState(dataSourceState);
            }
        }

        public void Save(string path, IProgressUpdater progressUpdater)
        {
            // The persister works on the file last set, so Set must come before every read or
            // write.
            Persister.Set(path);
            var status = Persister.WriteSetup(GetStateToSave());
            if (status != PersisterStatus.GOOD)
            {
                throw new IOException($"The setup could not be written to {path}: {status}");
            }
        }

        public void SaveDataSourceState() => GetDataSourceStateToSave();

        /// <summary>
        /// A missing file counts as differing. An existing one is read again on every call and
        /// throws IOException if unreadable.
        /// </summary>
        public bool SetupDiffersFrom(string file) =>
            !File.Exists(file) || !new PersistentStateDictionaryComparer().Compare(GetStateToSave(), GetSavedState(file)).AreEqual;

        /// <summary>
        /// The connected source's own state (its raw data source trunk's).
        /// </summary>
        protected virtual IPersistentStateDictionary GetDataSourceStateToSave() =>
            (DataSourceController.RawDataSourceTrunk as IPersistent)?.GetState();

        protected virtual IPersistentStateDictionary GetSavedDataSourceState(IDSInfo dataSource) => null;

        protected virtual IPersistentStateDictionary GetSavedState(string file)
        {
            // Each read fills a new dictionary.
            var state = new PersistentStateDictionary();
            Persister.Set(file);
            var status = Persister.ReadSetup(state);
            if (status != PersisterStatus.GOOD)
            {
                throw new IOException($"The setup could not be read from {file}: {status}");
            }

            return state;
        }

        protected virtual IPersistentStateDictionary GetStateToSave() => StateBroadcaster.StoreState(StateKey);
    }

    /// <summary>
    /// Reads and writes data files through the program's persister: the state stored under "Data", the setup when
    /// the configuration asks for it, and the frames of the frame buffer. A program gives the load its own form.
    /// </summary>
    public abstract class DataPersistenceManager : IDataPersistenceManager
    {
        public const string StateKey = "Data";

        protected readonly IStateBroadcaster _stateBroadcaster;
        protected readonly IDataSourceController _dataSourceController;
        protected DataPersistenceConfiguration _configuration;

        protected DataPersistenceManager(IPersistenceFactory persistenceFactory, ISetupPersistenceManager setupPersistenceManager,
            IFrameCaptureController frameCaptureController, IPersistSettings persister, IDataSourceController dataSourceController,
            IStateBroadcaster stateBroadcaster)
        {
            PersistenceFactory = persistenceFactory;
            SetupPersistenceManager = setupPersistenceManager ?? throw new ArgumentNullException(nameof(setupPersistenceManager));
            FrameCaptureController = frameCaptureController ?? throw new ArgumentNullException(nameof(frameCaptureController));
            Persister = persister ?? throw new ArgumentNullException(nameof(persister));
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            _stateBroadcaster = stateBroadcaster ?? throw new ArgumentNullException(nameof(stateBroadcaster));
        }

        protected IPersistenceFactory PersistenceFactory { get; }

        protected ISetupPersistenceManager SetupPersistenceManager { get; }

        protected IFrameCaptureController FrameCaptureController { get; }

        protected IPersistSettings Persister { get; }

        public IFileSystem FileSystem { get; } = System.IO.FileSystem.Default;

        public int DataFrameBufferSize => FrameCaptureController.FrameBufferSize;

        /// <summary>
        /// Counts the frames in the file last set on the persister.
        /// </summary>
        public int DataFrameCount => (int)Persister.NumFramesPersisted;

        /// <summary>
        /// The configuration is kept for the next Load(path) or Save(path). Every save clears it.
        /// </summary>
        public void ConfigureNextLoad(DataPersistenceConfiguration configuration) => _configuration = configuration;

        public DataFileDetails GetDataFileDetails(string file)
        {
            Persister.Set(file);
            return new DataFileDetails((int)Persister.NumFramesPersisted);
        }

        public void Load(string path, IProgressUpdater progressUpdater) => LoadCore(path, progressUpdater);

        public void Load(string file, DataPersistenceConfiguration configuration, IProgressUpdater progressUpdater)
        {
            _configuration = configuration;
            LoadCore(file, progressUpdater);
        }

        /// <summary>
        /// Uses the configuration set by ConfigureNextLoad or the last Load, then clears it.
        /// </summary>
        public void Save(string path, IProgressUpdater progressUpdater) => Save(path, _configuration, progressUpdater);

        /// <summary>
        /// Writes the data state, the setup (unless the configuration leaves it out) and the frames from the
        /// configuration's first to its last (all the buffer's without one).
        /// </summary>
        public void Save(string file, DataPersistenceConfiguration configuration, IProgressUpdater progressUpdater)
        {
            try
            {
                // A null configuration includes the setup. The setup save sets the same file, and
                // Set is called again below before the data is written.
                if (configuration == null || configuration.IncludeSetupOrPlayback)
                {
                    SetupPersistenceManager.Save(file, progressUpdater);
                }

                Persister.Set(file);
                Persister.WriteData(_stateBroadcaster.StoreState(StateKey));
                // Frame numbers start at 1, and the last is capped at the buffer size. For
                // example, FirstFrame 3, LastFrame 10, FrameInterval 3 and a buffer of 8 write
                // frames 3 and 6, with progress 1/6 then 4/6. An interval below 1 is treated as 1.
                var first = configuration?.FirstFrame ?? 1;
                var last = Math.Min(configuration?.LastFrame ?? FrameCaptureController.FrameBufferSize, FrameCaptureController.FrameBufferSize);
                for (var frameNumber = first; frameNumber <= last; frameNumber += Math.Max(1, configuration?.FrameInterval ?? 1))
                {
                    // A frame that is not IPersistent is skipped but still counted in progress.
                    if (FrameCaptureController.GetFrameFromBuffer(frameNumber) is IPersistent frame)
                    {
                        Persister.WriteFrame(frame.GetState());
                    }

                    if (progressUpdater != null)
                    {
                        progressUpdater.Progress = (frameNumber - first + 1) / (double)(last - first + 1);
                    }
                }
            }
            finally
            {
                // The configuration is cleared after every save, even a failed one.
                _configuration = null;
            }
        }

        protected abstract void LoadCore(string file, IProgressUpdater progressUpdater);
    }

    /// <summary>
    /// Follows the setup file in use: the recent setups, the file last loaded or saved, and whether the program's
    /// setup now differs from it; a program names its default setup.
    /// </summary>
    public abstract class SetupTracker : DisposableBase, ISetupTracker
    {
        private readonly ISetupPersistenceManager _setupManager;

        protected SetupTracker(ISetupPersistenceManager setupManager, IPersisterSelector persisterSelector,
            IUserInputProvider userInputProvider, IAppLogger appLogger, IStateBroadcaster stateBroadcaster)
        {
            _setupManager = setupManager ?? throw new ArgumentNullException(nameof(setupManager));
            PersisterSelector = persisterSelector;
            UserInputProvider = userInputProvider;
            // A null logger is replaced by the empty logger.
            AppLogger = appLogger ?? EmptyAppLogger.Default;
        }

        protected IPersisterSelector PersisterSelector { get; }

        protected IUserInputProvider UserInputProvider { get; }

        protected IAppLogger AppLogger { get; }

        public IFileProxy TrackingProxy => _setupManager;

        public IFileSystem FileSystem => _setupManager.FileSystem;

        public FilePath CurrentFile { get; private set; }

        public ObservableCollection<FilePath> RecentFiles { get; } = new ObservableCollection<FilePath>();

        /// <summary>
        /// With no current file, the setup always counts as changed.
        /// </summary>
        public bool HasChanges => CurrentFile == null || _setupManager.SetupDiffersFrom((string)CurrentFile);

        /// <summary>
        /// The setup is saved to the file in use without asking.
        /// </summary>
        public virtual bool AutoSave => false;

        public void Load(string path, IProgressUpdater progressUpdater)
        {
            // The file is tracked only after the load succeeds.
            _setupManager.Load(path, progressUpdater);
            Track(path);
        }

        public void Save(string path, IProgressUpdater progressUpdater)
        {
            _setupManager.Save(path, progressUpdater);
            Track(path);
        }

        /// <summary>
        /// Loads the setup used last, or the program's default setup.
        /// </summary>
        public void LoadLastOrDefault(IProgressUpdater progressUpdater)
        {
            // The first recent file that still exists, otherwise the default.
            var last = RecentFiles.Select(f => (string)f).FirstOrDefault(FileSystem.File.Exists);
            Load(last ?? GetDefaultPath(), progressUpdater);
        }

        protected abstract string GetDefaultPath();

        /// <summary>
        /// The path moves to the front of the recent files, never appearing twice.
        /// </summary>
        private void Track(string path)
        {
            CurrentFile = (FilePath)path;
            RecentFiles.Remove(CurrentFile);
            RecentFiles.Insert(0, CurrentFile);
        }
    }
}
