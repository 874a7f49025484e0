/*
 * Keeps the sorted list of camera data sources, tracks the connection Status and exposes commands
 * to enumerate, connect, disconnect and toggle capture. Device lists from the controller's
 * AvailableDataSourcesChange are turned into CameraViewModels and stored in a cache keyed by
 * serial number, which feeds the sorted AvailableDevices collection. Controller events set Status,
 * and each Status change drives a single progress popup through a Scan. A data source error asks
 * the user whether to reconnect or disconnect, unless the source is a file console, which is
 * always disconnected.
 */
using System;
using EvsaLix.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.UI;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;
using EvsaLix.UI;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.Controllers;
using EvsaLix.UI.ViewModels;
using DynamicData;
using DynamicData.Binding;
using Microsoft.Extensions.Configuration;
using SimpleInjector;


namespace RingCoreProfiler.DataSource.UI.ViewModels
{
    public class DeviceSelectionViewModel : DataSourceViewModel
    {
        /// <summary>
        /// Only DISCONNECTING, SEARCHING and CONNECTING show a progress popup. The other states
        /// close it.
        /// </summary>
        public enum DataSourceConnectionStatus
        {
            NOT_CONNECTED,
            DISCONNECTING,
            SEARCHING,
            CONNECTING,
            CONNECTED
        }

        /// <summary>
        /// Records the action picked in the error lightbox.
        /// </summary>
        private enum DataSourceErrorChoice
        {
            Reconnect,
            Disconnect
        }

        private bool _enumeratingDS;

        private readonly System.Collections.ObjectModel.ReadOnlyObservableCollection<CameraViewModel> _sortedCameras;
        /// <summary>
        /// Keyed by serial number, so an added item whose serial is already present replaces the
        /// earlier entry, even when its model differs.
        /// </summary>
        private readonly SourceCache<CameraViewModel, string> _cameras = new SourceCache<CameraViewModel, string>(x => x.DataSourceInfo.SerialNumber);

        private DataSourceConnectionStatus _status;

        public DeviceSelectionViewModel(IDataSourceController dataSourceController, ILicensingController licensingController) : base(dataSourceController, licensingController)
        {
            // Sorts by model number, then by serial. For example, (B,1), (A,9), (A,2) becomes
            // (A,2), (A,9), (B,1). When a change set exceeds 100 changes, the bound list is reset
            // instead of patched item by item.
            _cameras.Connect().Sort(SortExpressionComparer<CameraViewModel>.Ascending(d => d.DataSourceInfo.ModelNumber).ThenByAscending(d => d.DataSourceInfo.SerialNumber), resetThreshold: 100).Bind(out _sortedCameras).Subscribe().DisposeWith(this);

            HookDataSource();

            EnumerateCamerasCommand = ReactiveCommand.CreateFromTask(() => EnumerateDataSources()).DisposeWith(this);
            // The parameter is the camera to connect, and the same camera is returned. Each
            // CameraViewModel exposes this instance as its ToggleConnectionCommand.
            ConnectCommand = ReactiveCommand.CreateFromTask<CameraViewModel, CameraViewModel>(ToggleConnection).DisposeWith(this);
            DisconnectCommand = ReactiveCommand.CreateFromTask(() => Task.Run(() => { DataSourceController.DisconnectDataSource(); })).DisposeWith(this);
        }

        public bool EnumeratingDS 
        { 
            get { return _enumeratingDS; }
            private set { UpdateProperty(ref _enumeratingDS, value); }
        }

        private async Task EnumerateDataSources()
        {
            // While a refresh is running, a second call returns without doing anything.
            if(!EnumeratingDS)
                await Task.Run(() =>
                {
                    // The cache is emptied first. In this class it is refilled only by
                    // UpdateAvailableDataSources.
                    _cameras.Clear();
                    EnumeratingDS = true;
                    DataSourceController.RefreshDataSources();
                    EnumeratingDS = false;
                }).ConfigureAwait(false);
        }

        public ReactiveCommand<CameraViewModel, CameraViewModel> ConnectCommand { get; } 
        public ReactiveCommand<Unit, Unit> DisconnectCommand { get; }
        public ReactiveCommand<Unit, Unit> EnumerateCamerasCommand { get; }
        /// <summary>
        /// It has a private setter because HookDataSource assigns it, not the constructor body.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ToggleCaptureCommand { get; private set; }
        
        public System.Collections.ObjectModel.ReadOnlyObservableCollection<CameraViewModel> AvailableDevices => _sortedCameras;

        public DataSourceConnectionStatus Status
        {
            get { return _status; }
            private set { UpdateProperty(ref _status, value); }
        }

