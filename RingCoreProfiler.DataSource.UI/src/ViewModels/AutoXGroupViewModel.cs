/*
 * Holds AutoX state for a panel. IsAutoXInProcess mirrors the AutoX controller's stream, and
 * IsEnabled is written both by the ultracal stream and by licensing checks, so whichever fires
 * last decides its value. StartAutoXCommand toggles AutoX on a thread-pool task and can run only
 * while the data source status is anything other than DeviceConnectionError.
 */
using System;
using EvsaLix.Extensions;
using System.Reactive.Linq;
using System.Reactive;
using System.Threading.Tasks;

using EvsaLix.UI.Controllers;
using EvsaLix.UI.ViewModels;

using ReactiveUI;

using Fenreria.Interfaces.DataSourceManager;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.ViewModels;

namespace RingCoreProfiler.DataSource.UI.ViewModels
{
    /// <summary>
    /// ViewModel for the AutoX panel. Tracks whether AutoX is running and toggles it
    /// while the data source has no device connection error. Disabled while ultracal
    /// is running or while the product is not licensed.
    /// </summary>
    public class AutoXGroupViewModel : ViewModelBase
    {
        private readonly IAutoXController _autoXController;
        private readonly IDataSourceController _dataSourceController;

        private bool _isAutoXInProcess;
        private bool _isEnabled;

        public AutoXGroupViewModel(
            IAutoXController autoXController,
            IUltracalController ultracalController,
            IDataSourceController dataSourceController,
            ILicensingController licensingController)
        {
            _autoXController = autoXController ?? throw new ArgumentNullException(nameof(autoXController));
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));

            // StartWith seeds the current value, so the property is correct before the first
            // change arrives. The subscription is disposed along with this view model.
            _autoXController.AutoXInProcessChange
                .StartWith(_autoXController.IsAutoXInProcess)
                .Select(inProcess => inProcess)
                .Subscribe(inProcess => IsAutoXInProcess = inProcess)
                .DisposeWith(this);

            // Maps each status to a can-execute flag. For example, DeviceConnectionError gives
            // false and disables the command, while any other status gives true. Results are
            // delivered on the UI scheduler.
            var dataSourceOnlineChange = _dataSourceController.CurrentDataSourceStatusChange
                .StartWith(_dataSourceController.CurrentDataSourceStatus)
                .Select(status => status != DataSourceStatus.DeviceConnectionError)
                .ObserveOnUIScheduler();

            // A running ultracal sets IsEnabled to false, and finishing it sets IsEnabled back to
            // true.
            ultracalController.UltracalInProcessChange
                .Subscribe(ultracalRunning => IsEnabled = !ultracalRunning);

            // The command's synchronous body only starts the toggle on the thread pool and hands
            // the task to Forget, so the command completes without awaiting the toggle.
            StartAutoXCommand = ReactiveCommand.Create(
                () => Task.Run(() => _autoXController.ToggleAutoX()).Forget(),
                dataSourceOnlineChange);

            // IsLicensed returns a nullable result, and null is treated as unlicensed. Each
            // LicenseChange queries it again.
            IsEnabled = licensingController.IsLicensed() ?? false;
            licensingController.LicenseChange
                .Subscribe(_ => IsEnabled = licensingController?.IsLicensed() ?? false);
        }

        public ReactiveCommand<Unit, Unit> StartAutoXCommand { get; private set; }

        public bool IsAutoXInProcess
        {
            get => _isAutoXInProcess;
            set => UpdateProperty(ref _isAutoXInProcess, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => UpdateProperty(ref _isEnabled, value);
        }
    }
}
