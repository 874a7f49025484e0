/*
 * Connects a file-console playback UI to the file-playback, playback-rate and frame-rate sources,
 * and keeps cached copies of their values current. Router callbacks feed Rx pipelines that read
 * the source again, drop unchanged values, update the cached property and then publish to
 * subscribers. Commands write straight to the sources, so the cached values change only when the
 * routers report the change back. In Manual mode a capture router advances playback one record
 * each time frame distribution finishes. Start/stop status changes, also in Manual mode,
 * reposition the file after the last buffered frame. Disposal unhooks the router registrations
 * made in the constructor and in SetMode.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.FileConsole;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;

using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;

using BeamWatch.Interfaces.ResultEngine;

using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared.Routers;
// ReSharper disable ParameterOnlyUsedForPreconditionCheck.Local

namespace BeamWatch.Source.FileConsole.UI.Controllers {
    public class FilePlaybackController : DisposableBase, IFilePlaybackController {

        private readonly IFileConsoleAccess _fileConsoleAccess;
        private readonly IBWFrameBuffer _frameBuffer;
        private readonly IFrameRate _frameRate;
        /// <summary>
        /// Emits only on real enable/disable transitions, because the guards in EnablePlayback and
        /// DisablePlayback return early when nothing changes.
        /// </summary>
        private readonly Subject<bool> _playbackEnabledSubject;
        private readonly IPlaybackFile _playbackFile;
        private readonly IPlaybackRate _playbackRate;
        private readonly Subject<bool> _rateControlEnabledSubject;
        private readonly ISourceStartStop _sourceStartStop;
        private readonly ITrunkFactory _trunkFactory;
        /// <summary>
        /// Non-null only while Mode is Manual. SetMode creates and clears it, and disposal reads it
        /// to decide whether an image-processing callback still needs removing.
        /// </summary>
        private CaptureChangeRouter _captureChangeRouter;
        private PlaybackFileRouter _playbackFileRouter;
        private PlaybackRateRouter _playbackRateRouter;

        public FilePlaybackController(IFileConsoleAccess   fileConsoleAccess,
                                      IPlaybackFile        playbackFile,
                                      IPlaybackRate        playbackRate,
                                      IFrameRate           frameRate,
                                      ITrunkFactory trunkFactory) {
            _fileConsoleAccess = fileConsoleAccess ?? throw new ArgumentNullException(nameof(fileConsoleAccess));
            _playbackFile      = playbackFile      ?? throw new ArgumentNullException(nameof(playbackFile));
            _playbackRate      = playbackRate      ?? throw new ArgumentNullException(nameof(playbackRate));
            _frameRate         = frameRate         ?? throw new ArgumentNullException(nameof(frameRate));
            _trunkFactory      = trunkFactory      ?? throw new ArgumentNullException(nameof(trunkFactory));

            // The start/stop interface is used for two things: its callback drives
            // WhenSourceStatusChanges, and its Status gates manual stepping in OnProcessingFinish.
            _sourceStartStop     =  _trunkFactory.GetSupportInterface(CoreLogicType.Application)
                                                 .GetInterface<ISourceStartStop>(DataSourceInterfaces.StartStop.ToString());

            SourceStartStopChangeRouter sourceChangeRouter = new SourceStartStopChangeRouter();
            sourceChangeRouter.SourceStatusChange             += WhenSourceStatusChanges;
            _sourceStartStop.AddCallback(sourceChangeRouter);

            // The `as` cast gives null when the returned interface is not an IBWFrameBuffer.
            _frameBuffer = _trunkFactory.GetSupportInterface(CoreLogicType.ResultEngine)
                                       .GetInterfaceX(BWResultEngineInterfaces.FrameBuffer.ToString()) as IBWFrameBuffer;

            // The local sourceChangeRouter is captured here, and this lambda is where it gets
            // unregistered. The capture router is removed only if Manual mode is still active when
            // the controller is disposed.
            Disposable.Create(() => {
                sourceChangeRouter.SourceStatusChange             -= WhenSourceStatusChanges;
                _sourceStartStop.RemoveCallbackSafe(sourceChangeRouter);

                if (_captureChangeRouter != null) {
                    ISupportGetInterfaceX application     = _trunkFactory.GetSupportInterface(CoreLogicType.Application);
                    ISupportServerChange  imageProcessing = application.GetInterface<ISupportServerChange>(DataSourceInterfaces.ImageProcessing.ToString());

                    _captureChangeRouter.DistributeFrameFinish   -= OnProcessingFinish;
                    imageProcessing.RemoveCallbackSafe(_captureChangeRouter);
                }
            }).DisposeWith(this);

            // The routers are wired before the cached properties below are set. The assignments
            // that follow therefore overwrite anything the pipelines cached during registration,
            // and the initial values come straight from the sources.
            ConfigurePlaybackFileRouter();
            ConfigurePlaybackRateRouter();

            _playbackEnabledSubject   = new Subject<bool>().DisposeWith(this);
            _rateControlEnabledSubject = new Subject<bool>().DisposeWith(this);

            IsPlaybackEnabled    = _fileConsoleAccess.PlaybackFileOn;
            IsRateControlEnabled = _fileConsoleAccess.PlaybackRateOn;
            File                 = _playbackFile.PlaybackFileName;
            FrameRate            = _frameRate.FrameRate;
            // The record counts are ulong on the source and are narrowed to int here.
            FrameRange           = new FrameRange((int)_playbackFile.StartRecord,
                                                  (int)_playbackFile.NumberOfRecords);
            FileDetails          = new DataFileDetails((int)_playbackFile.TotalRecords);
            // Mode starts at its default, DataSource. When the rate is not manual, this call hits
            // the equality guard in SetMode and changes nothing; otherwise it sets up manual
            // stepping.
            SetMode(_playbackRate.Manual ? FileConsolePlaybackMode.Manual : FileConsolePlaybackMode.DataSource);
        }
        
        public IObservable<Exception> PlaybackError { get; private set; }
        public FileConsolePlaybackMode Mode { get; private set; }
        public double   FrameRate           { get; private set; }
        public string   File                { get; private set; }
        public bool     IsPlaybackEnabled    { get; private set; }
        public bool     IsRateControlEnabled { get; private set; }

        public IObservable<bool> RateControlEnabledChange => _rateControlEnabledSubject;
        public IObservable<bool> PlaybackEnabledChange    => _playbackEnabledSubject;
        public IObservable<string> FileChange             { get; private set; }
        public IObservable<double> FrameRateChange        { get; private set; }
        public IObservable<Unit>   FileMissing            { get; private set; }
        
        public FrameRange          FrameRange       { get; private set; }
        public DataFileDetails     FileDetails      { get; private set; }
        public IObservable<DataFileDetails> FileDetailsChange { get; private set; }
        public IObservable<FrameRange>      FrameRangeChange {get; private set;}


        
        /// <summary>
        /// Negative rates are clamped to zero, and zero turns throttling off. For example, -5
        /// becomes 0 with Throttle false, while 25 keeps Throttle true. FrameRate itself updates
        /// later, through FrameRateChange.
        /// </summary>
        public void SetFrameRate(double frameRate) {
            if (frameRate<0)
                frameRate = 0;

            _frameRate.FrameRate       = frameRate;
            _playbackRate.Throttle     = frameRate > 0;
        }

        /// <summary>
        /// Completes once the playback source reports the requested name, and fails with
        /// FileNotFoundException if the router reports that the file was not found. No timeout
        /// applies: the task stays pending until one of those two router events arrives.
        /// </summary>
        public async Task StartFilePlaybackAsync(string file) {
            TaskCompletionSource<bool> tcs          = new TaskCompletionSource<bool>();
            string                     expectedFileName   = file;
            
            // Reads the name back from the source instead of trusting the event, so change events
            // for any other name are ignored. The IsCompleted check stops a repeated event from
            // setting the result twice.
            Void_Object                fileChangedHandler = sender => {
                                                                   string currentFileName = _playbackFile.PlaybackFileName;
                                                                   if (currentFileName == expectedFileName && 
                                                                       !tcs.Task.IsCompleted)
                                                                       tcs.SetResult(true);
                                                                 };

            Void_Object                failHandler        =  sender => tcs.SetException(new FileNotFoundException("The playback file could not be loaded.", file));

            try {
                // Reloading the current name raises no name-change event of its own, so the call
                // returns at once. The zero delay is kept as it stands before the handlers are attached.
                if (file==File) {
                    await Task.Delay(0); //hacks arounds that the file doesn't fire FileChangeHandler if the file name doesn't change
                    return;
                }

                // The handlers are attached before the name is written, so an event raised during
                // the write is not missed.
                _playbackFileRouter.PlaybackFileNameChange += fileChangedHandler;
                _playbackFileRouter.FileNotFoundChange     += failHandler;

                // The assignment runs on the thread pool, and the router events complete tcs from
                // whichever thread raises them.
                await Task.Run(() => _playbackFile.PlaybackFileName = file);

                await tcs.Task;
            }
            finally {
                _playbackFileRouter.PlaybackFileNameChange -= fileChangedHandler;
                _playbackFileRouter.FileNotFoundChange     -= failHandler;
            }
        }
        
        /// <summary>
        /// Mode is assigned before the callback is registered, because OnProcessingFinish checks
        /// Mode. The equality guard keeps a second Manual request from registering another capture
        /// router.
        /// </summary>
        public void SetMode(FileConsolePlaybackMode mode) {
            if (Mode == mode)
                return;

            Mode = mode;

            // The image-processing server is looked up again on every call instead of being
            // cached.
            ISupportGetInterfaceX application = _trunkFactory.GetSupportInterface(CoreLogicType.Application);
            ISupportServerChange  server      = application.GetInterface<ISupportServerChange>(DataSourceInterfaces.ImageProcessing.ToString());

            if (Mode == FileConsolePlaybackMode.Manual) {
                _captureChangeRouter      =  new CaptureChangeRouter();
                _captureChangeRouter.DistributeFrameFinish += OnProcessingFinish;
                server.AddCallback(_captureChangeRouter);
                _playbackRate.Manual      =  true;
            }
            else {
                if (_captureChangeRouter != null) {
                    _captureChangeRouter.DistributeFrameFinish -= OnProcessingFinish;
                    server.RemoveCallback(_captureChangeRouter);
                    _captureChangeRouter = null;
                }

                _playbackRate.Manual     =  false;
            }
        }

        /// <summary>
        /// Only the source is written here. FrameRange and FrameRangeChange update once the router
        /// reports the new start and count. For example, (10, 50) sets StartRecord 10 and
        /// NumberOfRecords 50.
        /// </summary>
        public void SetFrameRange(FrameRange frameRange) {
            _playbackFile.StartRecord     =  (ulong)frameRange.StartFrame;
            _playbackFile.NumberOfRecords =  (ulong)frameRange.NumberOfFrames;
        }
        
        /// <summary>
        /// Sets the local flag, then the console flag, then notifies subscribers. A repeat call is
        /// a no-op and raises no event.
        /// </summary>
        public void EnablePlayback() {
            if (IsPlaybackEnabled)
                return;

            IsPlaybackEnabled        =  true;

            _fileConsoleAccess.PlaybackFileOn = true;
            _playbackEnabledSubject.OnNext(IsPlaybackEnabled);
        }

       
        public void DisablePlayback() {
            if (!IsPlaybackEnabled)
                return;

            IsPlaybackEnabled        =  false;

            _fileConsoleAccess.PlaybackFileOn = false;
            _playbackEnabledSubject.OnNext(IsPlaybackEnabled);
        }
        
        public void EnableRateControl() {
            if (IsRateControlEnabled)
                return;

            IsRateControlEnabled     =  true;

            _fileConsoleAccess.PlaybackRateOn = true;
            _rateControlEnabledSubject.OnNext(IsRateControlEnabled);
        }

        public void DisableRateControl() {
            if (!IsRateControlEnabled)
                return;

            IsRateControlEnabled     =  false;

            _fileConsoleAccess.PlaybackRateOn = false;
            _rateControlEnabledSubject.OnNext(IsRateControlEnabled);
        }

        /// <summary>
        /// Passes straight through to the playback rate, with no cached copy.
        /// </summary>
        public bool LoopPlayback {
            get => _playbackRate.LoopContinuously;
            set => _playbackRate.LoopContinuously = value;
        }

        public IObservable<bool> LoopPlaybackChange { get; private set; }
  
        /// <summary>
        /// Each pipeline is published and connected immediately, so its Do step keeps the cached
        /// property current even when nothing subscribes. The connections are disposed with the
        /// controller. Every Select ignores the event payload and reads the current value from the
        /// source.
        /// </summary>
        private void ConfigurePlaybackFileRouter() {
            _playbackFileRouter = new PlaybackFileRouter();

            IConnectableObservable<FrameRange> frameRangeChange =  Observable.Merge(_playbackFileRouter.ObserveStartRecordChange(),
                                                                                    _playbackFileRouter.ObserveNumberOfRecordsChange())
                                                                             .Select(_       => GetFrameRange())
                                                                             .Where (fr      => !Equals(fr, FrameRange))
                                                                             .Do    (fr      => FrameRange = fr)
                                                                             .Publish();
            FrameRangeChange                                           =  frameRangeChange;
            AddDisposable(frameRangeChange.Connect());
            
            IConnectableObservable<DataFileDetails> fileDetailsChange  =  _playbackFileRouter.ObserveTotalRecordsChange()
                                                                                             .Select(_       => new DataFileDetails((int)_playbackFile.TotalRecords))
                                                                                             .Where (d       => !Equals(d, FileDetails))
                                                                                             .Do    (d       => FileDetails = d)
                                                                                             .Publish();
            FileDetailsChange                                          =  fileDetailsChange; 
            AddDisposable(fileDetailsChange.Connect());

            IConnectableObservable<string> fileChange                  =  _playbackFileRouter.ObservePlaybackFileNameChange()
                                                                                             .Select(_       => _playbackFile.PlaybackFileName)
                                                                                             .Where (f       => File != f)
                                                                                             .Do    (f       => File = f)
                                                                                             .Publish();
            FileChange                                                 =  fileChange;
            AddDisposable(fileChange.Connect());

            // An event reporting no file name aborts the current playback run.
            AddDisposable(_playbackFileRouter.ObserveNoFileName()
                                             .Subscribe(_ => _playbackFile.AbortRun()));
            // These two streams are not published, so each subscriber gets its own subscription to
            // the router.
            FileMissing                                                =  _playbackFileRouter.ObserveFileNotFoundChange().Select(_ => Unit.Default);
            PlaybackError                                              =  _playbackFileRouter.ObservePlaybackError();

            ISupportServerChange server = _trunkFactory.GetSupportServer(CoreLogicType.ServerCommunications);
            // The pipelines are connected before this registration, so any events raised while
            // registering or refreshing reach the cached-property updates.
            server.AddCallback(_playbackFileRouter);
            server.EventRefresh(_playbackFileRouter);

            Disposable.Create(() => _trunkFactory.GetSupportServer(CoreLogicType.ServerCommunications)
                                                   ?.RemoveCallbackSafe(_playbackFileRouter))
                      .DisposeWith(this);
        }

        /// <summary>
        /// Follows the same publish-and-connect pattern as the file router. The rate router is
        /// registered with the server-communications support server in the same way.
        /// </summary>
        private void ConfigurePlaybackRateRouter() {
            _playbackRateRouter = new PlaybackRateRouter();
            
            IConnectableObservable<double> frameRateChange       =  _playbackRateRouter.ObserveFrameRateChange()
                                                                                       .Select(_ => _frameRate.FrameRate)
                                                                                       .Where (fr    => Math.Abs(FrameRate - fr) > .001)
                                                                                       .Do    (fr     => FrameRate = fr)
                                                                                       .Publish();
            
            FrameRateChange = frameRateChange;
            AddDisposable(frameRateChange.Connect());

            // This stream has no change filter, so every loop event is forwarded. The Do step
            // writes the value it just read back through the LoopPlayback setter.
            IConnectableObservable<bool> loopPlaybackChange      = _playbackRateRouter.ObserveLoopContinuouslyChange()
                                                                                      .Select(_ => _playbackRate.LoopContinuously)
                                                                                      .Do    (l => LoopPlayback  = l)
                                                                                      .Publish();

            LoopPlaybackChange = loopPlaybackChange;
            AddDisposable(loopPlaybackChange.Connect());

            ISupportServerChange server = _trunkFactory.GetSupportServer(CoreLogicType.ServerCommunications);
            server.AddCallback(_playbackRateRouter);
            server.EventRefresh(_playbackRateRouter);
        }
        
        
        /// <summary>
        /// Builds a new range from the source's ulong start and count, narrowed to int.
        /// </summary>
        private FrameRange GetFrameRange() => new FrameRange((int)_playbackFile.StartRecord,
                                                             (int)_playbackFile.NumberOfRecords);

        /// <summary>
        /// In Manual mode this callback paces playback: each finished frame distribution advances
        /// one record, but only while the source is Running.
        /// </summary>
        private void OnProcessingFinish(object sender) {
            if (_sourceStartStop.Status == DataSourceStatus.Running &&
                Mode                    == FileConsolePlaybackMode.Manual)
                _playbackRate.Next();
        }

        /// <summary>
        /// Runs when the source status changes to Running in Manual mode. It positions playback
        /// just after the frame buffer's current frame and wraps to 1 when the buffer is full.
        /// </summary>
        private void WhenSourceStatusChanges(object sender) {
            if (Mode                           != FileConsolePlaybackMode.Manual)    return;
            if (_sourceStartStop.Status        != DataSourceStatus.Running)          return;

            // For example, with Capacity 100 and CurrentFrameNum 100 the start is 1, and with
            // CurrentFrameNum 40 it is 41.
            ulong startFrame              = (ulong) (_frameBuffer.CurrentFrameNum==_frameBuffer.Capacity ?
                                                     1 :
                                                     _frameBuffer.CurrentFrameNum + 1);
          
            _playbackFile.StartRecord     =  startFrame;
            // When looping, the whole file length is requested. Otherwise the count runs to the
            // end of the file: with TotalRecords 500 and start 41 it is 460, and with start 1 it
            // is 500.
            _playbackFile.NumberOfRecords =  LoopPlayback ?
                                                 _playbackFile.TotalRecords :
                                                 Math.Min(_playbackFile.TotalRecords,
                                                           _playbackFile.TotalRecords - startFrame + 1);
            
        }
    }
}
