namespace RingCoreProfiler.ResultEngine
{
    using Fenreria.Interfaces;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.DataSourceManager;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.ResultEngine;
    using Fenreria.Shared;
    using Fenreria.Shared.Routers.Result_Engine;
    using RingCoreProfiler.Interfaces;
    using RingCoreProfiler.Interfaces.ResultEngine;
    using RingCoreProfiler.Shared.Routers;
    using Fenreria.TreePattern.Interfaces;
    using System;

    /// <summary>
    /// A custom core result processor which uses calculations from the core and ring partitioned
    /// result processor to add in core-only calculations that are not desired in the ring or full
    /// frames.
    /// </summary>
    public class CoreResultProcessor : ResultProcessor
    {
        /// <summary>
        /// A reference to this processor's core aperture
        /// </summary>
        private readonly ICoreAperture _coreAperture;

        /// <summary>
        /// As we use the core aperture to determine the core lines, we keep a hold of the lines so
        /// that they don't disappear when the processing is done.
        /// </summary>
        private LineCollection _coreLineCollection;

        /// <summary>
        /// Used to determine whether we are "running" a live frame source            
        /// </summary>
        private ISourceStartStop _sourceStartStop;

        /// <summary>
        /// Dirty work around to track if the frame has been received.  We need this flag because
        /// we do not have "call back" on location or size control movement, unless the frame has
        /// been received.
        /// </summary>
        private bool _receivingFrame;

        /// <summary>
        /// A collection of core-specific calculations which for the most part just become the ring
        /// calculations but with the core aperture applied to the data
        /// </summary>
        private readonly ServerChangeCollection<ICoreCalculation> _coreCalculations = new ServerChangeCollection<ICoreCalculation>();

        /// <summary>
        /// The automatic ring/core aperture settings
        /// </summary>
        private IRingCoreApertureSettings _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreResultProcessor"/> class.
        /// </summary>
        /// <param name="resultEngineCLT">
        /// The result engine where this processor starts.  In our case, this is the trunk
        /// </param>
        /// <param name="locker">
        /// The lock object used to ensure that a frame is not received while a calculation is
        /// taking place.
        /// </param>
        /// <param name="partition">
        /// The partition rule used to create the lines
        /// </param>
        public CoreResultProcessor(ISupportInterfaceX resultEngineCLT, ICalculationLocker locker, IPartition partition)
            : base(resultEngineCLT, locker, partition)
        {
            _partition = partition;
            // The core aperture is resolved from the engine the base constructor stored, and
            // construction fails if it is missing.
            _coreAperture = (_engine.GetInterfaceX(nameof(RingCoreInterfaces.CORE_APERTURE)) as ICoreAperture) ?? throw new InvalidOperationException("The CoreResultsProcessor is unable to find the CoreAperture");
            // The data source manager lookup is cast without a null check, so it must exist; the
            // start/stop lookup may still yield null.
            _sourceStartStop = ((resultEngineCLT.GetInterfaceX(nameof(ResultEngineInterfaces.DATA_SOURCE_TRUNK)) as ISupportGetInterfaceX).GetInterfaceX(nameof(DataSourceInterfaces.START_STOP_SOURCE))) as ISourceStartStop;
            var callback = new ApertureChangeRouter();
            callback.DimensionsChange += CoreApertureChange;
            // A DimensionsChange on the aperture recalculates frozen data through
            // CoreApertureChange.
            if (!_coreAperture.AddCallback(callback))
            {
                throw new InvalidOperationException("The CoreResultsProcessor is unable to register for CoreAperture changes");
            }

            _settings = (_engine.GetInterfaceX(nameof(RingCoreInterfaces.RING_CORE_APERTURE_SETTINGS)) as IRingCoreApertureSettings) ?? throw new InvalidOperationException("The CoreResultsProcessor is unable to find the RingCoreApertureSettings");
            var cb = new RingCoreApertureSettingChangeRouter();
            if (!_settings.AddCallback(cb))
            {
                throw new InvalidOperationException("The CoreResultsProcessor is unable to register for RingCoreApertureSettings changes");
            }

            // A mode change or an auto toggle alters the aperture geometry, so both go through the
            // same recalculation path as a dimension change.
            cb.ModeChange += CoreApertureChange;
            cb.AutoEnabledChange += CoreApertureChange;
        }

