/*
 * Controls frame summing and averaging on a processor, with a master enabled flag that holds both
 * at a count of 1 while processing is disabled. Count changes reported by the processor reach the
 * UI through published observables. While the flag is off, each reported change triggers a reset
 * to 1, so outside changes are reverted. The flag's state is pushed through a BehaviorSubject,
 * which starts at true and gives each new subscriber the current value.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Controllers {
    public class FrameProcessingController : DisposableBase, IFrameProcessingController {
        private readonly BehaviorSubject<bool> _processingEnabledObservable;
        private readonly IProcessor _processor;

        public FrameProcessingController(IProcessor processor) {
            _processor = processor ?? throw new ArgumentNullException(nameof(processor));
            // Processing starts enabled, matching the BehaviorSubject's initial true.
            IsProcessingEnabled = true;
            _processingEnabledObservable = new BehaviorSubject<bool>(true).DisposeWith(this);

            // Count changes arrive only through this callback interface, so a processor without it
            // is rejected.
            if (!(processor is ISupportServerChange server)) {
                throw new ArgumentException("The processor does not support server change callbacks.");
            }

            var router = new ProcessorRouter();

            // Subscribers are attached before Connect, so the revert handler below sees every
            // summing change the router reports.
            var sumObservable = router.ObserveSummingCountChange().Publish();
            FrameSummingCountChanged = sumObservable;
            (FrameSummingCountChanged
                    .Where(_ => IsProcessingEnabled == false)
                    .Subscribe(_ => { DisableFrameSumming(); }))
                .DisposeWith(this);
            (sumObservable.Connect()).DisposeWith(this);

            // The variable is reused for the averaging stream; the summing stream is already
            // connected and held by FrameSummingCountChanged.
            sumObservable = router.ObserveAveragingCountChange().Publish();
            FrameAveragingCountChanged = sumObservable;
            (FrameAveragingCountChanged
                    .Where(_ => IsProcessingEnabled == false)
                    .Subscribe(_ => { DisableFrameAveraging(); }))
                .DisposeWith(this);
            (sumObservable.Connect()).DisposeWith(this);

            server.AddCallback(router);
            AddDisposable(Disposable.Create(() => { server.RemoveCallback(router); }));
        }

        public IObservable<FrameCount> FrameSummingCountChanged { get; }
        public IObservable<FrameCount> FrameAveragingCountChanged { get; }

        public FrameCount FrameSummingCount => new FrameCount(_processor.FrameSummingCount);

        public FrameCount FrameAveragingCount => new FrameCount(_processor.FrameAverageCount);

        public bool IsProcessingEnabled { get; private set; }

        public IObservable<bool> IsProcessingEnabledChange => _processingEnabledObservable;

        public void DisableFrameAveraging() {
            // A count of 1 is the disabled state, and the processor is written only when the count
            // differs, so repeated calls make no write.
            if (_processor.FrameAverageCount == 1) {
                return;
            }

            _processor.FrameAverageCount = 1;
        }

        public void DisableFrameProcessing() {
            // The flag is cleared before the resets, so any change the processor reports for them
            // passes the Where filters; the Disable calls that follow find the count already 1 and
            // return.
            IsProcessingEnabled = false;
            DisableFrameAveraging();
            DisableFrameSumming();
            _processingEnabledObservable.OnNext(false);
        }

        public void DisableFrameSumming() {
            if (_processor.FrameSummingCount == 1) {
                return;
            }

            _processor.FrameSummingCount = 1;
        }

        public void EnableFrameAveraging(FrameCount frameCount) {
            // While processing is disabled the requested count is replaced by 1, so
            // EnableFrameAveraging(4) then leaves averaging off; the processor is written only
            // when the value changes.
            var count = (ushort)frameCount.Value;
            
            if (!IsProcessingEnabled) {
                count = 1;
            }

            if (_processor.FrameAverageCount == count) {
                return;
            }

            _processor.FrameAverageCount = count;
        }

        public void EnableFrameProcessing() {
            // Re-enabling does not restore earlier counts: summing and averaging stay at 1 until
            // EnableFrameSumming or EnableFrameAveraging is called.
            IsProcessingEnabled = true;
            _processingEnabledObservable.OnNext(true);
        }

        public void EnableFrameSumming(FrameCount frameCount) {
            // Same rule as averaging: the cast count becomes 1 while processing is disabled, and
            // it is written only when it differs.
            var count = (ushort)frameCount.Value;
            if (!IsProcessingEnabled) {
                count = 1;
            }
            if (_processor.FrameSummingCount == count) {
                return;
            }

            _processor.FrameSummingCount = count;
        }
    }
}
