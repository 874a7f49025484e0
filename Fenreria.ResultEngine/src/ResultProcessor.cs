/*
 * Feeds each incoming frame to a set of registered calculations and runs them. A frame is cut into
 * line collections: scan lines over the partition's limiting format, optionally narrowed by a
 * manual and then an automatic aperture, plus cursor lines taken from the registered cursor.
 * Two-dimensional calculations and ICalculate callbacks get the apertured lines, while
 * Calculation1D instances get the cursor lines. ReceiveFrame only distributes data, and
 * ComputeFrame then runs every calculation that is not current. Format, data-source and offset
 * changes drop the cached line collections so the next frame rebuilds them, while aperture, axis
 * and energy changes re-run ReceiveFrame and then ComputeFrame. All shared state is read and
 * written inside _locker.LockCalculation.
 */
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Frame;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// Serves three kinds of callback (calculations, ICalculate consumers such as the cursor, and
    /// processing monitors) and is itself a callback of many engine and data-source services.
    /// </summary>
    public class ResultProcessor : IResultProcessor, IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey, ISupportServerChange, ICalculationInvalidatable, IDisposable
    {

        /// <summary>
        /// Resolves each collaborator by string key from the engine or the data-source trunk. It
        /// throws InvalidOperationException as soon as one is missing or rejects a callback, so a
        /// constructed instance has every required service set.
        /// </summary>
        public ResultProcessor(ISupportInterfaceX resultEngineCLT, ICalculationLocker locker, IPartition partition)
        {
            UniqueKey = Guid.NewGuid().ToString();
            if (partition == null)
                throw new ArgumentNullException("partition");
            // A null engine raises InvalidOperationException rather than ArgumentNullException,
            // unlike the partition and locker checks.
            _engine = resultEngineCLT ?? throw new InvalidOperationException("ResultProcessor construction requires a ResultEngineCLT");
            _locker = locker ?? throw new ArgumentNullException("locker");
            _mp = resultEngineCLT.GetInterfaceX("PROCESSOR_MONITOR") as IMonitorProcesses;
            if (_mp == null)
            {
                throw new InvalidOperationException("ResultProcessor needs to be able to get the process monitor");
            }
            _dsTrunk = (ISupportInterfaceX)resultEngineCLT.GetInterfaceX("DATA_SOURCE_TRUNK");
            if (_dsTrunk == null)
            {
                throw new InvalidOperationException("The ResultProcessor is unable to find the DataSource trunk");
            }
            // _dsRouter is only added to a raw data source inside DSChanged and AttachPartition
            // refreshes it, so the handler is hooked up before either can run.
            _dsRouter.FrameFormatChange += FrameFormatChange;
            _ssc = _dsTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISourceSelectConnect;
            if (_ssc == null)
            {
                throw new InvalidOperationException("ResultProcessor unable to find SourceSelectConnect in data source trunk");
            }
            // Handlers are attached before AddCallback and EventRefresh, so any event raised
            // during registration already reaches DSChanging and DSChanged.
            _dscr.DSChanging += DSChanging;
            _dscr.DSChanged += DSChanged;
            if (!_ssc.AddCallback(_dscr))
            {
                throw new InvalidOperationException("ResultProcessor unable to register with SourceSelectConnect for DataSouce events");
            }
            _ssc.EventRefresh(_dscr);
            this._fcm = _dsTrunk.GetInterfaceX("FRAME_COMPUTER_MANAGER") as IManageFrameComputersImmediate;
            if (_fcm == null)
            {
                throw new InvalidOperationException("ResultProcessor was unable to locate the frame computer manager in the data source trunk");
            }
            _router.FormatChange += LimitingFormatChange;
            this._settingsManager = resultEngineCLT.GetInterfaceX("RESULT_SETTINGS") as ISupportServerChange;
            if (_settingsManager == null)
            {
                throw new InvalidOperationException("ResultProcessor is unable to find the ProgrammableSettingsManager");
            }
            // This registration is repeated by the _calculations NotEmpty handler and undone by
            // its Empty handler, so it does not stay active for the whole lifetime.
            if (!_settingsManager.AddCallback(_settingChangeRouter))
            {
                throw new InvalidOperationException("ResultProcessor is unable to register for programmable settings changes");
            }
            _settingChangeRouter.SettingsDistribute += SettingsDistributed;
            this._settingsContainer = resultEngineCLT.GetInterfaceX("RESULT_SETTINGS_CONTAINER") as IProgrammableSettingsContainer;
            if (_settingsContainer == null)
            {
                throw new InvalidOperationException("ResultProcessor is unable to find the ProgrammableSettingsContainer");
            }
            if (!_settingsContainer.AddCallback(_settingContainerRouter))
            {
                throw new InvalidOperationException("ResultProcessor is unable to register for programmable settings changes");
            }
            _settingContainerRouter.SettingDistributedChange += SettingsDistributed;
            this._energyMonitor = _engine.GetInterfaceX("ENERGY_MONITOR") as IEnergyMonitor;
            if (_energyMonitor == null)
            {
                throw new InvalidOperationException("The ResultProcessor is unable to find the EnergyMonitor");
            }
            this._processor = _dsTrunk.GetInterfaceX("PROCESSOR") as ISupportServerChange;
            if (_processor == null)
            {
                throw new InvalidOperationException("The ResultProcessor is unable to find the processor in the dsTrunk");
            }
            _processorRouter.OffsetAngleChange += OffsetAngleChange;
            if (!_processor.AddCallback(_processorRouter))
            {
                throw new InvalidOperationException("The ResultProcessor is unable to register for OffsetAngle Changes");
            }
            // The manual aperture router is built here but only registered with the manual
            // aperture once the first calculation arrives (see NotEmpty below).
            InitManualApertureRouter();
            this._manualAperture = _engine.GetInterfaceX("MANUAL_APERTURE") as IManualAperture;
            if (_manualAperture == null)
            {
                throw new InvalidOperationException("The ResultProcessor is unable to find the ManaualAperture");
            }
            // Must exist before AttachPartition runs at the end of the constructor, which
            // registers it with the per-partition auto aperture.
            _autoApertureChangeRouter = new Fenreria.Shared.Routers.Result_Engine.ApertureChangeRouter();
            _autoApertureChangeRouter.IsEnabledChange += AutoApertureIsEnabledChanged;
            this._axisIndicator = (IIndicateOnAxis)_engine.GetInterfaceX("OFF_AXIS_INDICATOR");
            if (_axisIndicator == null)
            {
                throw new InvalidOperationException("The ResultProcessor is unable to find the OffAxisIndicator");
            }
            _axisChangeRouter.AxisChangeDistributed += AxisChangeDistributed;
            if (!_axisIndicator.AddCallback(_axisChangeRouter))
            {
                throw new InvalidOperationException("The ResultProcessor failed to register for onAxis change events");
            }
            // The same ENERGY_MONITOR service is fetched again, this time as a server-change
            // source, so its state and source changes can be observed.
            var rtr = _energyRouter = new EnergyMonitorChangeRouter();
            var energy = _engine.GetInterfaceX("ENERGY_MONITOR") as ISupportServerChange;
            if (energy == null)
            {
                throw new InvalidOperationException("PETranslator is unable to register for Power Energy changes");
            }
            if (!energy.AddCallback(rtr))
            {
                throw new InvalidOperationException("PETranslator is unable to register for Power Energy changes");
            }
            // Energy changes are ignored while the monitor's source is Fixed; any other source
            // re-feeds the current frame and recomputes through StateChanged.
            rtr.StateChange += s =>
            {
                if (!(s is IEnergyMonitor mon)) return;
                if (mon.Source == EnergySource.Fixed) return;
                StateChanged();
            };
            rtr.SourceChange += s =>
            {
                if (!(s is IEnergyMonitor mon)) return;
                if (mon.Source == EnergySource.Fixed) return;
                StateChanged();
            };
            // Ties registration with the manual aperture, settings services, frame computer
            // manager and process monitor to the calculation set. When the collection raises
            // NotEmpty the processor starts receiving frames, and on Empty it stops.
            _calculations.NotEmpty += (sender, args) =>
            {
                _manualAperture.AddCallback(_manualApertureChangeRouter);
                _settingsManager.AddCallback(_settingChangeRouter);
                _settingsContainer.AddCallback(_settingContainerRouter);
                _fcm.AddFrameComputerImmediate(this);
                _mp.Register(this);
            };
            _calculations.Empty += (sender, args) =>
            {
                _manualAperture.RemoveCallback(_manualApertureChangeRouter);
                _settingsManager.RemoveCallback(_settingChangeRouter);
                _settingsContainer.RemoveCallback(_settingContainerRouter);
                _fcm.RemoveFrameComputerImmediate(this);
                _mp.UnRegister(this);
            };
            // Cursor events matter only to 1D calculations, so they are subscribed while any
            // exist; on Empty the stale cursor lines are dropped too.
            _1Dcalculations.NotEmpty += (sender, args) =>
            {
                _cursorRouter.CursorPositionChange += CursorPositionChanged;
                _cursorRouter.CursorTrackingChange += CursorTrackingChanged;
            };
            _1Dcalculations.Empty += (sender, args) =>
            {
                _cursorRouter.CursorPositionChange -= CursorPositionChanged;
                _cursorRouter.CursorTrackingChange -= CursorTrackingChanged;
                _cursorLines = null;
            };
            // Runs last because it needs _ssc, _engine and _autoApertureChangeRouter, all set
            // above.
            AttachPartition(partition);
        }

        #region IResultProcesor Interface


        public string UniqueKey { get; }


        /// <summary>
        /// Dispatches by type: ICalculation is tested first, so an object that is also ICalculate
        /// is registered only as a calculation. Returns false when the matching collection refuses
        /// the callback or the type is not recognised.
        /// </summary>
        public virtual bool AddCallback(IServerChange callback)
        {
            if (callback is ICalculation calculation)
            {
                if (!_calculations.AddCallback(calculation))
                {
                    return false;
                }
                // Keeps the calculation's orientation result for CalcCursorLines; a later
                // calculation carrying the same key replaces the earlier one.
                if (calculation.Results.ContainsKey("Orientation_DoesNotForceOffAxis"))
                {
                    _orientation = calculation.Results["Orientation_DoesNotForceOffAxis"];
                }
                if (calculation is Calculation1D calculation1D)
                {
                    // Added to _1Dcalculations after _calculations, so the general NotEmpty
                    // registration happens before cursor events are subscribed.
                    _1Dcalculations.AddCallback(calculation1D);
                    ResultTrace.Source.Information(() => ResultTrace.GetCalculationTrace(ResultTrace.GetResultProcessorTrace("1D calculation added", this), calculation, true));
                    // Under the lock the new calculation is served at once. Lines are rebuilt if a
                    // frame with data exists but no apertured lines do, cursor lines are made if
                    // missing, and the calculation is fed and run without waiting for the next
                    // frame.
                    _locker.LockCalculation(() =>
                    {
                        FrameConnectionArrived();
                        if (!CursorDataAvailable())
                        {
                            CalcCursorLines();
                        }
                        CalculateWithCursor(calculation);
                    });
                }
                else
                {
                    // 2D calculations take the apertured lines rather than cursor lines.
                    ResultTrace.Source.Information(() => ResultTrace.GetCalculationTrace(ResultTrace.GetResultProcessorTrace("2D calculation added", this), calculation, true));
                    _locker.LockCalculation(() =>
                    {
                        FrameConnectionArrived();
                        CalculateWithAperture(calculation);
                    });
                }
                return true;
            }
            if (callback is ICalculate calculate)
            {
                if (!_calculates.AddCallback(calculate))
                {
                    return false;
                }
                // A cursor gets the cursor router attached. On failure the _calculates addition is
                // rolled back before throwing, so no half-registered cursor remains.
                if (calculate is ICursor cursor)
                {
                    if (!cursor.AddCallback(_cursorRouter))
                    {
                        _calculates.RemoveCallback(calculate);
                        throw new InvalidOperationException("Processor failed to register for cursor change events");
                    }
                    // Only one cursor is tracked; a later cursor replaces the reference used by
                    // CalcCursorLines.
                    _cursor = cursor;
                    ResultTrace.Source.Information(() => ResultTrace.GetCursorTrace(ResultTrace.GetResultProcessorTrace("Cursor added", this), cursor));
                }
                // Every ICalculate, cursor or not, is fed the current apertured lines immediately.
                _locker.LockCalculation(() =>
                {
                    FrameConnectionArrived();
                    CalculateWithAperture(calculate);
                });
                return true;
            }
            if (callback is IResultProcessingChange processingChange)
            {
                return _monitors.AddCallback(processingChange);
            }
            return false;
        }

        /// <summary>
        /// No frame leaves results untouched. A frame without data, or no cursor lines, clears the
        /// results; otherwise cursor lines are fed and the calculation runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CalculateWithCursor(ICalculation calculation)
        {
            if (!FrameAvailable())
            {
                return;
            }
            if (!FrameDataAvailable() || !CursorDataAvailable())
            {
                calculation.ClearResultValues();
            }
            else
            {
                calculation.ReceiveData(_currentFrame, _cursorLines);
                calculation.SafeCalculate();
            }
        }

        /// <summary>
        /// Same three-way rule as CalculateWithCursor, but using the apertured lines.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CalculateWithAperture(ICalculation calculation)
        {
            if (!FrameAvailable())
            {
                return;
            }
            if (!FrameDataAvailable() || !ApertureDataAvailable())
            {
                calculation.ClearResultValues();
            }
            else
            {
                calculation.ReceiveData(_currentFrame, _aperturedLines);
                calculation.SafeCalculate();
            }
        }
        /// <summary>
        /// Unlike the ICalculation overload this never clears anything, and it calls Calculate
        /// rather than SafeCalculate; without data or apertured lines the consumer keeps its
        /// previous input.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CalculateWithAperture(ICalculate calculate)
        {
            if (!FrameDataAvailable()) return;
            if (ApertureDataAvailable())
            {
                calculate.ReceiveData(_currentFrame, _aperturedLines);
                calculate.Calculate();
            }

        }

        /// <summary>
        /// Calls ReceiveFrame(null), which stores the null frame and returns at the FrameAvailable
        /// check, so Reset empties the caches without clearing or recalculating any results.
        /// </summary>
        public void Reset()
        {
            _currentFrame = null;
            _aperturedLines = null;
            _cursorLines = null;
            InvalidateCalculations();
        }

        /// <summary>
        /// Re-runs ReceiveFrame on the cached frame so line collections are rebuilt and
        /// redistributed; it does not call ComputeFrame.
        /// </summary>
        public void InvalidateCalculations()
        {
            ReceiveFrame(_currentFrame);
        }

        public virtual bool RemoveCallback(IServerChange callback)
        {
            if (callback is ICalculation calc)
            {
                // _orientation is cleared whenever the removed calculation exposes the orientation
                // key.
                if (calc.Results.ContainsKey("Orientation_DoesNotForceOffAxis"))
                {
                    _orientation = null;
                }
                // Removal mirrors the add order: the 1D set is updated first, so its Empty handler
                // unhooks cursor events before the general Empty handler unregisters from the
                // services.
                if (calc is Calculation1D calc1D)
                {
                    _1Dcalculations.RemoveCallback(calc1D);
                }
                var result = _calculations.RemoveCallback(calc);
                if (calc is Calculation1D)
                {
                    ResultTrace.Source.Information(() => ResultTrace.GetCalculationTrace(ResultTrace.GetResultProcessorTrace("1D calculation removed", this), calc, false));
                }
                else
                {
                    ResultTrace.Source.Information(() => ResultTrace.GetCalculationTrace(ResultTrace.GetResultProcessorTrace("2D calculation removed", this), calc, false));
                }
                return result;
            }
            if (callback is ICalculate calculate)
            {
                // For a cursor, cursor lines are recalculated and distributed before the router is
                // detached. _cursor is cleared under the lock only if it still points at this
                // instance, so a newer cursor is kept.
                var cursor = calculate as ICursor;
                if (cursor != null)
                {
                    CursorChanged();
                    cursor.RemoveCallback(_cursorRouter);
                    _locker.LockCalculation(() =>
                    {
                        if (ReferenceEquals(_cursor, cursor)) _cursor = null;
                    });
                }
                var result = _calculates.RemoveCallback(calculate);
                if (cursor != null)
                {
                    ResultTrace.Source.Information(() => ResultTrace.GetCursorTrace(ResultTrace.GetResultProcessorTrace("Cursor removed", this), cursor));
                }
                return result;
            }
            // Any other callback is tried against the monitor collection.
            return _monitors.RemoveCallback(callback as IResultProcessingChange);
        }

        /// <summary>
        /// No current state is replayed to callers of EventRefresh.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
        }

        #endregion

        /// <summary>
        /// Setting a partition re-runs AttachPartition, which registers with the new partition and
        /// looks up that partition's auto aperture.
        /// </summary>
        public IPartition Partition
        {
            get
            {
                return _partition;
            }
            set
            {
                AttachPartition(partition: value);
            }
        }

        #region IFrameComputingImmediate Interface

        public FrameComputingPriority ComputingPriority => FrameComputingPriority.RESULT;

        /// <summary>
        /// Builds and distributes all line collections for a frame under the lock. The frame is
        /// cached first, even when null, so later ComputeFrame and FrameConnectionArrived calls see
        /// it.
        /// </summary>
        public virtual void ReceiveFrame(IFrame frame)
        {

            _locker.LockCalculation(() =>
            {
                _currentFrame = frame;
                if (!FrameAvailable())
                {
                    return;
                }
                // A frame without data clears every calculation. CalcCursorLines then sets cursor
                // lines to null, so 1D results are cleared as well.
                if (!FrameDataAvailable())
                {
                    _calculations.CallAll(cb => cb.ClearResultValues());
                    CalcAndDistributeCursorLines();
                    return;
                }
                // Scan lines are rebuilt when a change handler has dropped them, when the frame
                // size differs from the last build, or when the partition's maximum size no longer
                // matches it. Example: a 640x480 frame after 1280x1024 ones sets the partition
                // format to 640x480 and makes new lines.
                if (_scanLines == null || _currH != frame.Height || _currW != frame.Width || _partition.MaxHeight != _currH || _partition.MaxWidth != _currW)
                {
                    _partition.SetFrameFormat(frame.Width, frame.Height);
                    _scanLines = new Shared.LineCollection(frame, _partition.LimitingFormat);
                    _currH = frame.Height;
                    _currW = frame.Width;
                }
                // Without any aperture, calculations work on the full scan lines.
                _aperturedLines = _scanLines;
                var destFormat = _partition.LimitingFormat;
                // The manual aperture applies only when the partition's limiting format covers the
                // whole frame (Major equals width and Minor equals height). For example, a 640x480
                // limiting format on a 640x480 frame qualifies.
                if (_manualAperture.IsEnabled && destFormat.Major == frame.Width && destFormat.Minor == frame.Height)
                {
                    _manualAperture.ReceiveFrame(frame);
                    _aperturedLines = new Fenreria.Shared.LineCollection(frame, _manualAperture.LimitingFormat);
                }
                // Lines are distributed once before the auto aperture runs, so calculations hold
                // the manual or scan lines while the auto aperture processes the frame.
                DistributeAperturedLines();
                if (_autoAperture.IsEnabled)
                {
                    // Result events are suppressed while the auto aperture processes the frame and
                    // restored afterwards, before the new lines are sent out.
                    foreach (var calc in _calculations.GetCallbacks())
                    {
                        calc.SupressResultEvents = true;
                    }
                    _autoAperture.ReceiveFrame(frame);
                    // When the auto aperture gives no limiting format, the partition's limiting
                    // format is used.
                    _aperturedLines = new Fenreria.Shared.LineCollection(frame, _autoAperture.LimitingFormat ?? _partition.LimitingFormat);
                    foreach (var calc in _calculations.GetCallbacks())
                    {
                        calc.SupressResultEvents = false;
                    }
                    DistributeAperturedLines();
                }
                _energyMonitor.ReceiveFrame(frame);
                // While the flag is set, cursor events raised by these Calculate calls recompute
                // cursor lines but do not run 1D calculations (see CursorChanged).
                _receivingNewFrame = true;
                _calculates.CallAll(cb => cb.Calculate());
                _receivingNewFrame = false;
                // Cursor lines are derived last, after every ICalculate, including the cursor, has
                // processed the frame.
                CalcAndDistributeCursorLines();
            });
        }

        /// <summary>
        /// Runs the pending calculations under the lock, bracketed by ProcessingStarted and
        /// ProcessingFinished notifications with the frame's timestamp, or DateTime.MinValue when
        /// there is no frame.
        /// </summary>
        public void ComputeFrame()
        {
            _locker.LockCalculation(() =>
            {
                var timeStamp = _currentFrame?.TimeStamp ?? DateTime.MinValue;
                try
                {
                    // While set, CursorChanged returns without work, so cursor events raised by
                    // calculations here do not trigger nested 1D runs.
                    _processing = true;
                    _monitors.CallAll(cb => cb.ProcessingStarted(timeStamp));
                    // Returning here still passes through finally, so monitors always get a
                    // matching ProcessingFinished.
                    if (!FrameDataAvailable())
                    {
                        return;
                    }
                    ResultTrace.Source.Information(() => ResultTrace.GetResultProcessorTrace($"Starting compute{Environment.NewLine}\t{timeStamp:O}", this));
                    // Passes are repeated until the list of non-current calculations stops
                    // changing. Example: A and B are pending, and after one pass only B is, so [B]
                    // differs from [A, B] and B runs again. If [B] is still pending after that,
                    // the loop stops.
                    var calcsNotCurrent = _calculations.GetCallbacks().Where(c => !c.IsCurrent).ToList();
                    while (calcsNotCurrent.Any())
                    {
                        calcsNotCurrent.ForEach(c =>
                        {
                            // Skips a calculation that became current while an earlier one in the
                            // same pass ran.
                            if (c.IsCurrent) return;
                            ResultTrace.Source.Information(() => ResultTrace.GetCalculationTrace(ResultTrace.GetResultProcessorTrace("Calculation starting", this), c, false));
                            c.SafeCalculate();
                            ResultTrace.Source.Information(() => ResultTrace.GetCalculationTrace(ResultTrace.GetResultProcessorTrace("Calculation complete", this), c, true));
                        });
                        var newCalcsNotCurrent = _calculations.GetCallbacks().Where(c => !c.IsCurrent).ToList();
                        if (newCalcsNotCurrent.SequenceEqual(calcsNotCurrent)) break;
                        calcsNotCurrent = newCalcsNotCurrent;
                    }
                }
                finally
                {
                    _monitors.CallAll(cb => cb.ProcessingFinished(timeStamp));
                    _processing = false;
                    ResultTrace.Source.Information(() => ResultTrace.GetResultProcessorTrace($"Finished compute{Environment.NewLine}\t{timeStamp:O}", this));
                }
            });
        }

        #endregion

        #region IDisposable Interface

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion


        private readonly ServerChangeCollection<Calculation1D> _1Dcalculations = new ServerChangeCollection<Calculation1D>();

        private readonly Fenreria.Shared.Routers.Result_Engine.AxisChangeRouter _axisChangeRouter = new Fenreria.Shared.Routers.Result_Engine.AxisChangeRouter();

        private readonly IIndicateOnAxis _axisIndicator;

        private readonly ServerChangeCollection<ICalculate> _calculates = new ServerChangeCollection<ICalculate>();

        private readonly CursorChangeRouter _cursorRouter = new CursorChangeRouter();

        private readonly DataSourceChangeRouter _dscr = new DataSourceChangeRouter();

        private readonly ISupportInterfaceX _dsTrunk;

        private readonly IManageFrameComputersImmediate _fcm;

        protected readonly ICalculationLocker _locker;

        private readonly ServerChangeCollection<IResultProcessingChange> _monitors = new ServerChangeCollection<IResultProcessingChange>();

        private readonly IMonitorProcesses _mp;

        private readonly ISupportServerChange _processor;

        private readonly ProcessorRouter _processorRouter = new ProcessorRouter();

        private readonly ProgrammableCalculationChangeRouter _settingChangeRouter = new ProgrammableCalculationChangeRouter();

        private readonly Fenreria.Shared.Routers.Result_Engine.ProgrammableSettingChangeRouter _settingContainerRouter = new Fenreria.Shared.Routers.Result_Engine.ProgrammableSettingChangeRouter();

        private readonly IProgrammableSettingsContainer _settingsContainer;

        private readonly ISupportServerChange _settingsManager;

        private readonly ISourceSelectConnect _ssc;

        protected ILineCollection _aperturedLines;

        protected IManualAperture _autoAperture;

        protected Fenreria.Shared.Routers.Result_Engine.ApertureChangeRouter _autoApertureChangeRouter;

        protected ServerChangeCollection<ICalculation> _calculations = new ServerChangeCollection<ICalculation>();

        protected IFrame _currentFrame;

        protected int _currH;

        protected int _currW;

        private ICursor _cursor;

        private ILineCollection _cursorLines;

        private bool _disposed;

        protected RawDataSourceRouter _dsRouter = new RawDataSourceRouter("ResultProcessor");

        protected IEnergyMonitor _energyMonitor;

        private EnergyMonitorChangeRouter _energyRouter;

        protected ISupportInterfaceX _engine;

        protected IManualAperture _manualAperture;

        private Fenreria.Shared.Routers.Result_Engine.ApertureChangeRouter _manualApertureChangeRouter;

        private IResult _orientation;

        protected IPartition _partition;

        private bool _processing;

        private bool _receivingNewFrame;

        protected PartitionChangeRouter _router = new PartitionChangeRouter();

        protected ILineCollection _scanLines;

        /// <summary>
        /// Acts only once and only on explicit disposal. Each unregistration failure is swallowed,
        /// so _disposed is still set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed || !disposing) return;
            // Removed from the frame computer manager before the try, so it stops receiving frames
            // even if a later step throws.
            _fcm?.RemoveFrameComputerImmediate(this);
            try
            {
                _ssc.RemoveCallbackSafe(_dscr);

                
                _settingsManager.RemoveCallbackSafe(_settingChangeRouter);
                _settingsContainer.RemoveCallbackSafe(_settingContainerRouter);
                _processor.RemoveCallbackSafe(_processorRouter);
                (_engine.GetInterfaceX("ENERGY_MONITOR") as ISupportServerChange)?.RemoveCallbackSafe(_energyRouter);
                
                _manualAperture.RemoveCallbackSafe(_manualApertureChangeRouter);
                _autoAperture.RemoveCallbackSafe(_autoApertureChangeRouter);
                _axisIndicator?.RemoveCallbackSafe(_axisChangeRouter);
                
                _mp.UnRegister(this);
                // The raw data source is resolved again through the source-select service, because
                // DSChanged may have registered _dsRouter with a newer one.
                if (_ssc?.RawDataSourceTrunk?.GetInterfaceX("RAW_DATA_SOURCE") is ISupportServerChange dataSourceEvents)
                {
                    dataSourceEvents.RemoveCallbackSafe(_dsRouter);
                }
            }
            catch
            {
            }
            _disposed = true;
        }

        /// <summary>
        /// ICalculate consumers and 2D calculations get the apertured lines; Calculation1D
        /// instances are skipped because they are fed cursor lines.
        /// </summary>
        protected virtual void DistributeAperturedLines()
        {
            _calculates.CallAll(cb => cb.ReceiveData(_currentFrame, _aperturedLines));
            _calculations.CallAll(o =>
            {
                if (o is Calculation1D) return;
                (o as ICalculate).ReceiveData(_currentFrame, _aperturedLines);
            });
        }

        /// <summary>
        /// Manual aperture enable, dimension and shape changes all end in StateChanged, which
        /// re-feeds the current frame and recomputes.
        /// </summary>
        protected virtual void InitManualApertureRouter()
        {
            _manualApertureChangeRouter = new Fenreria.Shared.Routers.Result_Engine.ApertureChangeRouter();
            _manualApertureChangeRouter.IsEnabledChange += AutoApertureIsEnabledChanged;
            _manualApertureChangeRouter.DimensionsChange += AutoApertureDimensionsChanged;
            _manualApertureChangeRouter.ShapeChange += ApertureShapeChanged;
        }


        /// <summary>
        /// Settings changes before the first frame are ignored. Afterwards only ComputeFrame runs,
        /// so line collections are not rebuilt.
        /// </summary>
        protected virtual void SettingsDistributed()
        {
            if (_currentFrame == null) return;
            ComputeFrame();
        }


        private void ApertureShapeChanged(object sender)
        {
            StateChanged();
        }

        /// <summary>
        /// Switches to a partition: it refreshes the raw data source router, registers for the
        /// partition's format changes, and resolves the auto aperture by the partition's ID.
        /// </summary>
        private void AttachPartition(IPartition partition)
        {
            _partition = partition;
            var dataSourceEvents = _ssc?.RawDataSourceTrunk?.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange;
            dataSourceEvents?.EventRefresh(_dsRouter);
            // The partition must also be a server-change source, otherwise format changes could
            // not reach LimitingFormatChange.
            if (!(_partition is ISupportServerChange suppotServerChange_partition))
            {
                throw new InvalidOperationException(
                    "The Result processor needs to be able to register the partition format change events");
            }
            if (!suppotServerChange_partition.AddCallback(_router))
            {
                throw new InvalidOperationException(
                    "The Result processor is not able to register the partition format change events");
            }

            var partitionManager = _engine.GetInterfaceX("PARTITION_MANAGER") as IPartitionManager;
            if (partitionManager == null)
            {
                throw new InvalidOperationException("ResultProcessor is unable to get the partition manager");
            }
            // The key combines the AUTO_APERTURE name, a dot and the partition ID from the
            // partition manager, so each partition has its own auto aperture.
            _autoAperture = _engine.GetInterfaceX($"{ResultEngineInterfaces.AUTO_APERTURE}.{partitionManager.IDOf(_partition)}") as IManualAperture;
            if (_autoAperture == null)
            {
                throw new InvalidOperationException("The ResultProcessor is unable to find the AutoAperture");
            }
            _autoAperture.AddCallback(_autoApertureChangeRouter);
            // EventRefresh pushes the auto aperture's current state through the router straight
            // after registering.
            _autoAperture.EventRefresh(_autoApertureChangeRouter);
        }

        private void AutoApertureDimensionsChanged(object sender)
        {
            StateChanged();
        }

        private void AutoApertureIsEnabledChanged(object sender)
        {
            StateChanged();
        }

        protected virtual void AxisChangeDistributed(bool onAxis)
        {
            StateChanged();
        }

        /// <summary>
        /// Recomputes cursor lines. Without any, every 1D result is cleared; otherwise 1D
        /// calculations are only fed the lines and run later in ComputeFrame or CursorChanged.
        /// </summary>
        private void CalcAndDistributeCursorLines()
        {
            CalcCursorLines();
            if (!CursorDataAvailable())
            {
                foreach (var trend in _1Dcalculations.GetCallbacks())
                {
                    trend.ClearResultValues();
                }
                return;
            }
            foreach (var trend2 in _1Dcalculations.GetCallbacks())
            {
                trend2.ReceiveData(_currentFrame, _cursorLines);
            }
        }

        /// <summary>
        /// Gets the cursor's line collection, which is null without frame data or without a cursor.
        /// Lines are swapped only when off axis and an orientation result is held.
        /// </summary>
        private void CalcCursorLines()
        {
            if (!FrameDataAvailable())
            {
                _cursorLines = null;
                return;
            }
            _cursorLines = _cursor?.GetMmLineCollection(false);
            if (_cursorLines.IsNullOrEmpty())
            {
                return;
            }
            if (_axisIndicator.OnAxis || _orientation == null)
            {
                return;
            }
            // The 1D calculations are fed the unswapped cursor lines, and result events are
            // suppressed only while the orientation value is read.
            IList<Calculation1D> calcs = _1Dcalculations.GetCallbacks();
            foreach (var calc in calcs)
            {
                calc.ReceiveData(_currentFrame, _cursorLines);
            }
            foreach (var calc in calcs)
            {
                calc.SupressResultEvents = true;
            }
            double? orientationResult = _orientation.Value;
            foreach (var calc in calcs)
            {
                calc.SupressResultEvents = false;
            }
            // The lines swap when the orientation exceeds π/4 (about 0.785) in either direction.
            // For example, 1.0 or -1.0 swaps and 0.5 does not; a null value fails both
            // comparisons, so nothing swaps.
            double quarterPi = Math.PI / 4.0;
            if (orientationResult > quarterPi || orientationResult < -quarterPi)
            {
                SwapCursorLines(ref _cursorLines);
            }
        }

        /// <summary>
        /// Cursor moves and tracking changes land here. The check is repeated inside the lock
        /// because _processing can change while waiting for it.
        /// </summary>
        private void CursorChanged()
        {
            if (_processing) return;
            _locker.LockCalculation(() =>
            {
                if (_processing) return;
                CalcAndDistributeCursorLines();
                // During ReceiveFrame the lines are refreshed but 1D calculations are not run,
                // because that frame's processing continues.
                if (CursorDataAvailable() && !_receivingNewFrame)
                {
                    _1Dcalculations.CallAll(c => c.SafeCalculate());
                }
            });
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool CursorDataAvailable()
        {
            return !_cursorLines.IsNullOrEmpty();
        }

        private void CursorPositionChanged(Point p, double angle)
        {
            CursorChanged();
        }

        private void CursorTrackingChanged(object sender)
        {
            CursorChanged();
        }

        /// <summary>
        /// After a data-source switch, cached lines are dropped under the lock so the next frame
        /// rebuilds them. _dsRouter is then registered with the new raw data source and refreshed.
        /// </summary>
        private void DSChanged(object sender)
        {
            _locker.LockCalculation(() =>
            {
                _scanLines = null;
                _aperturedLines = null;
                _cursorLines = null;
            });
            var dataSourceEvents = (sender as ISourceSelectConnect)?.RawDataSourceTrunk?.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange;
            if (dataSourceEvents != null)
            {
                dataSourceEvents.AddCallback(_dsRouter);
            }
            dataSourceEvents?.EventRefresh(_dsRouter);
        }

        /// <summary>
        /// Detaches _dsRouter from the outgoing raw data source. Socket and remoting failures are
        /// ignored so the switch proceeds.
        /// </summary>
        private void DSChanging(object sender)
        {
            try
            {
                if ((sender as ISourceSelectConnect)?.RawDataSourceTrunk?.GetInterfaceX("RAW_DATA_SOURCE") is ISupportServerChange dataSourceEvents)
                {
                    dataSourceEvents.RemoveCallbackSafe(_dsRouter);
                }
            }
            catch (System.Net.Sockets.SocketException)
            { }
            catch (System.Runtime.Remoting.RemotingException)
            { }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool FrameAvailable()
        {
            return _currentFrame != null;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool FrameDataAvailable()
        {
            return _currentFrame?.HasData ?? false;
        }

        /// <summary>
        /// Dropping scan lines forces the rebuild check in ReceiveFrame. Dropping apertured lines
        /// makes FrameConnectionArrived re-feed the cached frame when a new callback is added.
        /// </summary>
        private void FrameFormatChange(object sender)
        {
            _locker.LockCalculation(() =>
            {
                _scanLines = null;
                _aperturedLines = null;
                _cursorLines = null;
            });
        }
        /// <summary>
        /// Used when a callback is added: if a frame with data is cached but no apertured lines
        /// exist, ReceiveFrame rebuilds them first.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void FrameConnectionArrived()
        {
            bool frameAvailableButNoApertureData = FrameDataAvailable() && !ApertureDataAvailable();
            if (frameAvailableButNoApertureData)
            {
                ReceiveFrame(_currentFrame);
            }
        }
        /// <summary>
        /// Partition limiting-format changes invalidate the caches the same way as frame format
        /// changes.
        /// </summary>
        private void LimitingFormatChange(object sender)
        {
            _locker.LockCalculation(() =>
            {
                _scanLines = null;
                _aperturedLines = null;
                _cursorLines = null;
            });
        }

        /// <summary>
        /// An offset angle change from the processor also invalidates every cached line collection.
        /// </summary>
        private void OffsetAngleChange(object sender)
        {
            _locker.LockCalculation(() =>
            {
                _scanLines = null;
                _aperturedLines = null;
                _cursorLines = null;
            });
        }

        /// <summary>
        /// Full refresh: lines are rebuilt and distributed from the cached frame, then pending
        /// calculations are run.
        /// </summary>
        private void StateChanged()
        {
            ReceiveFrame(_currentFrame);
            ComputeFrame();
        }

        /// <summary>
        /// Reads Lines[0] once with Direction set to Vertical and once with Horizontal. It then
        /// rebuilds the list as the vertical-direction line followed by the horizontal-direction
        /// one, leaving Direction set to Vertical.
        /// </summary>
        private void SwapCursorLines(ref ILineCollection cursorLines)
        {
            (cursorLines as IAcceptDirection).Direction = Fenreria.Interfaces.ResultEngine.Orientation.Vertical;
            var left = cursorLines.Lines[0];
            cursorLines.Lines.Clear();
            (cursorLines as IAcceptDirection).Direction = Fenreria.Interfaces.ResultEngine.Orientation.Horizontal;
            var right = cursorLines.Lines[0];
            cursorLines.Lines.Clear();
            cursorLines.Lines.Add(left);
            (cursorLines as IAcceptDirection).Direction = Fenreria.Interfaces.ResultEngine.Orientation.Vertical;
            cursorLines.Lines.Add(right);
        }

        /// <summary>
        /// Null or empty apertured lines both count as no aperture data.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool ApertureDataAvailable()
        {
            return !_aperturedLines.IsNullOrEmpty();
        }
    }
}
