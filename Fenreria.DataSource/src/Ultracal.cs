/*
 * Runs a camera calibration: it finds a black level, averages a dark frame, stores that frame as
 * the Ultracal special frame, computes a signal-to-noise ratio and then restores the data source
 * to its earlier settings. CreateUltracalFrame works as a toggle. When idle it snapshots component
 * states (GetInitialStates), forces neutral processing (CheckResources), registers itself as a
 * frame computer and waits for frames; during a run it only sets _abort. ReceiveFrame stores each
 * delivered frame in _generatedFrame and signals _frameReceived, and every waiting loop polls that
 * event once a second while checking _abort. If a beam is detected, a background thread watches
 * until it is gone; otherwise, or after that, the BeamBlocked setter runs CreateUltracal,
 * DoSignalToNoise and Exit, and Exit undoes the registrations and restores the saved states.
 */
using System;
using System.Threading;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using EvsaLix.Configuration;

using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

using Fenreria.Shared;
using System.Linq;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Besides running the calibration, it acts as a callback server for IUltracalChange and
    /// IUltracalBeamDetection listeners and notifies them of status, progress, beam detection and
    /// failure.
    /// </summary>
    public class Ultracal : SingletonRefObject, IUltracal, IUltracalNotification, ISupportServerChange, IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey
    {
        #region member variables
        protected ICoreLogicTrunk _dataSourceCoreLogicTrunk;
        protected IConsumer _consumer;

        protected ICapture _capture;
        /// <summary>
        /// Each *State field holds a snapshot taken in GetInitialStates, and SetInitialStates
        /// writes it back when the run ends.
        /// </summary>
        protected IPersistentStateDictionary _captureState;

        protected ICoreLogicTrunk _rawDSTrunk;
        protected ISubscriptionRate _subscriptionRate;
        protected IPersistentStateDictionary _subscriptionRateState;

        protected IProcessor _processor;
        protected IPersistentStateDictionary _processorState;
        protected IFrameBuffer _frameBuffer;

        protected IRawDataSource _rawDataSource;
        protected IPersistentStateDictionary _rawDSState;
        protected IEGB _egb;

        protected ISourceStartStop _startSource;
        protected IManageFrameComputers _frameComputerManager;

        protected ITrigger _trigger;
        protected IPersistentStateDictionary _triggerState;

        protected IVideoTrigger _videoTrigger;
        protected IPersistentStateDictionary _videoTriggerState;

        /// <summary>
        /// The source status read in CheckResources before the run; if it was Paused, the run
        /// starts the source and Exit stops it again.
        /// </summary>
        protected DataSourceStatus _dsStatus;

        /// <summary>
        /// The last black level set or found. It is kept between runs and reused as the search
        /// start while _levelFound is still true.
        /// </summary>
        protected int _blackLevel;
        /// <summary>
        /// Set by CreateUltracal. It is cleared on abort, on a failed search or by
        /// DataSourceChanged, so the next run searches again.
        /// </summary>
        protected bool _levelFound;

        protected bool _ultracalInProcess;
        private bool _beamSuspected;

        protected int _percentAveraged;
        protected bool _doAveragedFrame;

        /// <summary>
        /// Also acts as the cancel request: CreateUltracalFrame assigns it the current in-process
        /// flag, so a call during a run requests cancelling and a call while idle clears it.
        /// </summary>
        protected bool _abort;
        /// <summary>
        /// While true, ReceiveFrame drops incoming frames, so _generatedFrame is not replaced
        /// during the offset or SNR work.
        /// </summary>
        protected bool _lockData;

        /// <summary>
        /// Holds the latest frame that was received; the level search, beam detection, offset and
        /// SNR all read this field.
        /// </summary>
        protected Fenreria.Interfaces.IFrame _generatedFrame = new Frame(0, 0);

        protected double _signalToNoiseRatio;
        protected double _standardDeviation;
        protected enum RangeCheck
        {
            Above = 0,
            Below = 1,
            InRange = 2
        }

        protected RawDataSourceRouter _formatChangeRouter;
        /// <summary>
        /// Set when the raw source reports a frame format change. Restoring the raw source state
        /// and raising UltracalFailed are then both skipped.
        /// </summary>
        protected bool _format_changed;

        protected SourceStartStopChangeRouter _startStopRouter = new SourceStartStopChangeRouter();

        protected ServerChangeCollection<IUltracalChange> _callbacks = new ServerChangeCollection<IUltracalChange>();
        protected ServerChangeCollection<IUltracalBeamDetection> _beamDetectionCallbacks = new ServerChangeCollection<IUltracalBeamDetection>();

        /// <summary>
        /// Signaled by ReceiveFrame each time it stores a frame; the waiting loops reset it first
        /// so they only see newer frames.
        /// </summary>
        protected ManualResetEvent _frameReceived = new ManualResetEvent(false);
        /// <summary>
        /// Signaled by the processor's averaging-change event; ReceiveFrame waits on it after
        /// asking for a 64-frame average.
        /// </summary>
        protected ManualResetEvent _averageSet = new ManualResetEvent(false);

        protected bool _referenceSubtractionOn;
        private IPostProcessor _postProcessor;

        protected Fenreria.Interfaces.DataSource.IBeamDetector _beamDetector;
        #endregion member variables

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        #region constructors
        public Ultracal()
        {
            // The router is hooked up once per instance, but it only gets events while
            // CheckResources has added it to the start/stop source.
            _startStopRouter.SourceStatusChange += SourceStatusChange;
        }
        #endregion constructors
        #region Init methods called from Ultracal::Activate

        /// <summary>
        /// When the source leaves the Running state during a run, ToggleStart is used to react, so
        /// a stopped source does not leave the calibration waiting.
        /// </summary>
        private void SourceStatusChange(object sender)
        {
            var src = sender as ISourceStartStop;
            if (src == null)
            {
                throw new InvalidOperationException("Expecting an SourceStartStopp here");
            }

            if (src.Status != DataSourceStatus.Running)
            {
                if (_ultracalInProcess)
                {
                    ToggleStart();
                }
            }
        }
        /// <summary>
        /// Setting the trunk also subscribes to data source change events through a new router. A
        /// missing SOURCE_SELECT_CONNECT server makes Exit throw.
        /// </summary>
        public ICoreLogicTrunk DataSourceCoreLogicTrunk
        {
            set
            {
                _dataSourceCoreLogicTrunk = value;
                ISupportServerChange server = _dataSourceCoreLogicTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISupportServerChange;
                if (server == null)
                {

                    Exit(new UltracalException("Ultracal unable to register for Data Source Change events"));
                }
                DataSourceChangeRouter router = new DataSourceChangeRouter();
                router.DSChanged += DataSourceChanged;
                router.DSChanging += DataSourceChanging;
                server.AddCallback(router);
            }
        }

        /// <summary>
        /// Resolves the raw trunk again and hands this instance to the EGB server's
        /// ToggleStartStop. A missing server makes Exit throw.
        /// </summary>
        public void ToggleStart()
        {
            RetrieveRawDS();

            IEGBServer egbServer = (IEGBServer)_rawDSTrunk.GetInterfaceX("EGB_SERVER");
            if (egbServer == null)
            {
                Exit(new UltracalException("EGBServer unavailable"));
            }
            egbServer.ToggleStartStop(this);
        }

        /// <summary>
        /// Called once to start a run and again to cancel it. The start path returns after the beam
        /// check, and the rest of the work continues in the BeamBlocked setter or in the watcher
        /// thread.
        /// </summary>
        public virtual void CreateUltracalFrame()
        {
            // A cancel has already been requested for the current run, so repeated calls do
            // nothing.
            if (_abort && _ultracalInProcess)
            {
                return;
            }
            _frameReceived.Reset();
            _doAveragedFrame = false;
            // Being in process at this point means the call is a cancel request.
            _abort = _ultracalInProcess;
            _lockData = false;

            if (_abort)
            {
                // A run cancelled while waiting on a beam is ended here. ClearDlg reaches the
                // BeamBlocked setter, which skips the calibration steps because _abort is set.
                if (_beamSuspected)
                {
                    _levelFound = false;
                    ClearDlg();
                    Exit();
                }
                return;
            }

            // From here on this is a fresh start: listeners see the status change before any
            // component is touched.
            _format_changed = false;
            _ultracalInProcess = true;
            lock (_callbacks)
            {
                _callbacks.CallAll(cb => cb.StatusChange(this));
            }

            // The order matters: GetInitialStates needs the raw trunk, and CheckResources changes
            // settings that must already have been snapshotted.
            RetrieveRawDS();
            GetInitialStates();

            CheckResources();

            // The source is only started when it was paused; Exit later stops it again under the
            // same condition.
            if (_dsStatus == DataSourceStatus.Paused)
            {
                _startSource.Start();
            }
            _frameReceived.Reset();
            _frameComputerManager.AddFrameComputer(this);

            // The first wait returns once a frame has arrived or on abort. The frame after it is
            // then awaited so that the frame checked comes after the settings changed in
            // CheckResources.
            while (!_frameReceived.WaitOne(1000, false))
            {
                if (_abort)
                {
                    break;
                }
            }
            _frameReceived.Reset();

            while (!_frameReceived.WaitOne(1000, false))
            {
                if (_abort)
                {
                    break;
                }
            }

            // Reads or applies the black level and then runs beam detection on a frame taken at
            // that level.
            CheckForBeam();

            // With a beam present, listeners are told and the rest of the run moves to a
            // background thread, so this call returns at once.
            if (_beamSuspected)
            {
                _beamDetectionCallbacks.CallAll(cb => cb.BeamDetectionChange(this));

                // The thread waits for a new frame on each pass and re-checks the beam. It ends
                // either when the beam is gone, going on to ClearDlg and calibration, or when
                // _beamSuspected was cleared elsewhere, in which case it only notifies listeners.
                new Thread(new ThreadStart(() =>
                                           {
                                               do
                                               {
                                                   _frameReceived.Reset();
                                                   while (!_frameReceived.WaitOne(1000, false))
                                                   {
                                                       if (_abort || !_beamSuspected)
                                                       {
                                                           break;
                                                       }
                                                   }

                                               } while (_beamSuspected && _beamDetector.IsBeamPresent(_generatedFrame));
                                               if (!_beamSuspected)
                                               {
                                                   _beamDetectionCallbacks.CallAll(cb => cb.BeamDetectionChange(this));

                                                   return;
                                               }
                                               ClearDlg();
                                           })
                ) { Name = string.Format("Ultracal::CreateUltracalFrame() {0:o}", DateTime.Now) }.Start();
            }
            else
            {
                // No beam was seen, so calibration continues synchronously through the BeamBlocked
                // setter.
                BeamBlocked = true;
            }
        }

        /// <summary>
        /// Fills _consumer and _rawDSTrunk from the data source trunk; a missing interface makes
        /// Exit throw.
        /// </summary>
        protected void RetrieveRawDS()
        {
            _consumer = _dataSourceCoreLogicTrunk.GetInterfaceX("CONSUMER") as IConsumer;
            if (_consumer == null)
            {
                Exit(new UltracalException("Consumer unavailable"));
            }

            _rawDSTrunk = _consumer.RawDataSourceTrunk;
            if (_rawDSTrunk == null)
            {
                Exit(new InvalidDataSourceException("Data source trunk unavailable"));
            }
        }

        protected virtual void CheckForBeam()
        {
            // Until a level has been found, or when the camera calibrates itself, the current EGB
            // level is adopted. Otherwise the stored level is pushed back to the EGB.
            if (!_levelFound || _rawDataSource.CalibrateCamera())
            {
                _blackLevel = _egb.Blacklevel;
            }
            else
            {
                _egb.Blacklevel = _blackLevel;
            }
            GetFrame();
            _beamSuspected = _beamDetector.IsBeamPresent(_generatedFrame);
        }

        /// <summary>
        /// Clears the beam flag, notifies beam listeners under their lock, then continues
        /// calibration through BeamBlocked.
        /// </summary>
        protected void ClearDlg()
        {
            _beamSuspected = false;
            lock (_beamDetectionCallbacks)
            {
                _beamDetectionCallbacks.CallAll(cb => cb.BeamDetectionChange(this));
            }

            BeamBlocked = true;
        }

        #endregion Init methods called from Ultracal::Activate

        #region IUltracal implementation
        public bool UltracalInProcess
        {
            get { return _ultracalInProcess; }
        }

        public int PercentAveraged
        {
            get { return _percentAveraged; }
        }

        public double SNR
        {
            get { return _signalToNoiseRatio; }
        }

        /// <summary>
        /// Returns null until GetInitialStates has resolved the frame buffer.
        /// </summary>
        public IFrame UltracalFrame
        {
            get { return _frameBuffer?.GetSpecialFrame("Ultracal"); }
        }

        /// <summary>
        /// The getter reports the inverse of the beam flag. Setting it to true during a run
        /// performs the calibration, computes the SNR unless aborted, and finishes with Exit.
        /// </summary>
        public virtual bool BeamBlocked
        {
            get { return !_beamSuspected; }

            set
            {
                if (value && _ultracalInProcess)
                {
                    _beamSuspected = false;

                    if (!_abort)
                    {
                        CreateUltracal();
                    }

                    if (!_abort)
                    {
                        DoSignalToNoise();
                    }

                    Exit();
                }
            }
        }
        #endregion IUltracal implementation

        /// <summary>
        /// Normal end of a run: it unregisters the frame computer and start/stop router, stops a
        /// source that was paused before, restores the saved states, then finishes in Exit(null).
        /// </summary>
        protected void Exit()
        {
            _frameComputerManager.RemoveFrameComputer(this);

            (_startSource as ISupportServerChange)?.RemoveCallback(_startStopRouter);

            if (_dsStatus == DataSourceStatus.Paused)
            {
                _startSource.Stop();
            }

            SetInitialStates();

            // On cancel, the Ultracal special frame is marked as having no data, so a partial
            // result is not used.
            if (_abort)
            {
                var ultracal = _frameBuffer.GetSpecialFrame("Ultracal");
                if (ultracal != null)
                {
                    ultracal.HasData = false;
                }
            }
            Exit(null);
        }

        /// <summary>
        /// With an exception, it marks the run over, tries to unregister, and throws the exception
        /// to the caller, so code after such a call only runs when nothing was missing. Without
        /// one, it reports the outcome.
        /// </summary>
        protected void Exit(Exception e)
        {
            _ultracalInProcess = false;

            if (e != null)
            {
                try{_frameComputerManager.RemoveFrameComputer(this); }catch{}
                try { (_startSource as ISupportServerChange).RemoveCallback(_startStopRouter); } catch { }
                (_startSource as ISupportServerChange)?.RemoveCallback(_startStopRouter);
                throw e;
            }

            // Success writes the found level to the EGB. A plain failure raises UltracalFailed,
            // but not after a cancel or a format change.
            if (!_abort && _levelFound)
            {
                _egb.Blacklevel = _blackLevel;
            }
            else if (!_abort && !_format_changed)
            {
                _callbacks.CallAll(cb => cb.UltracalFailed(this));
            }

            // StatusChange is raised on every non-throwing end, so listeners can read
            // UltracalInProcess as false.
            _callbacks.CallAll(cb => cb.StatusChange(this));
        }

        /// <summary>
        /// Waits until the processor has applied Ultracal subtraction to the current frame, then
        /// freezes that frame and derives SNR and standard deviation from its histogram.
        /// </summary>
        private void DoSignalToNoise()
        {
            if (!_levelFound)
            {
                // With no level found, the SNR is set to -30 and no frame is processed.
                _signalToNoiseRatio = -30;
                return;
            }

            _processor.FrameAverageCount = 1;
            _processor.UltracalSubtractionOn = true;

            // Polls every 100 ms; a cancel leaves the SNR and standard deviation unchanged.
            while (((IRawFrame)_generatedFrame).Ultracaled != ProcessingStatus.Done)
            {
                if (_abort)
                {
                    return;
                }
                Thread.Sleep(100);
            }

            // This stays set after the method returns, so later frames are ignored until the next
            // CreateUltracalFrame clears it.
            _lockData = true;
            Histogram hist = new Histogram();
            hist.Set(_generatedFrame);


            SNRCalculation snrCalc = new SNRCalculation();
            _signalToNoiseRatio = snrCalc.SNR(hist);
            _standardDeviation = snrCalc.StandardDeviation;
        }

        /// <summary>
        /// A binary search over the EGB black level range, using AnalyzeFrame on a frame taken at
        /// each level. It returns true when a frame is in range, and false on cancel or when the
        /// search ends at the maximum.
        /// </summary>
        protected virtual bool FindBaseLevel()
        {
            int minBase;
            int maxBase;
            _egb.GetBlacklevelRange(out minBase, out maxBase);
            int min = minBase;
            int max = maxBase;
            // A level kept from an earlier run is tried first; otherwise the search starts
            // mid-range, for example (0 + 255) / 2 = 127.
            if (!_levelFound)
            {
                _blackLevel = (min + max) / 2;
            }

            _egb.Blacklevel = _blackLevel;

            var tooBig = false;

            // Each pass narrows [min, max]. For a range of 0..100 starting at 50: Above gives max
            // = 50 and the next level 25; then Below gives min = 25 and the level (int)37.5 = 37.
            while (true)
            {
                GetFrame();
                if (_abort)
                {
                    return false;
                }

                RangeCheck frameCheck = AnalyzeFrame();
                switch (frameCheck)
                {
                    case RangeCheck.Above:
                           max = _blackLevel;
                        tooBig = true;
                        break;
                    case RangeCheck.Below:
                        min = _blackLevel;
                        tooBig = false;
                        break;
                }

                if (frameCheck == RangeCheck.InRange)
                {
                    break;
                }

                // When the bounds are adjacent, the search widens the opposite side back to the
                // range end and continues. If that side is already at the end, it returns: true on
                // the low side, false on the high side.
                if ((max - min) == 1)
                {
                    if (tooBig)
                    {
                        if (min == minBase)
                        {
                            return true;
                        }
                        else
                        {
                            min = minBase;
                        }
                    }
                    else
                    {
                        if (max == maxBase)
                        {
                            return false;
                        }
                        else
                        {
                            max = maxBase;
                        }
                    }
                }

                _blackLevel = (int)((min + max) / 2.0);
                _egb.Blacklevel = _blackLevel;
            }

            return true;
        }

        /// <summary>
        /// Waits until _generatedFrame carries the black level just set, so analysis never reads a
        /// frame taken at the old level. A negative stamp returns at once.
        /// </summary>
        protected virtual void GetFrame()
        {
            if (((IRawFrame)_generatedFrame).BlacklevelStamp < 0)
            {
                return;
            }

            while (((IRawFrame)_generatedFrame).BlacklevelStamp != _blackLevel)
            {
                _frameReceived.Reset();
                _frameReceived.WaitOne(1000, false);
                if (_abort)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Classifies the frame against 2^24 and 2^25. Any value below 2^24 gives Below straight
        /// away; otherwise a minimum of at least 2^25 gives Above, and anything between gives
        /// InRange.
        /// </summary>
        protected virtual RangeCheck AnalyzeFrame()
        {
            int[] data = ((IRawFrame)_generatedFrame).Data;
            int min = Int32.MaxValue;

            const int lowEnd = 16777216; // is (int)Math.Pow(2,24)
            // For example, data {20000000, 40000000} has a minimum of 20000000, which lies between
            // the bounds, so the result is InRange.
            foreach (int d in data)
            {
                if (d < lowEnd)
                {
                    return RangeCheck.Below;
                }
                min = Math.Min(min, d);
            }

            const int highEnd = 33554432; // is (int)Math.Pow(2,25)
            if (min >= highEnd)
            {
                return RangeCheck.Above;
            }

            return RangeCheck.InRange;
        }

        /// <summary>
        /// Forces neutral capture and processing settings so the raw signal is measured, then
        /// resolves the EGB, the start/stop source, the frame computer manager and the beam
        /// detector.
        /// </summary>
        protected virtual void CheckResources()
        {
            _subscriptionRate.SetRate(0, 0, false);
            _capture.NumFramesToProcess = 0;

            _processor.FrameSummingCount = 1;
            _processor.FrameAverageCount = 1;
            _processor.Convolution = ConvolutionAlgorithm.None;
            _processor.Invert = false;
            _processor.Clip = false;
            _processor.UltracalSubtractionOn = false;
            _processor.ReferenceSubtractionOn = false;
            _processor.GainCorrectionOn = false;
            _processor.OffsetAngle = 0.0;
            _processor.PostProcessor = null;

            if (_videoTrigger != null)
            {
                // The first supported video trigger level is chosen.
                _videoTrigger.VideoTriggerLevel = _videoTrigger.GetSupportedVideoTriggerLevels()[0];
            }

            _rawDataSource.Gamma = 1;

            _egb = _rawDSTrunk.GetInterfaceX("EGB") as IEGB;
            if (_egb == null)
            {
                // Settings were already changed above, so they are restored before Exit throws.
                SetInitialStates();
                Exit(new UltracalException("Data source does not support EGB interface"));
            }

            _startSource = _dataSourceCoreLogicTrunk.GetInterfaceX("START_STOP_SOURCE") as ISourceStartStop;
            if (_startSource == null)
            {
                SetInitialStates();
                Exit(new UltracalException("Source Start Stop unavailable"));
            }

            // The status is read before the router is added, so Exit's Paused check refers to the
            // state before the run.
            _dsStatus = _startSource.Status;
            _startSource.AddCallback(_startStopRouter);

            _frameComputerManager = _dataSourceCoreLogicTrunk.GetInterfaceX("FRAME_COMPUTER_MANAGER") as IManageFrameComputers;
            if (_frameComputerManager == null)
            {
                SetInitialStates();
                Exit(new UltracalException("Frame Computer Manager unavailable"));
            }

            _beamDetector = _dataSourceCoreLogicTrunk.GetInterfaceX("BEAM_DETECTOR") as IBeamDetector;
            if (_beamDetector == null)
            {
                SetInitialStates();
                Exit(new UltracalException("Unable to get beam detection online"));
            }
        }

        /// <summary>
        /// Settles the black level, waits for a 64-frame averaged frame, adds its mean to the
        /// frame's subtraction offset and stores it as the Ultracal special frame.
        /// </summary>
        protected virtual void CreateUltracal()
        {
            // A camera that calibrates itself skips the level search entirely.
            if (_rawDataSource.CalibrateCamera())
            {
                _levelFound = true;
            }
            else
            {
                try
                {
                    _levelFound = FindBaseLevel();
                }
                catch
                {
                    // Any exception from the search is turned into a cancel rather than being
                    // passed on.
                    _levelFound = false;
                    _abort = true;
                }
            }

            if (!_levelFound)
            {
                return;
            }

            ProcessorRouter processorRouter = new ProcessorRouter();
            processorRouter.AveragingChange += router_AveragingChange;
            processorRouter.FiveFrames += router_FiveFrames;

            // Progress restarts at zero; router_FiveFrames raises it while the processor averages.
            _percentAveraged = 0;
            if (!(_processor as ISupportServerChange).AddCallback(processorRouter))
            {
                throw new UltracalException("Unable to register for averaging changed event");
            }

            // The next frame ReceiveFrame gets triggers the averaging request instead of being
            // stored. The frame awaited below is the first one stored after the averaging change.
            _doAveragedFrame = true;

            _frameReceived.Reset();
            while (!_frameReceived.WaitOne(1000))
            {
                if (_abort)
                {
                    break;
                }
            }

            (_processor as ISupportServerChange).RemoveCallback(processorRouter);

            // A cancel during averaging leaves no level found, so Exit(null) does not write the
            // EGB level.
            if (_abort)
            {
                _levelFound = false;
                return;
            }

            // Freezes the frame while its offset is changed and it is published.
            _lockData = true;
            ((IRawFrame)_generatedFrame).SubtractionOffset =
                CalculateOffset() + ((IRawFrame)_generatedFrame).SubtractionOffset;

            _generatedFrame.HasData = true;
            _frameBuffer.SetSpecialFrame(SpecialFrame.Ultracal, _generatedFrame);
            _lockData = false;
        }

        /// <summary>
        /// Adds 6 to the percentage for each five-frame event, so after three events it reads 18,
        /// and notifies listeners.
        /// </summary>
        protected void router_FiveFrames(object sender)
        {
            _percentAveraged += 6;
            lock (_callbacks)
            {
                _callbacks.CallAll(cb => cb.FiveFramesAveraged(this));
            }
        }

        protected void router_AveragingChange(object sender)
        {
            _averageSet.Set();
        }

        /// <summary>
        /// Returns the truncated mean of the frame data; a long sum keeps large pixel totals from
        /// overflowing. For example, {10, 20, 31} gives 61 / 3 = 20.
        /// </summary>
        protected virtual int CalculateOffset()
        {
            long sum = 0;
            int[] data = ((IRawFrame)_generatedFrame).Data;
            int length = data.Length;

            for (int i = 0; i < length; i++)
            {
                sum += data[i];
            }

            return (int)(sum / length);
        }

        /// <summary>
        /// Resolves each component and snapshots its state before CheckResources changes it.
        /// Reference subtraction and the post processor are saved separately. Trigger and video
        /// trigger are optional, and missing required parts make Exit throw.
        /// </summary>
        protected void GetInitialStates()
        {
            _subscriptionRate =
                _dataSourceCoreLogicTrunk.GetInterfaceX("SUBSCRIPTION_RATE") as ISubscriptionRate;
            if (_subscriptionRate == null)
            {
                Exit(new UltracalException("SubscriptionRate unavailable"));
            }
            _subscriptionRateState = _subscriptionRate.GetState();

            _capture = _dataSourceCoreLogicTrunk.GetInterfaceX("CAPTURE") as ICapture;
            if (_capture == null)
            {
                Exit(new UltracalException("Capture unavailable"));
            }
            _captureState = _capture.GetState();

            _processor = _dataSourceCoreLogicTrunk.GetInterfaceX("PROCESSOR") as IProcessor;
            if (_processor == null)
            {
                Exit(new UltracalException("Processor unavailable"));

            }

            _processorState = (_processor as IPersistent).GetState();

            _referenceSubtractionOn = _processor.ReferenceSubtractionOn;
            _postProcessor = _processor.PostProcessor;

            _rawDataSource = _rawDSTrunk.GetInterfaceX("RAW_DATA_SOURCE") as IRawDataSource;
            if (_rawDataSource == null)
            {
                Exit(new UltracalException("Raw Data Source unavailable"));
            }

            // Format changes are routed to FrameFormatChange so a run in progress can react.
            _formatChangeRouter = new RawDataSourceRouter("Ultracal");
            _formatChangeRouter.FrameFormatChange += FrameFormatChange;

            _rawDataSource.AddCallback(_formatChangeRouter);

            _rawDSState = (_rawDSTrunk as IPersistent).GetState();

            _trigger = _rawDSTrunk.GetInterfaceX("TRIGGER") as ITrigger;
            if (_trigger != null)
            {
                _triggerState = _trigger.GetState();
            }

            _videoTrigger = _dataSourceCoreLogicTrunk.GetInterfaceX("VIDEO_TRIGGER") as IVideoTrigger;
            if (_videoTrigger != null)
            {
                _videoTriggerState = _videoTrigger.GetState();
            }

            _frameBuffer = _dataSourceCoreLogicTrunk.GetInterfaceX("FRAMEBUFFER") as IFrameBuffer;
            if (_frameBuffer == null)
            {
                Exit(new UltracalException("Frame Buffer unavailable"));
            }
        }

        /// <summary>
        /// A format change during a run is treated like a data source change; the flag keeps
        /// SetInitialStates from restoring the old raw state.
        /// </summary>
        void FrameFormatChange(object sender)
        {
            _format_changed = true;
            DataSourceChanging(sender);
        }

        /// <summary>
        /// Reverses GetInitialStates. The frame computer removal is null-conditional because this
        /// can run before CheckResources has resolved the manager.
        /// </summary>
        protected virtual void SetInitialStates()
        {
            _frameComputerManager?.RemoveFrameComputer(this);
            _rawDataSource.RemoveCallback(_formatChangeRouter);

            (_processor as IPersistent).SetState(_processorState);
            // These two settings are restored explicitly after the state snapshot.
            _processor.ReferenceSubtractionOn = _referenceSubtractionOn;
            _processor.PostProcessor = _postProcessor;

            // Failures while restoring these components are swallowed, so Exit still notifies
            // listeners.
            try
            {
                _subscriptionRate?.SetState(_subscriptionRateState);
                _capture.SetState(_captureState);
                if (!_format_changed)
                {
                    (_rawDSTrunk as IPersistent).SetState(_rawDSState);
                }
                _trigger?.SetState(_triggerState);
                _videoTrigger?.SetState(_videoTriggerState);
            }
            catch
            {
            }
        }
        #region IFrameComputer implementation

        public FrameComputingPriority ComputingPriority
        {
            get { return FrameComputingPriority.DISPLAY; }
        }

        #endregion IFrameComputer implementation

        #region IReceiveFrames
        /// <summary>
        /// Stores each frame and wakes the waiting code. While _lockData is set, frames are
        /// dropped.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            if (_lockData)
            {
                return;
            }

            // In averaging mode the first frame only asks for a 64-frame average and blocks until
            // the processor reports the change, then the mode ends without storing that frame.
            if (_doAveragedFrame)
            {
                _averageSet.Reset();
                _processor.FrameAverageCount = 64; // ultracaled
                while (!_averageSet.WaitOne(1000))
                {
                    if (_abort)
                    {
                        return;
                    }
                }
                _doAveragedFrame = false;
                return;
            }
            this._generatedFrame = frame;

            _frameReceived.Set();

        }
        #endregion IReceiveFrames

        #region IFrameComputer members
        /// <summary>
        /// Frames are handled in ReceiveFrame; nothing is computed here.
        /// </summary>
        public void ComputeFrame()
        {

        }
        #endregion IFrameComputer members

        /// <summary>
        /// During a run, a change of data source is passed to ToggleStart.
        /// </summary>
        public void DataSourceChanging(object sender)
        {
            if (_ultracalInProcess)
            {
                ToggleStart();
            }
        }

        /// <summary>
        /// A new source makes the stored black level unusable, so the next run searches again.
        /// </summary>
        protected virtual void DataSourceChanged(object sender)
        {
            _levelFound = false;
        }

        #region ISupportServerChange implementation
        /// <summary>
        /// Only one beam detection listener is kept, because adding one clears the others. An
        /// UltracalSingleInstanceRouter replaces any earlier router of that type, and other
        /// callbacks are added as IUltracalChange.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            var beamCallback = callback as IUltracalBeamDetection;
            if (beamCallback != null)
            {
                lock (_beamDetectionCallbacks)
                {
                    _beamDetectionCallbacks.Clear();
                    return _beamDetectionCallbacks.AddCallback(beamCallback);
                }
            }
            lock (_callbacks)
            {
                if (callback is UltracalSingleInstanceRouter)
                {
                    // remove any existing single instance routers
                    var existing = _callbacks.GetCallbacks().OfType<UltracalSingleInstanceRouter>();
                    foreach (var router in existing)
                    {
                        _callbacks.RemoveCallback(router);
                    }

                    return _callbacks.AddCallback((IUltracalChange)callback);
                }

                return _callbacks.AddCallback(callback as IUltracalChange);
            }
        }

        /// <summary>
        /// Only the change-listener collection is searched; beam detection listeners are not
        /// removed here.
        /// </summary>
        public bool RemoveCallback(IServerChange callback)
        {
            lock (_callbacks)
            {
                return _callbacks.RemoveCallback(callback as IUltracalChange);
            }
        }

        public void EventRefresh(IServerChange callback)
        {

        }
        #endregion ISupportServerChange implementation

        public double StandardDeviation
        {
            get
            {
                return _standardDeviation;
            }
        }
    }
}