        private void HookDataSource()
        {
            var connected = this.WhenAnyValue(x => x.Status).Select(s => s == DataSourceConnectionStatus.CONNECTED);
            // StartWith seeds the current value, so CombineLatest below can emit without waiting
            // for the first change. Both Running and Paused count as good.
            var statusIsGood = DataSourceController.CurrentDataSourceStatusChange.StartWith(DataSourceController.CurrentDataSourceStatus).Select(s => s == DataSourceStatus.Running || s == DataSourceStatus.Paused);
            var online = DataSourceController.CurrentDataSourceOnlineChange.StartWith(DataSourceController.CurrentDataSourceOnline).Select(isOnline => isOnline);
            // A null IsLicensed result is treated as licensed.
            var licensed = Controller.LicenseChange.StartWith(System.Reactive.Unit.Default).Select(_ => Controller.IsLicensed() ?? true);

            // Going online sets CONNECTED. Going offline leaves Status unchanged.
            online.Subscribe(x => { Status = x ? DataSourceConnectionStatus.CONNECTED : Status; });

            // Capture can be toggled only when all four are true. For example, connected, Running
            // and online but unlicensed gives false, which disables the command.
            var toggleCaptureCanExecute = Observable.CombineLatest(connected, statusIsGood, online, licensed,
                (isConnected, isStatusGood, isOnline, isLicensed) => isConnected && isStatusGood && isOnline && isLicensed)
                .ObserveOnUIScheduler();

            ToggleCaptureCommand = ReactiveCommand.CreateFromTask(async () => await ToggleCapture(), toggleCaptureCanExecute);
            // Exceptions that escape ToggleCapture are logged here and are not surfaced further.
            ToggleCaptureCommand.ThrownExceptions.Subscribe(ex => Logger.Error(ex, "Unable to toggle capture for {@DataSource}", DataSourceController.CurrentDataSource));

            // Each list emission rebuilds the cameras and passes in the current data source so the
            // matching item is marked connected.
            DataSourceController.AvailableDataSourcesChange.Subscribe(s => UpdateAvailableDataSources(s, DataSourceController.CurrentDataSource)).DisposeWith(this);

            // File consoles get a message box and a disconnect that is not awaited. Other sources
            // get the reconnect-or-disconnect lightbox.
            DataSourceController.CurrentDataSourceError.Where(error => error != null).Subscribe(async error =>
            {
                Logger.Error(error, "The data source is unavailable due to an error");
                if (DataSourceController.CurrentDataSource.IsFileConsole())
                {
                    UserInputProvider.MainDialogHost.MessageBox.Show(SPResource.PlaybackAbruptStopError, SPResource.FilePlaybackErrorCaption, MessageBoxChoices.OK, MessageBoxIcon.Error);
                    DisconnectCommand.Execute().ToTask().Forget();
                }
                else
                {
                    // If the lightbox closes without an action being picked, the default is to
                    // disconnect.
                    var choice = DataSourceErrorChoice.Disconnect;
                    await UserInputProvider.MainDialogHost.LightboxLauncher.LaunchActionLightbox(lightbox =>
                    {
                        lightbox.SetContent(SPResource.DataSourceNoLongerAvailableDueToError);
                        lightbox.AddAction(SPResource.Reconnect, lb => { choice = DataSourceErrorChoice.Reconnect; });
                        lightbox.AddAction(SPResource.Disconnect, lb => { choice = DataSourceErrorChoice.Disconnect; });
                    }).ConfigureAwait(false);

                    if (choice == DataSourceErrorChoice.Disconnect)
                    {
                        DisconnectCommand.Execute().ToTask().Forget();
                    }
                    else
                    {
                        // The match is by reference on the IDSInfo. If no item matches, vm is null
                        // and ToggleConnection shows the "no data sources" lightbox.
                        var vm = _sortedCameras.FirstOrDefault(x => x.DataSourceInfo == DataSourceController.CurrentDataSource);
                        await ToggleConnection(vm).ConfigureAwait(false);
                    }
                }
            }).DisposeWith(this);


            // A non-null selection means a connect is starting. A null selection means a
            // disconnect.
            DataSourceController.DataSourceSelecting.Subscribe(ds => Status = (ds != null) ? DataSourceConnectionStatus.CONNECTING : DataSourceConnectionStatus.DISCONNECTING).DisposeWith(this);
            // StartWith applies the data source that is current at construction. A null source
            // means not connected.
            DataSourceController.DataSourceSelected.StartWith(DataSourceController.CurrentDataSource).Subscribe(ds =>
            {
                SetDataSource(ds);

                if (ds == null)
                    Status = DataSourceConnectionStatus.NOT_CONNECTED;
            }).DisposeWith(this);


            // Carries one progress updater from one status to the next. It is created on the first
            // busy status and reused while busy statuses continue. On NOT_CONNECTED or CONNECTED
            // it is disposed and reset to null. For example, CONNECTING creates and shows it,
            // SEARCHING updates its message, and CONNECTED disposes it.
            this.WhenAnyValue(x => x.Status).StartWith(Status).Scan<DataSourceConnectionStatus, IProgressUpdater>(null, (IProgressUpdater lastProgress, DataSourceConnectionStatus status) =>
            {
                var currentProgress = lastProgress ?? UserInputProvider?.MainDialogHost.NewProgressUpdater();
                switch (status)
                {
                    case DataSourceConnectionStatus.DISCONNECTING:
                        currentProgress.Indeterminate = true;
                        currentProgress.ProgressMessage = SPResource.DisconnectingFromDevice;
                        return currentProgress;
                    case DataSourceConnectionStatus.SEARCHING:
                        currentProgress.Indeterminate = true;
                        currentProgress.ProgressMessage = SPResource.SearchingForDevice;
                        return currentProgress;
                    case DataSourceConnectionStatus.CONNECTING:
                        currentProgress.Indeterminate = true;
                        currentProgress.ProgressMessage = SPResource.ConnectingToDevice;
                        return currentProgress;
                    // Covers NOT_CONNECTED and CONNECTED. Returning null makes the next busy
                    // status create a new updater.
                    default:
                        lastProgress?.Dispose();
                        return null;
                }
            }).Subscribe(p => { p?.Show(); }).DisposeWith(this);
        }

