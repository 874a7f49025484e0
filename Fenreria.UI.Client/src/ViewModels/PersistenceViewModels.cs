using System;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using EvsaLix;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using ReactiveUI;

namespace Fenreria.UI.Client.ViewModels
{
    /// <summary>
    /// Opening and saving one kind of file from the screens: the commands (bound to the window's routed commands)
    /// hand the request to the kind's file handler, through its tracker, and report what went wrong (null when
    /// nothing did).
    /// </summary>
    public abstract class PersistenceViewModel : ViewModelBase
    {
        private readonly Subject<FileRequest> _fileOpening = new Subject<FileRequest>();

        protected PersistenceViewModel(IPersistenceFactory persistenceFactory, IStateBroadcaster stateBroadcaster, PersistenceType persistenceType)
        {
            if (persistenceFactory == null)
            {
                throw new ArgumentNullException(nameof(persistenceFactory));
            }

            StateBroadcaster = stateBroadcaster;
            Handler = persistenceFactory.GetFileOperationHandler(persistenceType);
            Tracker = persistenceFactory.GetFileTracker(persistenceType);
            RecentFiles = new ReadOnlyObservableCollection<FilePath>(Tracker.RecentFiles);
            _fileOpening.DisposeWith(this);

            OpenCommand = ReactiveCommand.CreateFromTask<FileLoadRequest, Exception>(Open).DisposeWith(this);
            SaveCommand = ReactiveCommand.CreateFromTask<FileRequest, Exception>(Save).DisposeWith(this);
            SaveAsCommand = ReactiveCommand.CreateFromTask<FileRequest, Exception>(SaveAs).DisposeWith(this);
        }

        protected IStateBroadcaster StateBroadcaster { get; }

        protected IFileOperationHandler Handler { get; }

        protected IFileTracker Tracker { get; }

        public ReadOnlyObservableCollection<FilePath> RecentFiles { get; }

        /// <summary>
        /// Each request as its file starts to open.
        /// </summary>
        public IObservable<FileRequest> FileOpening => _fileOpening;

        public ReactiveCommand<FileLoadRequest, Exception> OpenCommand { get; }

        public ReactiveCommand<FileRequest, Exception> SaveCommand { get; }

        public ReactiveCommand<FileRequest, Exception> SaveAsCommand { get; }

        /// <summary>
        /// Opens the file that the request names, or the one the user picks when it names none.
        /// </summary>
        public Task<Exception> Open(FileLoadRequest request)
        {
            _fileOpening.OnNext(request);
            return Handler.Open(Tracker, request);
        }

        public Task<Exception> SaveAs(FileRequest request) => Handler.SaveAs(Tracker, request);

        /// <summary>
        /// Saves to the current file; without one, as SaveAs.
        /// </summary>
        protected virtual Task<Exception> Save(FileRequest request) =>
            SaveAs(request?.FilePath != null || Tracker.CurrentFile == null ? request : new FileRequest(Tracker.CurrentFile));
    }

    public class DataPersistenceViewModel : PersistenceViewModel
    {
        public DataPersistenceViewModel(IPersistenceFactory persistenceFactory, IStateBroadcaster stateBroadcaster)
            : base(persistenceFactory, stateBroadcaster, PersistenceType.Data)
        {
        }
    }

    public class SetupPersistenceViewModel : PersistenceViewModel
    {
        public SetupPersistenceViewModel(IPersistenceFactory persistenceFactory, IStateBroadcaster stateBroadcaster)
            : base(persistenceFactory, stateBroadcaster, PersistenceType.Setup)
        {
        }
    }

    /// <summary>
    /// Opens data files for playback through the file source (the playback handler, with the data files' tracker).
    /// </summary>
    public class DataPlaybackViewModel : PersistenceViewModel
    {
        public DataPlaybackViewModel(IPersistenceFactory persistenceFactory, IStateBroadcaster stateBroadcaster)
            : base(persistenceFactory, stateBroadcaster, PersistenceType.Playback)
        {
        }
    }
}
