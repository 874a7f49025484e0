/*
 * Result processor for the ring-core partition. For each frame it builds the core line collection
 * and resizes the ring aperture. It then builds the ring line collection and subtracts the core
 * lines from it. Finally it feeds the data to ring and ring-core calculations, which are kept in
 * their own callback collection rather than the base one. A change to either aperture's dimensions
 * or to the aperture settings invalidates calculations. This does not happen before the first
 * frame, while the data source is stopping, or during frame processing.
 */
using RingCoreProfiler.Interfaces;
using RingCoreProfiler.Interfaces.ResultEngine;
using RingCoreProfiler.Shared.Routers;
using RingCoreProfiler.Shared;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using Fenreria.Interfaces.DataSource;

namespace RingCoreProfiler.ResultEngine
{
    /// <summary>
    /// This class is responsible doing the actual calculations. A result processor is given partition
    /// and its responsible channeling the frames through the apertures.
    /// </summary>
    public class RingCoreResultProcessor : Fenreria.ResultEngine.ResultProcessor
    {
        private readonly ICoreAperture _coreAperture;
        private readonly ISourceStartStop _sourceStartStop;

        private readonly IRingAperture _ringAperture;
        private LineCollection _coreLineCollection;
        private LineCollection _ringLineCollection;
        /// <summary>
        /// True for the whole of ReceiveFrame, so aperture changes caused by that frame's
        /// auto-sizing do not trigger another invalidation.
        /// </summary>
        private bool _receivingFrame;

        private readonly IRingCoreApertureSettings _settings;

        /// <summary>
        /// Calculations that implement IRingCalculation or IRingCoreCalculation; the base class
        /// collection holds all other calculations.
        /// </summary>
        private readonly ServerChangeCollection<ICalculation> _ringCoreCalculations = new ServerChangeCollection<ICalculation>();

        public RingCoreResultProcessor(ISupportInterfaceX resultEngineCLT, ICalculationLocker locker, IPartition partition)
            : base(resultEngineCLT, locker, partition)
        {
            _partition = partition;

            _coreAperture = _engine.GetInterfaceX(RingCoreInterfaces.CORE_APERTURE.ToString()) as ICoreAperture;
            if (_coreAperture == null)
                throw new InvalidOperationException($"The {nameof(ResultProcessor)} is unable to find the {nameof(CoreAperture)}");
            _autoAperture.IsEnabled = false;

            _ringAperture = _engine.GetInterfaceX(RingCoreInterfaces.RING_APERTURE.ToString()) as IRingAperture
                ?? throw new InvalidOperationException($"The {nameof(ResultProcessor)} is unable to find the {nameof(RingAperture)}");

            _coreAperture = _engine.GetInterfaceX(RingCoreInterfaces.CORE_APERTURE.ToString()) as ICoreAperture;
            _sourceStartStop = (resultEngineCLT
                .GetInterfaceX(nameof(ResultEngineInterfaces.DATA_SOURCE_TRUNK)) as ISupportGetInterfaceX)
                .GetInterfaceX(nameof(DataSourceInterfaces.START_STOP_SOURCE)) as ISourceStartStop;

            var apertureRouter = new ApertureChangeRouter();

            // A single router listens to both apertures, so a dimension change on either one
            // reaches RingCoreApertureChange.
            if (!_coreAperture.AddCallback(apertureRouter))
                throw new InvalidOperationException($"The {nameof(ResultProcessor)} is unable to register for {nameof(CoreAperture)} changes");
            if (!_ringAperture.AddCallback(apertureRouter))
                throw new InvalidOperationException($"The {nameof(ResultProcessor)} is unable to register for {nameof(RingAperture)} changes");

            apertureRouter.DimensionsChange += RingCoreApertureChange;

            var settingsRouter = new RingCoreApertureSettingChangeRouter();
            _settings = _engine.GetInterfaceX(RingCoreInterfaces.RING_CORE_APERTURE_SETTINGS.ToString()) as IRingCoreApertureSettings;
            _settings.AddCallback(settingsRouter);

            // Changes to the mode or to auto-enable also invalidate calculations, because they
            // change how the ring aperture is sized.
            settingsRouter.ModeChange += RingCoreApertureChange;
            settingsRouter.AutoEnabledChange += RingCoreApertureChange;
        }

        private void RingCoreApertureChange(object sender)
        {
            if (_currentFrame == null || _sourceStartStop.Status == DataSourceStatus.Stopping || _receivingFrame)
                return;

            InvalidateCalculations();
        }

        public override void ReceiveFrame(IFrame frame)
        {
            _receivingFrame = true;
            base.ReceiveFrame(frame);

            // The frame update and the ring-core calculations run inside the shared calculation
            // locker.
            _locker.LockCalculation(() =>
            {
                _currentFrame = frame;

                if (_currentFrame == null)
                    return;

                // A frame with no data clears only the ring-core results and keeps the previous
                // line collections.
                if (!_currentFrame.HasData)
                {
                    _ringCoreCalculations.CallAll(cb => cb.ClearResultValues());
                    return;
                }

                // The core lines are built from the core aperture as it stands; only the ring
                // aperture is resized during this method.
                _coreLineCollection = new LineCollection(frame, _coreAperture.LimitingFormat);

                // suppress result this is huge performance improvement
                foreach (var calc in _calculations.GetCallbacks())
                {
                    calc.SupressResultEvents = true;
                }

                _ringAperture.ReceiveFrame(_currentFrame);
                _ringLineCollection = new LineCollection(frame, _ringAperture.LimitingFormat);

                foreach (var calc in _calculations.GetCallbacks())
                {
                    calc.SupressResultEvents = false;
                }

                // Ring calculations receive the ring collection with the core collection
                // subtracted from it.
                _ringLineCollection -= _coreLineCollection;

                CalculateRingCore();
            });

            _receivingFrame = false;
        }

        private void CalculateRingCore()
        {
            // A calculation that implements both interfaces gets ReceiveData twice, and the base
            // class's apertured lines arrive last. Only calculations that are not already current
            // are recalculated.
            _ringCoreCalculations.CallAll(cb =>
            {
                if (cb is IRingCalculation)
                {
                    cb.ReceiveData(_currentFrame, _ringLineCollection);
                }
                if (cb is IRingCoreCalculation)
                {
                    cb.ReceiveData(_currentFrame, _aperturedLines);
                }

                if (!cb.IsCurrent)
                    cb.SafeCalculate();
            });
        }

        public override bool AddCallback(IServerChange callback)
        {
            // Ring and ring-core calculations are kept out of the base collection, so the base
            // processing never feeds them.
            if (callback is IRingCalculation || callback is IRingCoreCalculation)
                return _ringCoreCalculations.AddCallback(callback as ICalculation);

            return base.AddCallback(callback);
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            if (callback is IRingCalculation || callback is IRingCoreCalculation)
                return _ringCoreCalculations.RemoveCallback(callback as ICalculation);

            return base.RemoveCallback(callback);
        }
    }
}