        /// <summary>
        /// A null camera shows a lightbox and returns null. Otherwise it disconnects the current
        /// source and then connects the chosen one on the thread pool, returning the same view
        /// model.
        /// </summary>
        private async Task<CameraViewModel> ToggleConnection(CameraViewModel deviceViewModel)
        {
            if (deviceViewModel == null)
            {
                await LightboxLauncher.LaunchActionLightbox(lb =>
                {
                    lb.SetContent(SPResource.NoDatasourcesAvailable);
                    lb.AddAction(SPResource.OK);
                }).ConfigureAwait(false);
                return deviceViewModel;
            }

            await Task.Run(() =>
            {
                DataSourceController.DisconnectDataSource();
                DataSourceController.ConnectToDataSource(deviceViewModel.DataSourceInfo);
            });
            return deviceViewModel;
        }

        /// <summary>
        /// Fresh view models are built on every update, so earlier IsConnected values are not
        /// carried over. File consoles are left out of the list.
        /// </summary>
        private void UpdateAvailableDataSources(IReadOnlyList<IDSInfo> devices, IDSInfo currentDevice)
        {
            _cameras.Clear();
            var data = devices.Where(x => !x.IsFileConsole()).Select(x => CreateDeviceViewModel(x, currentDevice)).ToList();

            foreach(var vm in data)
                _cameras.AddOrUpdate(vm);
        }

        private CameraViewModel CreateDeviceViewModel(IDSInfo dataSource, IDSInfo connectedDevice)
        {
            var model = new CameraViewModel(dataSource, this);
            if (connectedDevice != null)
                model.IsConnected = (dataSource.ModelNumber == connectedDevice.ModelNumber && dataSource.SerialNumber == connectedDevice.SerialNumber);
            return model;
        }

        /// <summary>
        /// Does nothing when there is no source or it is offline. Running disables capture, Paused
        /// enables it, and any other status does nothing.
        /// </summary>
        private async Task ToggleCapture()
        {
            Exception error = null;
            try
            {
                if (DataSourceController.CurrentDataSource == null || DataSourceController.CurrentDataSourceOnline == false)
                    return;

                if (DataSourceController.CurrentDataSourceStatus == DataSourceStatus.Running)
                {
                    await Task.Run(() => DataSourceController.DisableCapture());
                }
                else if (DataSourceController.CurrentDataSourceStatus == DataSourceStatus.Paused)
                {
                    await Task.Run(() => DataSourceController.EnableCapture());
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Failures are logged and shown to the user here instead of being rethrown, so the
            // command's ThrownExceptions does not receive them.
            if (error != null)
            {
                Logger.Error(error, "Unable to toggle capture for {@DataSource}", DataSourceController.CurrentDataSource);
                await UserInputProvider.MainDialogHost.MessageBox.ShowAsync(SPResource.SourceToggleError);
            }
        }
    }
}
