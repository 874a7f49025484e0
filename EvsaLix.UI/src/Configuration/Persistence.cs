using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.UI.UserInput;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// The kinds of file that a program reads and writes: setups and measured data.
    /// </summary>
    public enum PersistenceType
    {
        Setup,
        Data,

        /// <summary>
        /// A data file played back through the file source.
        /// </summary>
        Playback
    }

    /// <summary>
    /// Hands out the file handler and the tracker of each kind of file.
    /// </summary>
    public interface IPersistenceFactory
    {
        IFileOperationHandler GetFileOperationHandler(PersistenceType persistenceType);

        IFileTracker GetFileTracker(PersistenceType persistenceType);
    }

    /// <summary>
    /// What reads and writes one kind of file.
    /// </summary>
    public interface IFileProxy
    {
        IFileSystem FileSystem { get; }

        void Load(string path, IProgressUpdater progressUpdater);

        void Save(string path, IProgressUpdater progressUpdater);
    }

    /// <summary>
    /// A file proxy that remembers the current file and the files recently used, and hands the reading and writing on
    /// to the proxy it tracks.
    /// </summary>
    public interface IFileTracker : IFileProxy
    {
        IFileProxy TrackingProxy { get; }

        FilePath CurrentFile { get; }

        ObservableCollection<FilePath> RecentFiles { get; }
    }

    /// <summary>
    /// Opens and saves one kind of file for the user: asks for the file where the request names none, prepares the
    /// program for it, shows progress and reports failures.
    /// </summary>
    public interface IFileOperationHandler
    {
        bool CanOpenFile(string path);

        bool CanOpenFile(IFileProxy fileProxy, string path);

        /// <summary>
        /// Null when the file was read or the user cancelled, else what went wrong.
        /// </summary>
        Task<Exception> Open(IFileProxy fileProxy, FileLoadRequest request);

        Task<Exception> SaveAs(IFileProxy fileProxy, FileRequest request);
    }

    /// <summary>
    /// Where the settings are kept: the program's own, those of the current data source, and the file system.
    /// </summary>
    public interface IPersisterSelector
    {
        IAppSettings AppSettings { get; }

        IAppSettings DataSource { get; }

        /// <summary>
        /// The settings kept in the setup file.
        /// </summary>
        IAppSettings Setup { get; }

        IFileSystem FileSystem { get; }
    }

    /// <summary>
    /// Passes states that are loaded or stored to those that take part (a setup's trackers, the parts' settings).
    /// </summary>
    public interface IStateBroadcaster
    {
        /// <summary>
        /// Each state about to be loaded; a subscriber may cancel the load and give its reasons.
        /// </summary>
        IObservable<StateLoadRequest> LoadRequest { get; }

        /// <summary>
        /// Each state being stored under the key; subscribers add their entries.
        /// </summary>
        IObservable<StateStoreNotification> StoreStateForKey(string key);

        /// <summary>
        /// True while a file is loaded (between NewLoadingContext and its disposal).
        /// </summary>
        bool IsLoading { get; }

        IDisposable NewLoadingContext();

        /// <summary>
        /// Hands the state to those that load (LoadRequest); false when one of them cancels the load.
        /// </summary>
        bool LoadState(IPersistentStateDictionary state, string key);

        /// <summary>
        /// The state that those that store under the key (StoreStateForKey) put together.
        /// </summary>
        IPersistentStateDictionary StoreState(string key);
    }

    /// <summary>
    /// Hands loaded state to the program's parts and gathers their state to store, under a key per kind of file.
    /// </summary>
    public sealed class StateBroadcaster : IStateBroadcaster
    {
        private readonly System.Reactive.Subjects.Subject<StateLoadRequest> _loadRequest = new System.Reactive.Subjects.Subject<StateLoadRequest>();
        private readonly Dictionary<string, System.Reactive.Subjects.Subject<StateStoreNotification>> _store =
            new Dictionary<string, System.Reactive.Subjects.Subject<StateStoreNotification>>();
        private int _loading;

        public IObservable<StateLoadRequest> LoadRequest => _loadRequest;

        public bool IsLoading => _loading > 0;

        public IObservable<StateStoreNotification> StoreStateForKey(string key)
        {
            lock (_store)
            {
                if (!_store.TryGetValue(key, out var subject))
                {
                    _store[key] = subject = new System.Reactive.Subjects.Subject<StateStoreNotification>();
                }

                return subject;
            }
        }

        public IDisposable NewLoadingContext()
        {
            System.Threading.Interlocked.Increment(ref _loading);
            return System.Reactive.Disposables.Disposable.Create(() => System.Threading.Interlocked.Decrement(ref _loading));
        }

        public bool LoadState(IPersistentStateDictionary state, string key)
        {
            var request = new StateLoadRequest(state);
            using (NewLoadingContext())
            {
                _loadRequest.OnNext(request);
            }

            return !request.CancelLoad;
        }

        public IPersistentStateDictionary StoreState(string key)
        {
            var notification = new StateStoreNotification(new PersistentStateDictionary());
            ((System.Reactive.Subjects.Subject<StateStoreNotification>)StoreStateForKey(key)).OnNext(notification);
            return notification.State;
        }
    }

    public class StateLoadRequest
    {
        public StateLoadRequest(IPersistentStateDictionary state)
        {
            State = state;
        }

        public IPersistentStateDictionary State { get; }

        public bool CancelLoad { get; set; }

        public IList<string> Errors { get; } = new List<string>();
    }

    public class StateStoreNotification
    {
        public StateStoreNotification(IPersistentStateDictionary state)
        {
            State = state;
        }

        public IPersistentStateDictionary State { get; }
    }

    /// <summary>
    /// A kind of file in a file prompt: its description and extensions (without the dot).
    /// </summary>
    public sealed class FileFilter
    {
        public FileFilter(string description, params string[] extensions)
        {
            Description = description;
            Extensions = extensions;
        }

        public string Description { get; }

        public IReadOnlyList<string> Extensions { get; }

        public bool Matches(string extension) =>
            Extensions.Any(e => string.Equals(e.TrimStart('.'), extension?.TrimStart('.'), StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// As a file dialog's filter: "Setup (*.bgsetup)|*.bgsetup".
        /// </summary>
        public override string ToString()
        {
            var patterns = string.Join(";", Extensions.Select(e => "*." + e.TrimStart('.')));
            return $"{Description} ({patterns})|{patterns}";
        }
    }

    /// <summary>
    /// What the preparation of an open or save decided: go on (with the file it names) or stop.
    /// </summary>
    public sealed class FileOperationHandlerPreparation
    {
        public static readonly FileOperationHandlerPreparation Cancelled = new FileOperationHandlerPreparation(true, null);

        public static readonly FileOperationHandlerPreparation Continue = new FileOperationHandlerPreparation(false, null);

        public FileOperationHandlerPreparation(bool cancel, string path)
        {
            Cancel = cancel;
            Path = path;
        }

        public bool Cancel { get; }

        /// <summary>
        /// The file to read or write, when the preparation chose another than the one asked for.
        /// </summary>
        public string Path { get; }
    }

    /// <summary>
    /// Base of the file handlers: asks for the file with the handler's filters where the request names none, lets
    /// the derived handler prepare, then reads or writes through the proxy under a progress display. A failure is
    /// shown to the user and handed back.
    /// </summary>
    public abstract class FileOperationHandler : IFileOperationHandler
    {
        protected FileOperationHandler(IUserInputProvider inputProvider, IAppSettings appSettings)
        {
            InputProvider = inputProvider ?? throw new ArgumentNullException(nameof(inputProvider));
            AppSettings = appSettings;
        }

        protected IUserInputProvider InputProvider { get; }

        protected IAppSettings AppSettings { get; }

        public abstract bool CanOpenFile(string path);

        public abstract bool CanOpenFile(IFileProxy fileProxy, string path);

        public async Task<Exception> Open(IFileProxy fileProxy, FileLoadRequest request)
        {
            var path = (string)request?.FilePath;
            if (path == null)
            {
                await InputProvider.PromptToOpenFileAsync(p => path = p, new FiltersConfigurer(GetOpenFilters())).ConfigureAwait(false);
                if (path == null)
                {
                    return null;
                }
            }

            return Run(progress =>
            {
                var preparation = PrepareForOpening(fileProxy, path, progress);
                if (preparation.Cancel)
                {
                    return;
                }

                fileProxy.Load(preparation.Path ?? path, progress);
                PostProcessOpen(preparation, progress);
            });
        }

        public async Task<Exception> SaveAs(IFileProxy fileProxy, FileRequest request)
        {
            var path = (string)request?.FilePath;
            if (path == null)
            {
                await InputProvider.PromptToSaveFileAsync(p => path = p, new FiltersConfigurer(GetSaveFilters()), new PromptToOverwriteConfigurer()).ConfigureAwait(false);
                if (path == null)
                {
                    return null;
                }
            }

            return Run(progress =>
            {
                var preparation = PrepareForSaving(fileProxy, path, progress);
                if (!preparation.Cancel)
                {
                    fileProxy.Save(preparation.Path ?? path, progress);
                }
            });
        }

        protected abstract IReadOnlyList<FileFilter> GetOpenFilters();

        protected abstract IReadOnlyList<FileFilter> GetSaveFilters();

        protected virtual FileOperationHandlerPreparation PrepareForOpening(IFileProxy proxy, string path, IProgressUpdater progressUpdater) =>
            FileOperationHandlerPreparation.Continue;

        protected virtual FileOperationHandlerPreparation PrepareForSaving(IFileProxy proxy, string path, IProgressUpdater progressUpdater) =>
            FileOperationHandlerPreparation.Continue;

        protected virtual void PostProcessOpen(FileOperationHandlerPreparation preparation, IProgressUpdater progressUpdater)
        {
        }

        private Exception Run(Action<IProgressUpdater> work)
        {
            using (var progress = InputProvider.MainDialogHost.NewProgressUpdater())
            {
                progress.Indeterminate = true;
                progress.Show();
                try
                {
                    work(progress);
                    return null;
                }
                catch (Exception ex)
                {
                    InputProvider.MainDialogHost.MessageBox.Show(ex.Message, null, MessageBoxChoices.OK, MessageBoxIcon.Error);
                    return ex;
                }
            }
        }

        private sealed class FiltersConfigurer : IFileBrowserConfigurer
        {
            private readonly IReadOnlyList<FileFilter> _filters;

            public FiltersConfigurer(IReadOnlyList<FileFilter> filters) => _filters = filters;

            public void Configure(FileBrowserOptions options) => options.Filters.AddRange(_filters ?? new FileFilter[0]);
        }
    }
}
