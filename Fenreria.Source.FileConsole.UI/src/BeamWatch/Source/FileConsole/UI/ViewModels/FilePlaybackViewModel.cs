/*
 * Connects the frame stepper to the playback UI. Two commands toggle running and looping, and the
 * properties mirror the stepper's running state, loop flag and rate. A change router registered
 * with the stepper calls back into this view model, which copies the new values and raises
 * property change notifications. Setting FrameRate writes only to the stepper, so the shown rate
 * changes only when the stepper reports back.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BeamWatch.Interfaces;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using BeamWatch.Shared.Routers;
using ReactiveUI;
using Fenreria.TreePattern.Interfaces;

namespace BeamWatch.Source.FileConsole.UI.ViewModels
{
    /// <summary>
    /// Viewmodel for the Playback data source
    /// </summary>
    public class FilePlaybackViewModel : ViewModelBase
    {
        private bool _isCapturing;
        private bool _loopPlayback;
        private double _frameRate;
        private IBeamWatchFrameStepper _frameStepper;

        public FilePlaybackViewModel(IPersistenceFactory persistenceFactory, IBeamWatchFrameStepper frameStepper)
        {
            if (persistenceFactory == null)
            {
                throw new ArgumentNullException(nameof(persistenceFactory));
            }

            _frameStepper = frameStepper ?? throw new ArgumentNullException(nameof(frameStepper));

            var tracker = persistenceFactory.GetFileTracker(PersistenceType.File);

            TogglePlaybackCommand = ReactiveCommand.CreateFromTask(async () => { await TogglePlayback(); });
            // Only exceptions that escape the command are logged here, because TogglePlayback
            // catches stepper errors itself and shows a message instead.
            TogglePlaybackCommand.ThrownExceptions.Subscribe(ex => { Logger.Error(ex, "Unable to toggle playback}"); });

            ToggleLoopCommand = ReactiveCommand.CreateFromTask(async () => { await ToggleLoop(); });
            ToggleLoopCommand.ThrownExceptions.Subscribe(ex => { Logger.Error(ex, "Unable to toggle Loop}"); });

            // Seeded from the stepper so the UI shows current values before any change callback
            // arrives.
            _loopPlayback = _frameStepper.Loop;
            _frameRate = _frameStepper.Rate;

            var stepperRouter = new BeamWatchFrameStepperChangeRouter();
            stepperRouter.RunningChange += RunningChangeHandler;
            stepperRouter.LoopingChange += LoopingChangeHandler;
            stepperRouter.RateChange += RateChangeHandler;

            // The router forwards events only once it is added. A false return means no updates
            // would reach this view model, so construction fails.
            if (!frameStepper.AddCallback(stepperRouter))
            {
                throw new System.InvalidOperationException("Failed to add callback to framestepper");
            }
        }

        #region Commands

        public ReactiveCommand<Unit, Unit> TogglePlaybackCommand { get; }

        public ReactiveCommand<Unit, Unit> ToggleLoopCommand { get; }

        #endregion

        #region Properties

        public bool IsCapturing
        {
            get => _isCapturing;
            set => UpdateProperty(ref _isCapturing, value);
        }

        public bool LoopPlayback
        {
            get => _loopPlayback;
            set => UpdateProperty(ref _loopPlayback, value);
        }

        public double FrameRate
        {
            get => _frameRate;
            // Writes only to the stepper. _frameRate and the notification follow when
            // RateChangeHandler hears back from it.
            set => _frameStepper.Rate = value;
        }

        #endregion

        private async Task TogglePlayback()
        {
            Exception playbackException = null;

            try
            {
                // A running stepper is stopped and an idle one is started, and either way the
                // method returns without showing anything.
                if (_frameStepper.Running)
                {
                    _frameStepper.Stop();
                    return;
                }

                _frameStepper.Start();
                return;
            }
            catch (Exception ex)
            {
                playbackException = ex;
            }

            // Reached only when Start or Stop threw, and the user sees a generic message without
            // the exception's details.
            if (playbackException != null)
            {
                await UserInputProvider.MainDialogHost.MessageBox.ShowAsync($"An error occurred while enabling playback.");
            }
        }

        private async Task ToggleLoop()
        {
            Exception loopException = null;

            try
            {
                // Flips the stepper's flag, and LoopPlayback is then updated by
                // LoopingChangeHandler rather than here.
                _frameStepper.Loop = !_frameStepper.Loop;
            }
            catch (Exception ex)
            {
                loopException = ex;
            }

            if (loopException != null)
            {
                await EvsaLix.UI.UserInput.MessageBoxExtensions.ShowAsync(base.UserInputProvider.MainDialogHost.MessageBox, "An error occurred while enabling Loop.");
            }
        }

        private void RateChangeHandler(object sender)
        {
            // Skips the notification when the reported rate equals the stored one. For example, a
            // stored 10 and a stepper rate of 10 raise nothing.
            if (_frameRate == _frameStepper.Rate) return;

            _frameRate = _frameStepper.Rate;
            NotifyOfPropertyChange(nameof(FrameRate));
        }

        private void LoopingChangeHandler(object sender)
        {
            // The sender must be the stepper itself, and any other sender throws.
            var instance = sender as IBeamWatchFrameStepper;

            if (instance == null)
            {
                throw new NotImplementedException("Expected an IBeamWatchFrameStepper here");
            }

            // Goes through UpdateProperty so that bound views are notified.
            LoopPlayback = instance.Loop;
        }

        private void RunningChangeHandler(object sender)
        {
            var instance = sender as IBeamWatchFrameStepper;

            if (instance == null)
            {
                throw new NotImplementedException("Expected an IBeamWatchFrameStepper here");
            }

            IsCapturing = instance.Running;
        }
    }
}