        /// <summary>
        /// In the case that the data is frozen (not receiving a frame) and the user changes any aperture settings
        /// we need to invalidate the calcualtion and recalculate the results
        /// </summary>
        /// <param name="sender">
        /// Unused
        /// </param>
        private void CoreApertureChange(object sender)
        {
            // Recalculation happens only for a held, frozen frame: a live source or a frame in
            // progress will recalculate anyway. A null start/stop source throws here once a frame
            // is held.
            if (_currentFrame == null || _sourceStartStop.Status == DataSourceStatus.Running || _receivingFrame)
            {
                return;
            }

            // This is reached only while the source is stopped and no frame is being received.
            InvalidateCalculations();
        }

        /// <summary>
        /// Receives the frame, performs the calculations, and announces to the subscibers
        /// </summary>
        /// <param name="frame">
        /// The frame to calculate upon
        /// </param>
        public override void ReceiveFrame(IFrame frame)
        {
            // This flag stays set through the locked work so that aperture changes triggered by
            // the frame do not start a second recalculation.
            _receivingFrame = true;
            base.ReceiveFrame(frame);

            // The lock keeps a frame from being received while a calculation is taking place.
            _locker.LockCalculation(() =>
            {
                _currentFrame = frame;
                if (_currentFrame == null)
                {
                    // With a null frame the core results are left as they were and nothing more is
                    // done.
                    return;
                }

                if (!_currentFrame.HasData)
                {
                    // A frame without data clears the core results rather than keeping values from
                    // an older frame.
                    _coreCalculations.CallAll(cb => cb.ClearResultValues());
                    return;
                }

                // supress events until the calculation is done, at which time any that have receievd new values will update
                foreach (var calc in _calculations.GetCallbacks())
                {
                    // Suppression keeps calculations from announcing intermediate values while the
                    // aperture moves to its new position.
                    calc.SupressResultEvents = true;
                }

                // update the core aperture with the frame
                _coreAperture.ReceiveFrame(_currentFrame);

                // unsupress
                foreach (var calc in _calculations.GetCallbacks())
                {
                    calc.SupressResultEvents = false;
                }

                // The collection is held in a field so the lines stay alive after processing, for
                // CalculateCore and for later use.
                _coreLineCollection = new LineCollection(frame, _coreAperture.LimitingFormat);
                _aperturedLines = _coreLineCollection;
                DistributeAperturedLines();
                // Core calculations run after the lines are distributed, so they see the current
                // apertured data.
                CalculateCore();
            });
            // This reset is skipped if anything above throws, which would leave CoreApertureChange
            // ignoring every later change.
            _receivingFrame = false;
        }

        /// <summary>
        /// Performs the core calculations
        /// </summary>
        private void CalculateCore()
        {
            _coreCalculations.CallAll(cb =>
            {
                // The pattern only rejects null; the items are already typed as core calculations.
                if (cb is {} cic)
                {
                    cic.ReceiveData(_currentFrame, _coreLineCollection);
                }

                cb.SafeCalculate();
            });
        }

        /// <summary>
        /// Used to add additional core-based calculations which build off of the partioned ring results
        /// </summary>
        /// <param name="callback">
        /// The calculation callback to subscribe. IRingCoreCalculations can not be added to this processor
        /// </param>
        /// <returns>
        /// True if the callback was added.  False if it is already among the subscriptions.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// If an IRingAndCorePartitionedCalculation type is passed in.
        /// </exception>
        public override bool AddCallback(IServerChange callback)
        {
            switch (callback)
            {
                case IRingCoreCalculation:
                    // Ring/core partitioned calculations are refused outright rather than being
                    // routed to the base processor.
                    throw new InvalidOperationException("Shouldn't calculate ring/core on this partion");
                case ICoreCalculation:
                    // Core calculations go to their own collection and run only in CalculateCore,
                    // not in the base calculation pass.
                    return _coreCalculations.AddCallback(callback as ICoreCalculation);
                default:
                    return base.AddCallback(callback);
            }
        }

        /// <summary>
        /// Used to remove subscribers that no lone need calculations.  Attempting to remove a
        /// calculation result that isn't already subscribed will have no effect
        /// </summary>
        /// <param name="callback">
        /// The calculation callback to remove                                     
        /// </param>
        /// <returns>
        /// True if the calculation was removed.
        /// </returns>
        public override bool RemoveCallback(IServerChange callback) => (callback is ICoreCalculation) ? _coreCalculations.RemoveCallback(callback as ICoreCalculation) : base.RemoveCallback(callback);
    }
}
