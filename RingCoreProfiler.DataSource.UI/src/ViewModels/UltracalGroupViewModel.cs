/*
 * Backs the Ultracal ribbon group. It exposes a command that toggles ultracal, mirrors the
 * controller's in-progress flag, and enables the group only when licensed. When the controller
 * asks for the beam to be blocked, it shows a lightbox prompt unless the current data source is a
 * beam maker. The prompt closes itself once BeamBlocked emits, and a single stored handle lets a
 * new request or disposal of the view model dismiss the previous prompt. The start command is
 * unavailable while the data source is ejecting.
 */
using System;
using EvsaLix.Extensions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.UI.Controllers;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using ReactiveUI;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.UI.Client.Controllers;

namespace RingCoreProfiler.DataSource.UI.ViewModels {
    public class UltracalGroupViewModel : ViewModelBase {
        private readonly IUltracalController _ultracalController;
        private readonly IDataSourceController _dataSourceController;
        private bool _isUltracalInProcess;
        private bool _isEnabled;
        /// <summary>
        /// Dismisses the current block-beam prompt when disposed; it is replaced on each new prompt
        /// and guarded by _ultracalLightboxLock.
        /// </summary>
        private IDisposable _ultracalLightbox;
        private readonly object _ultracalLightboxLock = new();

        public UltracalGroupViewModel(IUltracalController ultracalController, IDataSourceController dataSourceController,
            ILicensingController licensingController) {
            _ultracalController = ultracalController ?? throw new ArgumentNullException(nameof(ultracalController));
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            _ultracalController.RequestBlockBeam.Select(inProgress => inProgress)
                .Subscribe(inProgress => {
                    if (dataSourceController.CurrentDataSource.IsBeamMaker()) {
                        return;
                    }

                    lock (_ultracalLightboxLock) {
                        // Any earlier prompt is closed first, so repeated requests do not stack
                        // prompts.
                        _ultracalLightbox?.Dispose();
                        // Launched on the thread pool so the subscription callback does not wait
                        // on the lightbox.
                        Task.Run(async () => {
                            IDisposable autoDismiss = null;
                            await UserInputProvider?.MainDialogHost.LightboxLauncher.LaunchActionLightbox(
                                lightbox => {
                                    lightbox.Caption = "Please Block the Beam";
                                    lightbox.SetContent("Please ensure the camera is fully covered during the ultracal process.");
                                    // Cancel calls ToggleUltracal and Continue calls
                                    // ForceUltracal, both on the thread pool so the UI thread is
                                    // not blocked.
                                    lightbox.AddAction("Cancel",
                                        _ => Task.Run(() => _ultracalController.ToggleUltracal()).Forget(), false, true);
                                    lightbox.AddAction("Continue",
                                        _ => Task.Run(() => _ultracalController.ForceUltracal()).Forget());
                                    // Dismisses the prompt on the UI scheduler as soon as
                                    // BeamBlocked emits; the IsDismissed check avoids dismissing
                                    // it twice.
                                    autoDismiss = _ultracalController.BeamBlocked.ObserveOnUIScheduler()
                                        .Subscribe(_ => {
                                            if (!lightbox.IsDismissed) {
                                                lightbox.Dismiss();
                                            }
                                        });
                                    // Keep a handle so a later request or teardown closes this prompt.
                                    lock (_ultracalLightboxLock) {
                                        // Disposing this handle posts the dismissal to the UI
                                        // scheduler, because disposal may happen on any thread.
                                        _ultracalLightbox = Disposable.Create(() =>
                                            Observable.Return(Unit.Default).ObserveOnUIScheduler().Subscribe(_ => {
                                                if (!lightbox.IsDismissed) {
                                                    lightbox.Dismiss();
                                                }
                                            }));
                                    }
                                    return Task.CompletedTask;
                                }, lightbox => {
                                    // The second callback ends this prompt's BeamBlocked
                                    // subscription.
                                    autoDismiss?.Dispose();
                                    return Task.CompletedTask;
                                });
                        }).Forget();
                    }
                })
                .DisposeWith(this);
            // On view-model disposal, dismisses any open prompt and clears the handle.
            Disposable.Create(() => {
                lock (_ultracalLightboxLock) {
                    _ultracalLightbox?.Dispose();
                    _ultracalLightbox = null;
                }
            }).DisposeWith(this);

            // True for every status except Ejecting, starting from the current status so the
            // command state is right before the first change; for example, Ejecting disables
            // StartUltracalCommand.
            var canExecute = _dataSourceController.CurrentDataSourceStatusChange
                .StartWith(_dataSourceController.CurrentDataSourceStatus).Select(status =>
                    status != DataSourceStatus.Ejecting).ObserveOnUIScheduler();

            ultracalController.UltracalInProcessChange.Subscribe(x => { IsUltracalInProcess = x; });

            // The command completes at once, while ToggleUltracal runs on the thread pool.
            StartUltracalCommand = ReactiveCommand.Create(() => {
                Task.Run(() => _ultracalController.ToggleUltracal()).Forget();
            }, canExecute);

            // A null IsLicensed result counts as unlicensed, and the value is recomputed on every
            // LicenseChange.
            IsEnabled = licensingController.IsLicensed() ?? false;
            licensingController.LicenseChange.Subscribe(x =>
            {
                IsEnabled = licensingController.IsLicensed() ?? false;
            });
        }

        public ReactiveCommand<Unit, Unit> StartUltracalCommand { get; private set; }

        public bool IsUltracalInProcess {
            get => _isUltracalInProcess;

            set => UpdateProperty(ref _isUltracalInProcess, value);
        }

        public bool IsEnabled {
            get => _isEnabled;
            private set => UpdateProperty(ref _isEnabled, value);
        }
    }
}
