/*
 * Runs an automatic exposure and gain search on the raw data source. It saves the capture and
 * subscription-rate states, registers itself as a frame computer and starts the source if needed.
 * Then it loops: it waits for a frame stamped with the exposure and gain currently held, finds
 * that frame's brightest pixel and asks the calculator for the next exposure and gain. The loop
 * ends when the calculator returns false or an abort is flagged. The saved states are then
 * restored, listeners are notified and, unless aborted, Ultracal is toggled. ReceiveFrame and
 * GetFrame share the latest frame and an auto-reset event. The data-source change handlers block
 * toggling while the source is being swapped.
 */
using System;
using System.Threading;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    public class SetupEGB : SingletonRefObject, ISetupEGB, IFrameComputer
    {                
        private readonly ICoreLogicTrunk _coreLogicTrunk;

        private IConsumer _consumer;
        private ICapture _capture;
        private IPersistentStateDictionary _captureState;
        private ICoreLogicTrunk _rawDSTrunk;
        private IEGB _egb;
        private Double _exposure;
        private Double _gain;
        private ISourceStartStop _sourceStartStop;
        private DataSourceStatus _dataSourceStatus;
        /// <summary>
        /// Created signalled, so the first wait in GetFrame returns at once and the stamps are
        /// checked immediately.
        /// </summary>
        private readonly AutoResetEvent _frameReceived = new AutoResetEvent(true);
        private IUltracal _ultracal;
        private ISubscriptionRate _subscriptionRate;
        private IPersistentStateDictionary _subscriptionRateState;
        private IProcessor _processor;
        private IManageFrameComputers _frameComputerManager;
        private readonly ServerChangeCollection<ISetupEGBChange> _callbacks = new ServerChangeCollection<ISetupEGBChange>();
        private bool _setupEGBInProcess;
        private bool _abort;
        /// <summary>
        /// A 0×0 placeholder whose stamps are compared until the first real frame arrives.
        /// </summary>
        private IFrame _generatedFrame = new Frame(0, 0);
        private ISetupEGBCalculator _egCalculator;
        /// <summary>
        /// While set, ToggleStart does nothing; it is set during a data-source swap and cleared
        /// when the swap completes.
        /// </summary>
        private bool _waitForDSChange;        
        /// <summary>
        /// Counts matching frames to skip after each new exposure/gain is chosen; see the loop in
        /// StartEGB.
        /// </summary>
        private int _waitNumFrames;

        public SetupEGB(ICoreLogicTrunk trunk)
        {
            UniqueKey = Guid.NewGuid().ToString();
            _coreLogicTrunk = trunk;
            var trunkR = _coreLogicTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISupportServerChange;
            if(trunkR == null)
            {
                // Exit with an exception clears the in-process flag, notifies listeners and then
                // throws, so construction stops here.
                Exit(new InvalidOperationException("SetupEGB unable to register for Data Source Change events"));
            }
            var dsChangeRouter = new DataSourceChangeRouter();
            dsChangeRouter.DSChanging += DataSourceChanging;
            dsChangeRouter.DSChanged += DataSourceChanged;
            if (!trunkR.AddCallback(dsChangeRouter))
            {
                throw new InvalidOperationException("SetupEGB unable to register for DataSourceChanging event");
            }
        }

        private void DataSourceChanged(object sender)
        {
            _waitForDSChange = false;
        }

        /// <summary>
        /// Runs only while a search is in progress. ToggleStart is called before the wait flag is
        /// set, because ToggleStart returns early once the flag is set.
        /// </summary>
        public void DataSourceChanging(object sender)
        {
            if (!_setupEGBInProcess)
            {
                return;
            }
            ToggleStart();
            _waitForDSChange = true;
        }

        /// <summary>
        /// Undoes StartEGB's setup. The source is stopped only when the status recorded at start
        /// was Paused. RestoreObjectStates relies on SaveObjectStates having run first.
        /// </summary>
        private void Exit()
        {
            _frameComputerManager.RemoveFrameComputer(this);
            if(_dataSourceStatus == DataSourceStatus.Paused)
            {
                _sourceStartStop.Stop();
            }       
            RestoreObjectStates();
            Exit(null);            
        }

        /// <summary>
        /// Every failure path funnels here, so listeners see the in-process flag drop before the
        /// exception propagates.
        /// </summary>
        private void Exit(Exception e)
        {
            _setupEGBInProcess = false;
            _callbacks.CallAll(cb => cb.SetupEGBStatusChange(this));
            if (e != null)
            {
                throw e;
            }
        }

        /// <summary>
        /// Each lookup that fails through Exit throws, so code after a failed lookup never runs
        /// with a null member.
        /// </summary>
        private void GetObjects()
        {
            RetrieveRawDS();
            _egb = _rawDSTrunk.GetInterfaceX("EGB") as IEGB;
            if(_egb == null)
            {
                Exit(new SetupEGBException("Data source does not support EGB interface"));
            }
            _egCalculator = _coreLogicTrunk.GetInterfaceX("EG_CALCULATOR") as ISetupEGBCalculator;
            if(_egCalculator == null)
            {
                throw new InvalidOperationException("SetupEGB could not get ISetupEGBCalculator");
            }
            _sourceStartStop = _coreLogicTrunk.GetInterfaceX("START_STOP_SOURCE") as ISourceStartStop;
            if (_sourceStartStop == null)
            {
                Exit(new SetupEGBException("Source Start Stop unavailable"));
            }
            _ultracal = _coreLogicTrunk.GetInterfaceX("ULTRACAL") as IUltracal;
            if(_ultracal == null)
            {
                Exit(new SetupEGBException("Ultracal unavailable"));
            }
            _subscriptionRate = _coreLogicTrunk.GetInterfaceX("SUBSCRIPTION_RATE") as ISubscriptionRate;
            if(_subscriptionRate == null)
            {
                Exit(new SetupEGBException("SubscriptionRate unavailable"));
            }
            _capture = _coreLogicTrunk.GetInterfaceX("CAPTURE") as ICapture;
            if (_capture == null)
            {
                Exit(new SetupEGBException("Capture unavailable"));
            }
            _processor = _coreLogicTrunk.GetInterfaceX("PROCESSOR") as IProcessor;
            if (_processor == null)
            {
                Exit(new SetupEGBException("Processor unavailable"));
            }
            _frameComputerManager = _coreLogicTrunk.GetInterfaceX("FRAME_COMPUTER_MANAGER") as IManageFrameComputers;
            if (_frameComputerManager == null)
            {
                Exit(new SetupEGBException("Frame Computer Manager unavailable"));
            }
        }

        private void RetrieveRawDS()
        {
            _consumer = _coreLogicTrunk.GetInterfaceX("CONSUMER") as IConsumer;
            if(_consumer == null)
            {
                Exit(new SetupEGBException("Consumer unavailable"));
            }
            _rawDSTrunk = _consumer.RawDataSourceTrunk;
            if(_rawDSTrunk == null)
            {
                Exit(new InvalidDataSourceException("Data source trunk unavailable"));
            }
        }

        private void RestoreObjectStates()
        {
            _subscriptionRate?.SetState(_subscriptionRateState);            
            _capture.SetState(_captureState);
        }

        private void SaveObjectStates()
        {
            _subscriptionRateState = _subscriptionRate?.GetState();            
            _captureState = _capture.GetState();
        }

        /// <summary>
        /// Exits the loop only when both stamps match within Double.Epsilon, which amounts to exact
        /// equality. Each wait times out after one second so the abort flag is rechecked. It
        /// returns false only on abort.
        /// </summary>
        private bool GetFrame()
        {
            while(Math.Abs(_generatedFrame.ExposureStamp - _exposure) >= Double.Epsilon 
                || Math.Abs(_generatedFrame.GainStamp - _gain) >= Double.Epsilon)
            {
                _frameReceived.WaitOne(1000, false);
                if (_abort)
                {
                    return false;
                }
            }
            return true;
        }

        #region IFrameComputer Members

        public FrameComputingPriority ComputingPriority => FrameComputingPriority.FRAME;

        /// <summary>
        /// Stores the frame before signalling so the woken GetFrame sees the new stamps.
        /// </summary>
        public void ReceiveFrame(IFrame frame)
        {
            _generatedFrame = frame;
            _frameReceived.Set();
        }

        public void ComputeFrame()
        {}
        #endregion

        #region IServerChange Members

        public string UniqueKey { get; }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as ISetupEGBChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as ISetupEGBChange);
        }

        public void EventRefresh(IServerChange callback)
        { }
        
        #endregion

        #region ISetupEGB Members

        /// <summary>
        /// Ignored while a data-source swap is pending. Otherwise it asks the current raw source's
        /// EGB server to toggle start or stop, passing this object.
        /// </summary>
        public void ToggleStart()
        {
            if (_waitForDSChange)
            {
                return;
            }
            RetrieveRawDS();
            var egbServer = (IEGBServer)_rawDSTrunk.GetInterfaceX("EGB_SERVER");
            if (egbServer == null)
            {
                Exit(new SetupEGBException("EGBServer unavailable"));
            }
            egbServer.ToggleStartStop(this);
        }

        /// <summary>
        /// A call while a search is running only sets the abort flag, which ends the running loop.
        /// A call while idle clears the flag and starts a new search.
        /// </summary>
        public void StartEGB()
        {
            _abort = _setupEGBInProcess;
            if (_abort) return;
            _setupEGBInProcess = true;
            _callbacks.CallAll(cb => cb.SetupEGBStatusChange(this));
            GetObjects();
            // States are saved before the rate and capture settings below are changed, so Exit can
            // put them back.
            SaveObjectStates();         
            _processor.UltracalSubtractionOn = false;
            _exposure = _egb.Exposure;
            _gain = _egb.Gain;
            _subscriptionRate.SetRate(0, 0, false);
            _capture.NumFramesToProcess = 0;
            _frameComputerManager.FramePriority = false;
            _frameComputerManager.AddFrameComputer(this);
            _dataSourceStatus = _sourceStartStop.Status;
            if(_dataSourceStatus != DataSourceStatus.Running)
            {                
                _sourceStartStop.Start();
            }
            // _waitNumFrames starts at 0, so the first matching frame is used. After a calculation
            // it is set to 1: the next matching frame sees 1 (not ≤ 0, becomes 0) and is skipped,
            // and the one after sees 0 and is used.
            while (GetFrame())
            {
                if(_abort)
                {
                    break;
                }
                if(_waitNumFrames-- <= 0)
                {
                    int frameSize = _generatedFrame.Width * _generatedFrame.Height;
                    // The scan starts at 0, so a frame with only non-positive values reports 0 to
                    // the calculator.
                    int maxDataVal = 0;
                    for (int i = 0; i < frameSize; i++)
                    {
                        if (_generatedFrame.Data[i] > maxDataVal)
                        {
                            maxDataVal = _generatedFrame.Data[i];
                        }
                    }
                    if (!_egCalculator.Calculate(maxDataVal, out _exposure, out _gain))
                    {
                        break;
                    }
                    _waitNumFrames = 1;
                }              
            }
            Exit();
            // An aborted search restores state but does not go on to Ultracal.
            if (_abort) return;
            _ultracal.ToggleStart();
        }

        public bool SetupEGBInProcess => _setupEGBInProcess;
        #endregion
    }
}
