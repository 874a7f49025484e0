/*
 * Exposes the frame buffer, the capture settings and the data source start/stop state to the UI,
 * each as a current value plus a matching observable. The constructor wires four routers. Each
 * router is turned into observables, registered as a callback on its server and refreshed, and
 * removal of the callback is tied to the controller's disposal. Frame numbers are 1-based, and a
 * capture count of 0 on the capture object stands for an infinite count. On every source status
 * change, the raw data source router is attached to the consumer's current raw trunk, so frame
 * format changes feed the buffered frame size stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers {
    public class FrameCaptureController : DisposableBase, IFrameCaptureController {
        private readonly ICapture _capture;
        private readonly IConsumer _consumer;
        private readonly ISupportServerChange _dataSourceServerChange;
        private readonly IFrameBuffer _frameBuffer;
        private readonly IManageFrameComputers _frameComputersManager;
        private readonly RawDataSourceRouter _rawDataSourceRouter;
        private readonly ISourceStartStop _sourceStartStop;
        private ICoreLogicTrunk _currentTrunk;
        private int? _lastNumberOfFrames;

        public FrameCaptureController(IFrameBuffer frameBuffer, IManageFrameComputers frameComputersManager,
            ICapture capture, ITrunkFactory trunkFactory, IConsumer consumer, ISourceStartStop sourceStartStop) {
            _frameBuffer = frameBuffer ?? throw new ArgumentNullException(nameof(frameBuffer));
            _frameComputersManager = frameComputersManager ??
                                     throw new ArgumentNullException(nameof(frameComputersManager));
            _capture = capture ?? throw new ArgumentNullException(nameof(capture));
            _dataSourceServerChange = trunkFactory.GetSupportServer(CoreLogicType.DataSource);
            _consumer = consumer ?? throw new ArgumentNullException(nameof(consumer));
            _sourceStartStop = sourceStartStop ?? throw new ArgumentNullException(nameof(sourceStartStop));

            // Created before the Configure calls because ConfigureFrameBufferEvents reads its
            // frame format observable, and SwapRawRouter later attaches this same instance to each
            // new raw trunk.
            _rawDataSourceRouter = new RawDataSourceRouter(nameof(FrameCaptureController));
            ConfigureFrameBufferEvents();
            ConfigureSourceStartStopEvents();
            ConfigureCaptureRateEvents();
            ConfigureCaptureEvents();
        }

        public ulong BufferedFrameSize => _capture.BufferedFrameSize;

        public IObservable<ulong> BufferedFrameSizeChange { get; private set; }

        public int CaptureRate { get; private set; }

        public IObservable<int> CaptureRateChange { get; private set; }

        public int CurrentFrameNumber => _frameBuffer.CurrentFrameNum;

        public IObservable<int> CurrentFrameNumberChange { get; private set; }

        public int FrameBufferSize {
            get => _frameBuffer.NumFrames;
            set => _frameBuffer.NumFrames = value;
        }

        public IObservable<int> FrameBufferSizeChange { get; private set; }

        /// <summary>
        /// True only for DataSourceStatus.Running; every other status counts as not capturing.
        /// </summary>
        public bool IsCapturing => _sourceStartStop.Status == DataSourceStatus.Running;

        public IObservable<bool> IsCapturingChange { get; private set; }

        public IList<int> LockedFrames => _frameBuffer.WriteProtectList;

        /// <summary>
        /// Scans frames 1 through FrameBufferSize and stops at the first non-null frame that has
        /// data; a buffer size of 0 gives an empty range and so false.
        /// </summary>
        public bool BufferHasData => Enumerable.Range(1, FrameBufferSize)
            .Any(fn => {
                var frame = _frameBuffer.GetFrame(fn);
                return frame != null && frame.HasData;
            });

        public FrameCount FrameCaptureCount { get; private set; }

        public IObservable<FrameCount> FrameCaptureCountChange { get; private set; }

        public void DispatchFrame(int frameNumber) {
            // Valid frame numbers run from 1 to NumFrames; anything outside, such as 0 or
            // NumFrames + 1, returns without dispatching.
            if (frameNumber <= 0 || frameNumber > _frameBuffer.NumFrames) {
                return;
            }
            DispatchFrame(_frameBuffer.GetFrame(frameNumber));
        }

        public void DispatchFrame(IFrame frame) {
            _frameComputersManager.ComputeFrame(frame);
        }


        
        public IFrame GetFrameFromBuffer(int frameNumber) {
            return _frameBuffer.GetFrame(frameNumber);
        }

        /// <summary>
        /// Delegates straight to GetFrameFromBuffer, so both return the same frame.
        /// </summary>
        public IFrame GetFrameFromBufferForLoad(int frameNumber) {
            return GetFrameFromBuffer(frameNumber);
        }

        public void UnlockFrame(int frameNumber) {
            _frameBuffer.ReleaseWriteProtect(frameNumber);
        }

        public void SetFrameCaptureCount(FrameCount frameCount) {
            // Infinite is stored as 0 on the capture object and ConfigureCaptureEvents maps 0 back
            // to FrameCount.Infinite, so FrameCount(25) round-trips as 25 and Infinite as 0.
            _capture.NumFramesToProcess = frameCount.IsInfinite ? 0 : frameCount.Value;
        }

        public void LockAllFrames() {
            // Switches on write protection for the whole buffer with one flag, while UnlockFrame
            // releases protection one frame number at a time and LockedFrames reads the protected
            // list.
            _frameBuffer.WriteProtectAllOn = true;
        }

        private void ConfigureCaptureEvents() {
            var captureRouter = new CaptureChangeRouter();
            //hook to whatever causes a _Capture.NumFramesToProcess change through the router
            FrameCaptureCountChange = captureRouter.ObserveNumFramesToProcessChange().Select(_ =>
                _capture.NumFramesToProcess == 0 ? FrameCount.Infinite : new FrameCount(_capture.NumFramesToProcess));
            // Subscribed before the router is registered and refreshed, so the refreshed count
            // already reaches FrameCaptureCount.
            FrameCaptureCountChange.Subscribe(fc => { FrameCaptureCount = fc; });
            _capture.AddCallback(captureRouter);
            _capture.EventRefresh(captureRouter);
            // Ties removal of the callback to this controller's disposal so the capture object
            // stops calling the router afterwards.
            Disposable.Create(() => { _capture.RemoveCallback(captureRouter); })
                .DisposeWith(this);
        }

        private void ConfigureCaptureRateEvents() {
            var captureRateRouter = new CaptureRateRouter();
            CaptureRateChange = captureRateRouter.ObserveRateChange();
            // Keeps CaptureRate at the last rate the router reports; it is set up before
            // AddCallback and EventRefresh so the refresh already finds a subscriber.
            CaptureRateChange.Subscribe(r => { CaptureRate = r; });
            _dataSourceServerChange.AddCallback(captureRateRouter);
            _dataSourceServerChange.EventRefresh(captureRateRouter);
            AddDisposable(Disposable.Create(() => { _dataSourceServerChange.RemoveCallback(captureRateRouter); }));
        }


        private void ConfigureFrameBufferEvents() {
            var frameBufferRouter = new FrameBufferRouter();

            // The filter state lives in the shared _lastNumberOfFrames field, so
            // Publish().RefCount() makes every subscriber share one pipeline; separate
            // subscriptions would each run the Do, and a later subscriber would find the size
            // already recorded and miss it.
            FrameBufferSizeChange = frameBufferRouter.ObserveBufferSizeChange()
                .Select(_ => _frameBuffer.NumFrames)
                .Where(_ => {
                    // Drops a size equal to the last one emitted, and the first value always
                    // passes because _lastNumberOfFrames starts null; sizes 10, 10, 20 therefore
                    // emit 10 and 20.
                    return _lastNumberOfFrames.HasValue == false || _lastNumberOfFrames.Value != _;
                })
                .Do(_ => { _lastNumberOfFrames = _; })
                .Publish()
                .RefCount();

            var frameServeEvent = frameBufferRouter.ObserveFrameServe();
            var frameFormatEvent = _rawDataSourceRouter.ObserveFrameFormatChange();

            // Unlike the buffer size stream, this stream and the next are not shared, so each
            // subscriber keeps its own DistinctUntilChanged state.
            CurrentFrameNumberChange = frameServeEvent
                .Select(_ => _frameBuffer.CurrentFrameNum)
                .DistinctUntilChanged();

            // The buffered frame size is re-read both when a frame is served and when the raw
            // router reports a format change.
            BufferedFrameSizeChange = frameServeEvent.Merge(frameFormatEvent)
                .Select(_ => _capture.BufferedFrameSize)
                .DistinctUntilChanged();

            _dataSourceServerChange.AddCallback(frameBufferRouter);
            // Refresh follows AddCallback so the router is already registered when the refresh
            // runs.
            _dataSourceServerChange.EventRefresh(frameBufferRouter);

            Disposable.Create(() => { _dataSourceServerChange.RemoveCallback(frameBufferRouter); })
                .DisposeWith(this);
        }

        private void ConfigureSourceStartStopEvents() {
            var sourceStartStopChangeRouter = new SourceStartStopChangeRouter();

            var statusChange = sourceStartStopChangeRouter.ObserveStatusChange();
            IsCapturingChange = statusChange.Select(s => s == DataSourceStatus.Running);

            // Every status change re-checks which raw trunk the consumer currently holds.
            AddDisposable(statusChange.Subscribe(_ => { SwapRawRouter(); }));

            _sourceStartStop.AddCallback(sourceStartStopChangeRouter);
            _sourceStartStop.EventRefresh(sourceStartStopChangeRouter);

            AddDisposable(Disposable.Create(() => { _sourceStartStop.RemoveCallback(sourceStartStopChangeRouter); }));
        }

        private void SwapRawRouter() {
            var rawTrunk = _consumer.RawDataSourceTrunk;

            // Skips re-registration when the trunk has not changed, so a repeated status event
            // does not add the router to the same trunk again.
            if (ReferenceEquals(_currentTrunk, rawTrunk)) {
                return;
            }

            // A null trunk is still stored, so a later non-null trunk counts as a change and gets
            // the router.
            _currentTrunk = rawTrunk;
            _currentTrunk?.AddCallback(_rawDataSourceRouter);
        }
    }
}
