using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Extensions;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// The data source side of the screens, over the data source trunk's source selection (the sources compatible
    /// with the program and the one selected) and its start and stop. Selections are reported as the trunk makes
    /// them, so a selection made elsewhere (a setup, automation) reaches the screens too.
    /// </summary>
    public class DataSourceController : DisposableBase, IDataSourceController
    {
        private readonly ISourceSelectConnect _sourceSelectConnect;
        private readonly ISourceStartStop _sourceStartStop;
        private readonly BehaviorSubject<IReadOnlyList<IDSInfo>> _available;
        private readonly Subject<IDSInfo> _selecting = new Subject<IDSInfo>();
        private readonly Subject<bool> _online = new Subject<bool>();

        public DataSourceController(ISourceSelectConnect sourceSelectConnect, ISourceStartStop sourceStartStop)
        {
            _sourceSelectConnect = sourceSelectConnect ?? throw new ArgumentNullException(nameof(sourceSelectConnect));
            _sourceStartStop = sourceStartStop ?? throw new ArgumentNullException(nameof(sourceStartStop));
            // Seeded from the trunk when built, so a new subscriber to AvailableDataSourcesChange
            // gets the current list at once. This must follow the assignment of
            // _sourceSelectConnect, because ReadAvailable reads it.
            _available = new BehaviorSubject<IReadOnlyList<IDSInfo>>(ReadAvailable()).DisposeWith(this);
            _selecting.DisposeWith(this);
            _online.DisposeWith(this);

            var selectionRouter = new DataSourceChangeRouter();
            // Each selection first pushes the online state read at that moment.
            // Publish().RefCount() shares one upstream subscription, so there is one push per
            // selection however many subscribe. With no subscriber to DataSourceSelected, _online
            // gets nothing.
            DataSourceSelected = selectionRouter.ObserveSelected().Do(_ => _online.OnNext(CurrentDataSourceOnline)).Publish().RefCount();
            // Registered only after DataSourceSelected is wired. Selections the router reports
            // after this point go through the Do above.
            _sourceSelectConnect.AddCallback(selectionRouter);
            Disposable.Create(() => _sourceSelectConnect.RemoveCallbackSafe(selectionRouter)).DisposeWith(this);

            var startStopRouter = new SourceStartStopChangeRouter();
            CurrentDataSourceStatusChange = startStopRouter.ObserveStatusChange();
            CurrentDataSourceError = startStopRouter.ObserveError();
            _sourceStartStop.AddCallback(startStopRouter);
            Disposable.Create(() => _sourceStartStop.RemoveCallbackSafe(startStopRouter)).DisposeWith(this);
        }

        public IReadOnlyList<IDSInfo> AvailableDataSources => _available.Value;

        public IObservable<IReadOnlyList<IDSInfo>> AvailableDataSourcesChange => _available;

        public IDSInfo CurrentDataSource => _sourceSelectConnect.DataSourceInfo;

        public IObservable<IDSInfo> DataSourceSelecting => _selecting;

        public IObservable<IDSInfo> DataSourceSelected { get; }

        public ICoreLogicTrunk RawDataSourceTrunk => _sourceSelectConnect.RawDataSourceTrunk;

        public DataSourceStatus CurrentDataSourceStatus => _sourceStartStop.Status;

        public IObservable<DataSourceStatus> CurrentDataSourceStatusChange { get; }

        /// <summary>
        /// False while no source is selected, whatever the trunk's Online says.
        /// </summary>
        public bool CurrentDataSourceOnline => CurrentDataSource != null && _sourceSelectConnect.Online;

        public IObservable<bool> CurrentDataSourceOnlineChange => _online;

        public IObservable<Exception> CurrentDataSourceError { get; }

        /// <summary>
        /// Asks the trunk again for the sources it can use (the data server enumerates them).
        /// </summary>
        public void RefreshDataSources() => _available.OnNext(ReadAvailable());

        public void ConnectToDataSource(IDSInfo dataSource)
        {
            // Raised before the trunk is asked, and raised whether or not the selection then
            // succeeds. Null stands for disconnecting.
            _selecting.OnNext(dataSource);
            _sourceSelectConnect.SelectDataSource(dataSource);
        }

        public void DisconnectDataSource()
        {
            // Does nothing when no source is selected, so _selecting never reports a disconnect
            // from nothing.
            if (CurrentDataSource == null)
            {
                return;
            }

            ConnectToDataSource(null);
        }

        public void EnableCapture() => _sourceStartStop.Start();

        public void DisableCapture() => _sourceStartStop.Stop();

        private IReadOnlyList<IDSInfo> ReadAvailable() =>
            (_sourceSelectConnect.CompatibleDataSources ?? new List<IDSInfo>()).ToList();
    }
}
