/*
 * Drives automatic black-level control for frames from the current data source. The constructor
 * subscribes to data-source change events and to AutoXRouter notifications from AUTOX_CLIENT,
 * which keep AutoXInProcess and the enabled flag in step; each DataSourceChanged then subscribes
 * to that source's video trigger, which suspends AutoX while any level other than "Off" is set.
 * Turning AutoX on through TurnOnOff fetches the EGB controls and calculator, after which
 * ProcessFrame runs the calculator and moves Blacklevel whenever the frame minimum leaves a
 * gain-dependent window. Every frame is copied into one reused raw frame with avg subtracted.
 * GetState and SetState persist the on and enabled flags.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource;

public class AutoX : SingletonRefObject, IAutoX, IAutoXNotification, ISupportServerChange, IUniqueKey, IPersistent
{
    /// <summary>
    /// Written after construction only by autoXRouter_AutoXEnableChanged; the AutoXEnabled setter
    /// forwards to the EGB server and leaves this field alone.
    /// </summary>
    private bool _autoXEnabled;
    /// <summary>
    /// Whether AutoX was running when a video trigger disabled it; passed to TurnOnOff when the
    /// trigger returns to "Off".
    /// </summary>
    private bool _autoXPrevious;
    private readonly ServerChangeCollection<IAutoXChange> _callbacks;
    private readonly ICoreLogicTrunk _coreObs;
    private IConsumer _consumer;
    private ICoreLogicTrunk _rawDsTrunk;
    private IEGB _egb;
    private int _bMin;
    private int _bMax;
    /// <summary>
    /// Reused output frame; CreateRawFrame reallocates it only when the allocated pixel count
    /// changes.
    /// </summary>
    private IRawFrame _rawFrame;
    private IAutoXCalculator _egCalculator;
    /// <summary>
    /// Black level last requested from the EGB; ProcessFrame adjusts again only once a frame
    /// carries this value as its BlacklevelStamp.
    /// </summary>
    private int _desiredBl;
    private int _size;
    /// <summary>
    /// Window bounds compared with the frame minimum in ProcessFrame, ordered MIN &lt; TARGET &lt;
    /// MAX.
    /// </summary>
    public const int MAX_BLACKLEVEL = 25165824;
    public const int TARGET_BLACKLEVEL = 20971520;
    public const int MIN_BLACKLEVEL = 16777216;
    /// <summary>
    /// Countdown of matching frames to skip; reset to 1 after each calculation.
    /// </summary>
    private int _numFramesToIgnore;
    /// <summary>
    /// Last computed status, handed back for frames that are skipped.
    /// </summary>
    private ProcessingStatus _status;
    private ISupportServerChange _vt;
    private VideoTriggerRouter _vtRouter;
    /// <summary>
    /// Both registrations throw InvalidOperationException on failure, and each EventRefresh pushes
    /// the current state to the new router at once so the fields start in step.
    /// </summary>
    public AutoX(ICoreLogicTrunk trunk)
    {
        _autoXEnabled = true;
        _callbacks = new ServerChangeCollection<IAutoXChange>();
        Guid guid = Guid.NewGuid();
        UniqueKey = guid.ToString();
        _coreObs = trunk;
        if (_coreObs.GetInterfaceX("SOURCE_SELECT_CONNECT") is not ISupportServerChange supportServerChange)
        {
            throw new InvalidOperationException("AutoX unable to register for Data Source Change events");
        }
        DataSourceChangeRouter dataSourceChangeRouter = new DataSourceChangeRouter();
        dataSourceChangeRouter.DSChanging += DataSourceChanging;
        dataSourceChangeRouter.DSChanged += DataSourceChanged;
        if (!supportServerChange.AddCallback(dataSourceChangeRouter))
        {
            throw new InvalidOperationException("AutoX unable to register for DataSourceChanging event");
        }
        supportServerChange.EventRefresh(dataSourceChangeRouter);
        AutoXRouter autoXRouter = new AutoXRouter();
        autoXRouter.AutoXChanged += autoXRouter_AutoXChanged;
        autoXRouter.AutoXEnableChanged += autoXRouter_AutoXEnableChanged;
        // A direct cast: a non-null object of another type throws InvalidCastException here
        // instead of reaching the null check.
        ISupportServerChange autoXClient = (ISupportServerChange)trunk.GetInterfaceX("AUTOX_CLIENT");
        if (autoXClient == null)
        {
            throw new InvalidOperationException("No AutoX Client found");
        }
        if (!autoXClient.AddCallback(autoXRouter))
        {
            throw new InvalidOperationException("AutoX unable to register for needed events");
        }
        autoXClient.EventRefresh(autoXRouter);
    }
    /// <summary>
    /// A level other than "Off" while enabled records whether AutoX was running, stops it and
    /// disables AutoX. A level of "Off" re-enables and calls TurnOnOff directly with the recorded
    /// value, so the AutoXEnabled check in the AutoXOn setter is not applied; this branch also runs
    /// when the level was already off.
    /// </summary>
    private void VideoTriggerChange(object sender)
    {
        if (sender is not IVideoTrigger videoTrigger)
        {
            throw new ArgumentException("Expecting an IVideoTrigger here");
        }
        if (videoTrigger.VideoTriggerLevel != "Off" && AutoXEnabled)
        {
            _autoXPrevious = AutoXInProcess;
            if (AutoXInProcess)
            {
                AutoXOn = false;
            }
            AutoXEnabled = false;
        }
        if (videoTrigger.VideoTriggerLevel != "Off")
        {
            return;
        }
        AutoXEnabled = true;
        TurnOnOff(_autoXPrevious);
    }
    private void autoXRouter_AutoXChanged(object sender)
    {
        if (sender is not IAutoXNotification iAutoXNotification)
        {
            throw new InvalidOperationException("Expected a IAutoXNotification here");
        }
        AutoXInProcess = iAutoXNotification.AutoXInProcess;
    }
    private void autoXRouter_AutoXEnableChanged(object sender)
    {
        if (sender is not IAutoXNotification iAutoXNotification)
        {
            throw new ArgumentException("Expected and IAutoXNotification here");
        }
        _autoXEnabled = iAutoXNotification.AutoXEnabled;
    }
    /// <summary>
    /// Detaches from the old source's video trigger and, if AutoX is running, asks the EGB server
    /// to toggle start/stop before the source changes.
    /// </summary>
    public void DataSourceChanging(object sender)
    {
        _vt?.RemoveCallback(_vtRouter);
        if (AutoXInProcess)
        {
            ToggleStart();
        }
    }
    /// <summary>
    /// Subscribes a fresh VideoTriggerRouter to the new source's trigger and clears the cached raw
    /// trunk so later lookups go through the new consumer.
    /// </summary>
    private void DataSourceChanged(object sender)
    {
        _vt = (ISupportServerChange)_coreObs.GetInterfaceX("VIDEO_TRIGGER");
        if (_vt == null)
        {
            throw new InvalidOperationException("No Video Trigger Client found");
        }
        _vtRouter = new VideoTriggerRouter("AutoX");
        _vtRouter.VideoTriggerChange += VideoTriggerChange;
        if (!_vt.AddCallback(_vtRouter))
        {
            throw new InvalidOperationException("AutoX unable to register for video trigger events");
        }
        _rawDsTrunk = null;
    }
    /// <summary>
    /// Resolves the raw trunk anew on each call and passes this instance to the EGB server;
    /// ToggleStart itself does not set AutoXInProcess.
    /// </summary>
    public void ToggleStart()
    {
        GetRawDsTrunk();
        if (_rawDsTrunk.GetInterfaceX("EGB_SERVER") is not IEGBServer egbServer)
        {
            throw new AutoXException("EGBServer unavailable");
        }
        egbServer.ToggleStartStop(this);
    }
    public bool AutoXOn
    {
        get
        {
            return AutoXInProcess;
        }
        set
        {
            // Writes are ignored while disabled; otherwise TurnOnOff sets AutoXInProcess and
            // notifies callbacks.
            if (AutoXEnabled)
            {
                TurnOnOff(value);
            }
        }
    }
    /// <summary>
    /// Until GetControls has supplied a calculator, frames pass through with NotFullInRange. A
    /// frame whose exposure or gain stamp differs from the EGB's current settings is passed through
    /// unevaluated, with status left at the last result.
    /// </summary>
    public IRawFrame ProcessFrame(IFrame frame, int minValue, int maxValue, ref int avg, out ProcessingStatus status)
    {
        status = _status;
        if (_egCalculator == null)
        {
            status = ProcessingStatus.NotFullInRange;
            return CreateRawFrame(frame, avg);
        }
        if (_egb.Exposure != frame.ExposureStamp || _egb.Gain != frame.GainStamp)
        {
            return CreateRawFrame(frame, avg);
        }
        // Post-decrement: starting at 0, the first matching frame is evaluated and the counter set
        // to 1; the next is skipped (1 to 0), and the one after is evaluated again.
        if (_numFramesToIgnore-- > 0)
        {
            return CreateRawFrame(frame, avg);
        }
        _numFramesToIgnore = 1;
        _egCalculator.Calculate(maxValue, out status);
        _egb.GetGainRange(out var minGain, out var _, out var _, out var _);
        // The black-level window widens with gain above minimum. With GainStamp - minGain = 1:
        // widening = 0.16, upperLimit = 0.16*2*20971520 + 25165824 = 31876710.4, target =
        // 24326963.2.
        double widening = 0.16 * (frame.GainStamp - minGain);
        double upperLimit = widening * 2.0 * TARGET_BLACKLEVEL + MAX_BLACKLEVEL;
        double target = TARGET_BLACKLEVEL * widening + TARGET_BLACKLEVEL;
        // Adjusts only once the last requested black level shows in the frame, so corrections do
        // not stack. Above upperLimit the level is reduced, below MIN_BLACKLEVEL it is raised, and
        // both report LowLightConditions.
        if (frame.BlacklevelStamp == _desiredBl)
        {
            if (minValue > upperLimit)
            {
                status = ProcessingStatus.LowLightConditions;
                ReduceBl(minValue, target);
            }
            if (minValue < MIN_BLACKLEVEL)
            {
                status = ProcessingStatus.LowLightConditions;
                AugmentBl(minValue, target);
            }
        }
        // Stored so skipped frames report the same status.
        _status = status;
        return CreateRawFrame(frame, avg);
    }
    /// <summary>
    /// Writes data[i] - avg for every allocated pixel through a write pointer from MemoryMap,
    /// holding BitEncoding at S32 during the write and then setting the frame's original encoding.
    /// The same instance is returned while the pixel count is unchanged, so callers share it.
    /// </summary>
    private unsafe IRawFrame CreateRawFrame(IFrame frame, int avg)
    {
        int allocatedWidth = frame.AllocatedWidth;
        int allocatedHeight = frame.AllocatedHeight;
        int[] data = frame.Data;
        if (_size != allocatedWidth * allocatedHeight)
        {
            _size = allocatedWidth * allocatedHeight;
            _rawFrame = new RawFrame(allocatedWidth, allocatedHeight, DataEncoding.S32, frame.BinningX, frame.BinningY, frame.BinningType);
        }
        _rawFrame.BitEncoding = DataEncoding.S32;
        int* ptr = (int*)MemoryMap.GetMemoryPointer(_rawFrame, FileMapAccessType.Write).ToPointer();
        for (int i = 0; i < allocatedWidth * allocatedHeight; i++)
        {
            *ptr++ = data[i] - avg;
        }
        _rawFrame.BitEncoding = frame.OriginalEncoding;
        _rawFrame.Gamma = frame.Gamma;
        return _rawFrame;
    }
    /// <summary>
    /// Subtracts target/minValue of the span above _bMin (plus _bMin, at least 1) and clamps at
    /// _bMin. Example: Blacklevel 100, _bMin 0, target 20971520, minValue 41943040 gives 0.5 * 100
    /// = 50, so the new level is 50. A minValue of int.MaxValue jumps straight to _bMin.
    /// </summary>
    private void ReduceBl(int minValue, double target)
    {
        _desiredBl = 0;
        if (minValue == int.MaxValue)
        {
            _desiredBl = _bMin;
        }
        else
        {
            _desiredBl = _egb.Blacklevel - Math.Max((int)(target / minValue * (_egb.Blacklevel - _bMin) + _bMin), 1);
            if (_desiredBl == _egb.Blacklevel)
            {
                _desiredBl--;
            }
            if (_desiredBl < _bMin)
            {
                _desiredBl = _bMin;
            }
        }
        _egb.Blacklevel = _desiredBl;
    }
    /// <summary>
    /// Adds (1 - minValue/target) of the span above _bMin (plus _bMin, at least 1), capped at
    /// _bMax. Example: Blacklevel 100, _bMin 0, minValue 10485760, target 20971520 gives 0.5 * 100
    /// = 50, so 150. When minValue is 0 or the level sits at _bMin, it steps by an eighth of the
    /// range instead, e.g. 100 for a range of 0 to 800.
    /// </summary>
    private void AugmentBl(int minValue, double target)
    {
        _desiredBl = 0;
        if (minValue == 0 || _egb.Blacklevel == _bMin)
        {
            _desiredBl = _egb.Blacklevel + (_bMax - _bMin) / 8;
        }
        else
        {
            _desiredBl = _egb.Blacklevel + Math.Max((int)((1.0 - minValue / target) * (_egb.Blacklevel - _bMin) + _bMin), 1);
        }
        if (_desiredBl > _bMax)
        {
            _desiredBl = _bMax;
        }
        _egb.Blacklevel = _desiredBl;
    }
    /// <summary>
    /// Turning on calls GetControls first so the EGB, range and calculator are set before
    /// ProcessFrame uses them; a failure there throws before AutoXInProcess changes. Callbacks are
    /// notified under the collection lock.
    /// </summary>
    private void TurnOnOff(bool on)
    {
        if (on)
        {
            GetControls();
        }
        AutoXInProcess = on;
        lock (_callbacks)
        {
            _callbacks.CallAll(delegate (IAutoXChange cb)
            {
                cb.AutoXChange(this);
            });
        }
    }
    /// <summary>
    /// The local enabled field changes only when the server's notification comes back through
    /// AutoXRouter.
    /// </summary>
    private void SetEnable(bool enabled)
    {
        if (_rawDsTrunk == null)
        {
            GetRawDsTrunk();
        }
        if (_rawDsTrunk.GetInterfaceX("EGB_SERVER") is not IEGBServer iEGBServer)
        {
            throw new AutoXException("EGBServer unavailable");
        }
        iEGBServer.AutoXEnabled = enabled;
    }
    /// <summary>
    /// Seeds _desiredBl with the current level so the first frame showing that level can be
    /// adjusted.
    /// </summary>
    private void GetControls()
    {
        GetRawDsTrunk();
        _egb = (IEGB)_rawDsTrunk.GetInterfaceX("EGB");
        if (_egb == null)
        {
            throw new AutoXException("Data Source has no EGB");
        }
        _desiredBl = _egb.Blacklevel;
        _egCalculator = (_coreObs.GetInterfaceX("EG_CALCULATOR") as IAutoXCalculator) ?? throw new InvalidOperationException("AutoX could not get IAutoXCalculator");
        _egb.GetBlacklevelRange(out _bMin, out _bMax);
    }
    /// <summary>
    /// Looks up CONSUMER on each call, so a replaced consumer is picked up; throws if the consumer
    /// or its raw trunk is absent.
    /// </summary>
    private void GetRawDsTrunk()
    {
        _consumer = (IConsumer)_coreObs.GetInterfaceX("CONSUMER");
        if (_consumer == null)
        {
            throw new AutoXException("Consumer not available for AutoX");
        }
        _rawDsTrunk = _consumer.RawDataSourceTrunk;
        if (_rawDsTrunk == null)
        {
            throw new InvalidDataSourceException("Data source trunk unavailable");
        }
    }
    public bool AutoXInProcess { get; private set; }
    public bool AutoXEnabled
    {
        get
        {
            return _autoXEnabled;
        }
        set
        {
            SetEnable(value);
        }
    }
    /// <summary>
    /// Takes the same lock TurnOnOff holds while notifying, so registration and broadcast do not
    /// overlap.
    /// </summary>
    public bool AddCallback(IServerChange callback)
    {
        lock (_callbacks)
        {
            return _callbacks.AddCallback(callback as IAutoXChange);
        }
    }
    public bool RemoveCallback(IServerChange callback)
    {
        lock (_callbacks)
        {
            return _callbacks.RemoveCallback(callback as IAutoXChange);
        }
    }
    /// <summary>
    /// Callbacks that are not IAutoXChange receive nothing.
    /// </summary>
    public void EventRefresh(IServerChange callback)
    {
        if (callback is not IAutoXChange autoXChange)
        {
            return;
        }
        autoXChange.AutoXChange(this);
        autoXChange.AutoXEnableChange(this);
    }
    public string UniqueKey { get; }
    /// <summary>
    /// ON is applied before ENABLED, and ToggleStart runs only when the stored ON differs from the
    /// current state. Both steps discard any exception, leaving the state as it was if the server
    /// is missing.
    /// </summary>
    public void SetState(IPersistentStateDictionary nodes)
    {
        if (nodes == null)
        {
            return;
        }
        if (nodes.ContainsKey(AutoXState.ON.ToString()) && (bool)nodes[AutoXState.ON.ToString()] != AutoXOn)
        {
            try
            {
                ToggleStart();
            }
            catch
            {
            }
        }
        if (!nodes.ContainsKey(AutoXState.ENABLED.ToString()))
        {
            return;
        }
        try
        {
            SetEnable((bool)nodes[AutoXState.ENABLED.ToString()]);
        }
        catch
        {
        }
    }
    public IPersistentStateDictionary GetState()
    {
        IPersistentStateDictionary persistentStateDictionary = new PersistentStateDictionary();
        persistentStateDictionary[AutoXState.ON.ToString()] = AutoXOn;
        persistentStateDictionary[AutoXState.ENABLED.ToString()] = AutoXEnabled;
        return persistentStateDictionary;
    }
}
