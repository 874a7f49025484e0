/*
 * Wraps a file playback controller so that the frame processor is off while playback is in manual
 * mode and on otherwise. Every property, event stream and method passes straight through to the
 * wrapped controller, and only SetMode adds work by toggling frame processing after the mode
 * changes. The constructor applies the same rule to the starting mode. It also turns processing
 * back on when a data source other than "FileConsole", or none, is selected. The wrapped
 * controller and a re-enable action are tied to this instance's disposal.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using BeamWatch.Source.FileConsole.UI.Controllers;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;

namespace BeamWatch.Source.FileConsole.UI
{
    public class FilePlaybackProcessingOverrideDecorator : DisposableBase, IFilePlaybackController
    {
        /// <summary>
        /// The wrapped controller, owned by this decorator and disposed with it.
        /// </summary>
        private readonly IFilePlaybackController _controller;
        private readonly IFrameProcessingController _frameProcessingController;

        /// <summary>
        /// All three arguments are required, and a null one throws ArgumentNullException before any
        /// subscription is made.
        /// </summary>
        public FilePlaybackProcessingOverrideDecorator(IFilePlaybackController controller, IFrameProcessingController frameProcessingController, IDataSourceController dataSourceController)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            if (frameProcessingController == null)
            {
                throw new ArgumentNullException(nameof(frameProcessingController));
            }

            if (dataSourceController == null)
            {
                throw new ArgumentNullException(nameof(dataSourceController));
            }

            _controller = controller;
            _frameProcessingController = frameProcessingController;

            // Watch the data source selection
            dataSourceController.DataSourceSelected.Subscribe(ds =>
            {
                // A null selection counts as leaving the file console. Selecting "FileConsole"
                // changes nothing here, so processing stays as the current mode left it.
                if (ds == null || ds.DataSourceName != "FileConsole")
                {
                    // Restore frame processing when another data source is selected
                    _frameProcessingController.EnableFrameProcessing();
                }
            }).DisposeWith(this);

            // For the FileConsole, if we are started in manual mode, disable frame processing on the frame processor
            if (controller.Mode == FileConsolePlaybackMode.Manual)
            {
                // Only the starting mode is checked here, and any mode other than Manual leaves
                // processing as it is.
                frameProcessingController.DisableFrameProcessing();
            }

            // Dispose the controller and restore frame processing when disposed
            controller.DisposeWith(this);
            // Turns processing back on once this decorator is disposed, so tearing down in manual
            // mode does not leave the frame processor off.
            Disposable.Create(frameProcessingController.EnableFrameProcessing).DisposeWith(this);
        }

        #region Implementation of IFilePlaybackController

        public double FrameRate => _controller.FrameRate;

        public string File => _controller.File;

        public bool IsPlaybackEnabled => _controller.IsPlaybackEnabled;

        public bool IsRateControlEnabled => _controller.IsRateControlEnabled;

        public System.IObservable<bool> RateControlEnabledChange => _controller.RateControlEnabledChange;

        public System.IObservable<bool> PlaybackEnabledChange => _controller.PlaybackEnabledChange;

        public System.IObservable<string> FileChange => _controller.FileChange;

        public System.IObservable<double> FrameRateChange => _controller.FrameRateChange;

        public System.IObservable<Unit> FileMissing => _controller.FileMissing;

        public System.IObservable<Exception> PlaybackError => _controller.PlaybackError;

        public FrameRange FrameRange => _controller.FrameRange;

        public DataFileDetails FileDetails => _controller.FileDetails;

        public System.IObservable<DataFileDetails> FileDetailsChange => _controller.FileDetailsChange;

        public System.IObservable<FrameRange> FrameRangeChange => _controller.FrameRangeChange;

        public bool LoopPlayback { get => _controller.LoopPlayback; set => _controller.LoopPlayback = value; }

        public System.IObservable<bool> LoopPlaybackChange => _controller.LoopPlaybackChange;

        /// <summary>
        /// Read from the wrapped controller, and SetMode below is the only place this decorator
        /// acts on a mode change.
        /// </summary>
        public FileConsolePlaybackMode Mode => _controller.Mode;

        public void DisablePlayback()
        {
            _controller.DisablePlayback();
        }

        public void DisableRateControl()
        {
            _controller.DisableRateControl();
        }

        public void EnablePlayback()
        {
            _controller.EnablePlayback();
        }

        public void EnableRateControl()
        {
            _controller.EnableRateControl();
        }

        public void SetFrameRange(FrameRange frameRange)
        {
            _controller.SetFrameRange(frameRange);
        }

        public void SetFrameRate(double frameRate)
        {
            _controller.SetFrameRate(frameRate);
        }

        public async Task StartFilePlaybackAsync(string file)
        {
            // Awaited so that exceptions from the wrapped controller reach this caller.
            await _controller.StartFilePlaybackAsync(file);
        }

        public void SetMode(FileConsolePlaybackMode mode)
        {
            // The wrapped controller changes mode first, and frame processing follows. For
            // example, SetMode(Manual) disables processing, and any other mode enables it again.
            _controller.SetMode(mode);

            if (mode == FileConsolePlaybackMode.Manual)
            {
                _frameProcessingController.DisableFrameProcessing();
            }
            else
            {
                _frameProcessingController.EnableFrameProcessing();
            }

        }

        #endregion
    }
}
