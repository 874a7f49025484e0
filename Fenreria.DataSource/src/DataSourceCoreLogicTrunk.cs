/*
 * Resolves the application's data source components by string key. Each is built on first request
 * and wired to the components it needs, and unknown keys fall back to the base trunk and then to
 * the main trunk passed to the constructor. Most components are cached under their key so later
 * requests share one instance, while loggers, rates, line fits and the blooming objects are
 * answered directly. Per-feature privilege flags come from a fixed table of application types
 * merged with user overrides. The main components' state is saved and restored as one nested
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.Report;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource.Config;
using EvsaLix.Diagnostics;
using EvsaLix.Configuration;
using EvsaLix.Application;
using Fenreria.Remoting;
using Fenreria.Privileges;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Loads the data source components of a Tree Pattern application
    /// </summary>
    public class DataSourceCoreLogicTrunk : CoreLogicTrunk, IPrivilege, IPersistent, IDisposable
    {
        /// <summary>
        /// Taken once from the main trunk in the constructor and returned for both logger-factory
        /// keys; every APP_LOGGER request builds its logger from it.
        /// </summary>
        protected IAppLoggerFactory WrapperLoggerFactory { get;  }

        /// <summary>
        /// Fallback resolver for any key this class and its base return null for. It must be set
        /// before SetPrivilege runs, because privilege setup reads APPLICATION_INFO, which this
        /// class does not create.
        /// </summary>
        ISupportGetInterfaceX _mainTrunk;
        /// <summary>
        /// User overrides keyed like _appPrivilege; each value starts as an empty dictionary until
        /// SetPrivilege copies in a supplied one.
        /// </summary>
        private IPrivilegeDictionary _userPrivilege;
        /// <summary>
        /// Built once on first use: maps each feature privilege key to a dictionary of application
        /// type name to allowed flag.
        /// </summary>
        private IPrivilegeDictionary _appPrivilege;

        /// <summary>
        /// Created on the first BLOOMING_CORRECTION request or the first GetState or SetState call,
        /// then reused; it is returned directly and never stored in the interface cache.
        /// </summary>
        private readonly Lazy<IBloomingCorrection> _bloomingEnabler;
        private readonly Lazy<IBloomingCorrector> _bloomingCorrector;

        public DataSourceCoreLogicTrunk(ISupportGetInterfaceX mainTrunk)
            : base()
        {
            _mainTrunk = mainTrunk;
            // Starts from an empty override set, so each feature's flag depends only on the
            // application table and the privilege helper's verdict. Because of this call,
            // PRIVILEGE_HELPER is cached during construction.
            SetPrivilege(new PrivilegeDictionary());

            WrapperLoggerFactory = mainTrunk.GetInterface<IAppLoggerFactory>("IAppLoggerFactory");
            _bloomingEnabler = new Lazy<IBloomingCorrection>(() => new BloomingCorrection());
            _bloomingCorrector = new Lazy<IBloomingCorrector>(() => new BloomingCorrector());
            // Built eagerly with a back reference to this trunk and returned unchanged for
            // POINT_SPREAD_COORDINATOR.
            _bloomingCoordinator = new PointSpreadCoordinator(this);
        }

        /// <summary>
        /// Each of these properties goes through GetInterfaceX on every access, so reading one
        /// creates and caches that component, and whatever it depends on, the first time.
        /// </summary>
        protected IManageFrameComputers FrameComputerManager => this.GetInterface<IManageFrameComputers>("FRAME_COMPUTER_MANAGER");

        protected ISourceStartStop SourceStartStop => this.GetInterface<ISourceStartStop>("START_STOP_SOURCE");

        protected ISourceSelectConnect SourceSelectConnect => this.GetInterface<ISourceSelectConnect>("SOURCE_SELECT_CONNECT");

        protected IFrameBuffer FrameBuffer => this.GetInterface<IFrameBuffer>("FRAMEBUFFER");

        protected IProcessor Processor => this.GetInterface<IProcessor>("PROCESSOR");

        protected ICapture Capture => this.GetInterface<ICapture>("CAPTURE");

        protected IConsumer Consumer => this.GetInterface<IConsumer>("CONSUMER");

        protected IAutoX AutoX => this.GetInterface<IAutoX>("AUTOX");

        protected IVideoTrigger VideoTrigger => this.GetInterface<IVideoTrigger>("VIDEO_TRIGGER");

        protected IUltracalNotification UltracalNotification => this.GetInterface<IUltracalNotification>("ULTRACAL_CLIENT");

        /// <summary>
        /// SMEAR_CORRECTOR has no creation branch of its own. It exists only after PROCESSOR has
        /// been requested; before that, the lookup passes on to the base and the main trunk.
        /// </summary>
        protected ISmearCorrection SmearCorrection => this.GetInterface<ISmearCorrection>("SMEAR_CORRECTOR");

        private readonly PointSpreadCoordinator _bloomingCoordinator;

        public override object GetInterfaceX(string interfaceX)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // Logger keys are checked before the cache guard and are never cached. Each APP_LOGGER
            // request asks the factory for a new DataSource logger, or gets an EmptyAppLogger when
            // no factory was found.
            if (interfaceX == "APP_LOGGER_FACTORY" || interfaceX == nameof(IAppLoggerFactory))
                return WrapperLoggerFactory;

            if (interfaceX == "APP_LOGGER" || interfaceX == nameof(IAppLogger))
                return (GetInterfaceX( "APP_LOGGER_FACTORY" ) as IAppLoggerFactory)?.CreateLogger( "DataSource" ) ?? new EmptyAppLogger();
#pragma warning restore CS0618 // Type or member is obsolete

            // Creation branches run only for keys not yet cached, so after the first request a
            // cached key always yields the same instance. The checks are independent ifs, and a
            // given key matches at most one creation branch.
            if (!_interfaceDict.ContainsKey(interfaceX))
            {
                // One Consumer serves both keys, so the start/stop control and the consumer are
                // the same object, whichever key is asked for first.
                if (interfaceX == "CONSUMER" || interfaceX == "START_STOP_SOURCE")
                {
                    var consumerAndStartStop = new Consumer(this);
                    _interfaceDict["CONSUMER"] = consumerAndStartStop;
                    _interfaceDict["START_STOP_SOURCE"] = consumerAndStartStop;
                }

                if (interfaceX == "SOURCE_SELECT_CONNECT")
                {
                    // Resolving CONSUMER here re-enters GetInterfaceX and caches the consumer
                    // before the connector is built, so both end up sharing it.
                    _interfaceDict[interfaceX] = new SourceSelectConnect(this,
                        this.GetInterface<IConsumer>("CONSUMER"),
                        this.GetInterface< IConsoleChannel>("CONSOLE_CHANNEL"),
                        this.GetInterface< IApplicationInfo>( "APPLICATION_INFO" ),
                        this.GetInterface< IAppLogger>( "APP_LOGGER" ) );
                }

                // The frame computer manager is passed as a lambda, so CAPTURE is not requested
                // while the frame buffer is built. Capture's construction reads FrameBuffer, so
                // resolving CAPTURE here would ask for FRAMEBUFFER again before it is cached and
                // recurse without end.
                if (interfaceX == "FRAMEBUFFER")
                    _interfaceDict[interfaceX] = new FrameBuffer( SourceStartStop, new LazyFrameComputerManager(() => FrameComputerManager));

                if (interfaceX == "PROCESSOR")
                {
                    // Creating the processor also builds the smear correction coordinator, which
                    // pulls in ULTRACAL_CLIENT and SOURCE_SELECT_CONNECT. The coordinator is
                    // cached under two keys so both names return it.
                    _interfaceDict[interfaceX] = new Processor(this);
                    SmearCorrectionCoordinator smearCorrectionCoordinator = new SmearCorrectionCoordinator(
                        new SmearPostProcessor(this), UltracalNotification, SourceSelectConnect, new SmearCorrectionDataSourceFilter());
                    _interfaceDict["SMEAR_CORRECTOR"] = smearCorrectionCoordinator;
                    _interfaceDict["SMEAR_CORRECTION_COORDINATOR"] = smearCorrectionCoordinator;
                }

                if (interfaceX == "CAPTURE" || interfaceX == "FRAME_COMPUTER_MANAGER")
                {
                    // Every argument resolves on demand, so a first CAPTURE request can build the
                    // consumer, frame buffer, processor and smear coordinator in one pass. The
                    // single Capture instance answers both CAPTURE and FRAME_COMPUTER_MANAGER, and
                    // CAPTURE_RATE is created alongside it.
                    ICapture capture = new Capture(SourceStartStop, FrameBuffer, Processor, Consumer, UltracalNotification);
                    _interfaceDict["CAPTURE"] = capture;
                    _interfaceDict["FRAME_COMPUTER_MANAGER"] = capture;
                    _interfaceDict["CAPTURE_RATE"] = new CaptureRate(this);
                }

                // If CONSUMER has never been created, the request falls through to the base or
                // main trunk. The rate is returned live and not cached, so it reflects the current
                // consumer each time.
                if (interfaceX == "SUBSCRIPTION_RATE" && _interfaceDict.ContainsKey("CONSUMER") && _interfaceDict["CONSUMER"] != null)
                    return ((IConsumer)_interfaceDict["CONSUMER"]).SubscriptionRate;

                if (interfaceX == "ULTRACAL")
                {
                    IUltracal ultracal = new Ultracal();
                    // The back reference is set through a property after construction, not passed
                    // to the constructor.
                    ultracal.DataSourceCoreLogicTrunk = this;
                    _interfaceDict[interfaceX] = ultracal;
                }

                if (interfaceX == "SETUP_EGB")
                    _interfaceDict[interfaceX] = new SetupEGB(this);

                if (interfaceX == "REFERENCE_SUBTRACT")
                    _interfaceDict[interfaceX] = new ReferenceSubtract(this);

                // As with SUBSCRIPTION_RATE, this falls through if CONSUMER was never requested. The raw
                // source trunk is read from the consumer on every call, so it follows whichever
                // source the consumer currently holds.
                if (interfaceX == "RAW_DATA_SOURCE_TRUNK" && _interfaceDict.ContainsKey("CONSUMER") && _interfaceDict["CONSUMER"] != null)
                    return ((IConsumer)_interfaceDict["CONSUMER"]).RawDataSourceTrunk;


                // Communication with DataServer (client) proxies.
                if (interfaceX == "ULTRACAL_CLIENT")
                    _interfaceDict[interfaceX] = new UltracalClient(this);

                if (interfaceX == "SETUP_EGB_CLIENT")
                    _interfaceDict[interfaceX] = new SetupEGBClient(this);

                if (interfaceX == "AUTOX_CLIENT")
                    _interfaceDict[interfaceX] = new AutoXClient(this);

                if (interfaceX == "AUTOX")
                    _interfaceDict[interfaceX] = new AutoX(this);

                if (interfaceX == "VIDEO_TRIGGER")
                    _interfaceDict[interfaceX] = new VideoTrigger(this);

                // SetPrivilege asks for this key, and treats a result that is not an
                // IPrivilegeHelper as authorizing every feature.
                if (interfaceX == "PRIVILEGE_HELPER")
                    _interfaceDict[interfaceX] = PrivilegeHelper.GetPrivilegeHelper();

                if (interfaceX == "DATA_SOURCE_FINDER")
                    _interfaceDict[interfaceX] = new DataSourceFinderProxy(this.GetInterface<IConsoleChannel>("CONSOLE_CHANNEL"), 
                        this.GetInterface<IApplicationInfo>("APPLICATION_INFO"));

                // Answered with this trunk itself, uncached, since the class implements
                // IPrivilege.
                if (interfaceX == "IPRIVILEGE")
                {
                    return this;
                }

                if (interfaceX == "EXECUTABLE_LAUNCHER")
                    _interfaceDict[interfaceX] = new ExecutableLauncher(this);

                if( interfaceX == "PROCESS" )
                    _interfaceDict[ interfaceX ] = new Fenreria.Sys.Process();

                if (interfaceX == "GAIN_CORRECTION")
                    _interfaceDict[interfaceX] = new GainTable(this);

                if (interfaceX == "BAD_PIXEL_CORRECTION")
                    _interfaceDict[interfaceX] = new SWBadPixelCorrection(this);

                if (interfaceX == "CUSTOM_ROI")
                    _interfaceDict[interfaceX] = new SWCustomROI(this);

                if (interfaceX == "BEAM_DETECTOR")
                    _interfaceDict[interfaceX] = new BeamDetector();
                // Wraps the default console channel in an interceptor over a local proxy whose
                // service agent logs through this trunk's APP_LOGGER, so console traffic lands in
                // the DataSource logger.
                if( interfaceX == "CONSOLE_CHANNEL")
                    _interfaceDict[ interfaceX ] = new LocalServiceAgentChannelInterceptor(
                         Fenreria.Remoting.ConsoleChannel.Default, 
                         new LocalServiceAgentProxy( new ServiceAgent( ChannelBuilder.Default, new AppLoggerToConsoleLoggerWrapper( this.GetInterface<IAppLogger>( "APP_LOGGER" ) ) ), 
                         ConsoleChannel.Default ) );
                if( interfaceX == "CHANNEL_BUILDER") 
                    _interfaceDict[ interfaceX ] = ChannelBuilder.Default;

                // Line fits are created anew on every request and never cached, so each caller
                // gets its own instance.
                if (interfaceX == "VERTICAL_LINE_FIT")
                    return new LineFit(SmearCorrectionDirection.Vertical);

                if (interfaceX == "HORIZONTAL_LINE_FIT")
                    return new LineFit(SmearCorrectionDirection.Horizontal);

                // The blooming objects come from the Lazy fields, so exactly one of each lives for
                // the trunk's lifetime without entering the cache.
                if (interfaceX == "BLOOMING_CORRECTION")
                    return _bloomingEnabler.Value;
                if (interfaceX == "BLOOMING_CORRECTOR")
                    return _bloomingCorrector.Value;
                if (interfaceX == "POINT_SPREAD_COORDINATOR")
                    return _bloomingCoordinator;

                // The key is the enum member's name as produced by ToString.
                if (interfaceX == DataSourceInterfaces.EG_CALCULATOR.ToString())
                    _interfaceDict[interfaceX] = new ExposureGainCalculator(this);
            }

            // Whatever base.GetInterfaceX yields is used, and only a null result sends the key on
            // to the main trunk. Keys this class never handles, such as APPLICATION_INFO, reach
            // the main trunk unless the base answers them.
            return base.GetInterfaceX(interfaceX) ?? _mainTrunk.GetInterfaceX(interfaceX);
        }

        /// <summary>
        /// Ultracal and video trigger change callbacks first make sure their component exists, so
        /// it is created before the base registers the callback. Other callbacks go straight to the
        /// base.
        /// </summary>
        public override Boolean AddCallback(IServerChange callback)
        {

            if (callback is IUltracalChange)
                GetInterfaceX("ULTRACAL");
            if (callback is IVideoTriggerChange)
                GetInterfaceX("VIDEO_TRIGGER");

            // Call the base
            return base.AddCallback(callback);
        }

        /// <summary>
        /// Returns the user override dictionary, first building the application table and the empty
        /// overrides if they do not exist yet.
        /// </summary>
        public IPrivilegeDictionary GetPrivilege()
        {
            MakeUserPrivilege();
            return _userPrivilege;
        }
        /// <summary>
        /// Runs its body only once. Every ApplicationTypes name starts allowed for each feature,
        /// then BEAM_MIC is denied eight features and BG_STANDARD is denied camera offset. Example:
        /// for BEAM_MIC, CAPTURE_PRIVILEGE holds true while SOURCERATE_PRIVILEGE holds false.
        /// </summary>
        private void MakeAppPrivilege()
        {
            if (_appPrivilege == null)
            {
                _appPrivilege = new PrivilegeDictionary();
                IPrivilegeDictionary sourceSelcetConnect = new PrivilegeDictionary();
                IPrivilegeDictionary fileConsole = new PrivilegeDictionary();
                IPrivilegeDictionary beamMaker = new PrivilegeDictionary();
                IPrivilegeDictionary startStop = new PrivilegeDictionary();
                IPrivilegeDictionary ultracal = new PrivilegeDictionary();
                IPrivilegeDictionary powerMeter = new PrivilegeDictionary();
                IPrivilegeDictionary autoExposure = new PrivilegeDictionary();
                IPrivilegeDictionary autoSetup = new PrivilegeDictionary();
                IPrivilegeDictionary autoX = new PrivilegeDictionary();
                IPrivilegeDictionary videoTrigger = new PrivilegeDictionary();
                IPrivilegeDictionary capture = new PrivilegeDictionary();
                IPrivilegeDictionary frmBufferSize = new PrivilegeDictionary();
                IPrivilegeDictionary frmComment = new PrivilegeDictionary();
                IPrivilegeDictionary writeProtect = new PrivilegeDictionary();
                IPrivilegeDictionary srcRate = new PrivilegeDictionary();
                IPrivilegeDictionary reference = new PrivilegeDictionary();
                IPrivilegeDictionary summingAverage = new PrivilegeDictionary();
                IPrivilegeDictionary summing = new PrivilegeDictionary();
                IPrivilegeDictionary average = new PrivilegeDictionary();
                IPrivilegeDictionary convolution = new PrivilegeDictionary();
                IPrivilegeDictionary cameraOffset = new PrivilegeDictionary();
                foreach (string name in Enum.GetNames(typeof(ApplicationTypes)))
                {
                    sourceSelcetConnect[name] = true;
                    fileConsole[name] = true;
                    beamMaker[name] = true;
                    startStop[name] = true;
                    ultracal[name] = true;
                    powerMeter[name] = true;
                    autoExposure[name] = true;
                    autoSetup[name] = true;
                    videoTrigger[name] = true;
                    capture[name] = true;
                    frmBufferSize[name] = true;
                    frmComment[name] = true;
                    writeProtect[name] = true;
                    srcRate[name] = true;
                    reference[name] = true;
                    summingAverage[name] = true;
                    summing[name] = true;
                    average[name] = true;
                    convolution[name] = true;
                    cameraOffset[name] = true;
                }
                // These denials come after the loop so that they overwrite the true values it set.
                fileConsole["BEAM_MIC"] = false;
                beamMaker["BEAM_MIC"] = false;
                powerMeter["BEAM_MIC"] = false;
                frmBufferSize["BEAM_MIC"] = false;
                writeProtect["BEAM_MIC"] = false;
                srcRate["BEAM_MIC"] = false;
                reference["BEAM_MIC"] = false;
                cameraOffset["BEAM_MIC"] = false;
                cameraOffset["BG_STANDARD"] = false;
                _appPrivilege["SOURCESELECTCONNECT_RIBBONBAR_PRIVILEGE"] = sourceSelcetConnect;
                _appPrivilege["FILECONSOLE_PRIVILEGE"] = fileConsole;
                _appPrivilege["BEAMMAKER_PRIVILEGE"] = beamMaker;
                _appPrivilege["POWERMETER_PRIVILEGE"] = powerMeter;
                _appPrivilege["STARTSTOP_PRIVILEGE"] = startStop;
                _appPrivilege["ULTRACAL_PRIVILEGE"] = ultracal;
                _appPrivilege["AUTOEXPOSURE_RIBBONBAR_PRIVILEGE"] = autoExposure;
                _appPrivilege["AUTOSETUP_PRIVILEGE"] = autoSetup;
                _appPrivilege["AUTOX_PRIVILEGE"] = autoX;
                _appPrivilege["VIDEOTRIGGER_PRIVILEGES"] = videoTrigger;
                _appPrivilege["CAPTURE_PRIVILEGE"] = capture;
                _appPrivilege["FRAMEBUFFERSIZE_PRIVILEGE"] = frmBufferSize;
                _appPrivilege["FRAMECOMMENT_PRIVILEGE"] = frmComment;
                _appPrivilege["WRITEPROTECT_PRIVILEGE"] = writeProtect;
                _appPrivilege["SOURCERATE_PRIVILEGE"] = srcRate;
                _appPrivilege["REFERENCE_PRIVILEGE"] = reference;
                _appPrivilege["SUMMINGAVERAGE_RIBBONBAR_PRIVILEGE"] = summingAverage;
                _appPrivilege["SUMMING_PRIVILEGE"] = summing;
                _appPrivilege["AVERAGE_PRIVILEGE"] = average;
                _appPrivilege["CONVOLUTION_PRIVILEGE"] = convolution;
                _appPrivilege["CAMERAOFFSET_RIBBONBAR_PRIVILEGE"] = cameraOffset;
            }
        }
        /// <summary>
        /// Builds the application table first, because the user dictionary takes its keys from it.
        /// Each of those keys then gets an empty override dictionary; later calls change nothing.
        /// </summary>
        private void MakeUserPrivilege()
        {
            MakeAppPrivilege();
            if (_userPrivilege == null)
            {
                _userPrivilege = new PrivilegeDictionary();
                foreach (string privilegeKey in _appPrivilege.Keys)
                {
                    _userPrivilege[privilegeKey] = new PrivilegeDictionary();
                }
            }
        }
        /// <summary>
        /// Only keys already in the application table are copied from the argument; other keys are
        /// ignored, and a null argument keeps the current overrides. Every feature's flag is then
        /// recomputed and registered again through AddInterfaceX.
        /// </summary>
        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            MakeUserPrivilege();
            if (privilege != null)
            {
                foreach (string privilageKey in _appPrivilege.Keys)
                {
                    if (privilege.ContainsKey(privilageKey))
                    {
                        // Any failure while removing the old entry is swallowed; the assignment
                        // below sets the new value either way.
                        try { _userPrivilege.Remove(privilageKey); }
                        catch { }
                        _userPrivilege[privilageKey] = privilege[privilageKey];
                    }
                }
            }

            IPrivilegeHelper h = GetInterfaceX("PRIVILEGE_HELPER") as IPrivilegeHelper;

            // Example: with no helper, authorized stays true for all 21 features. With a helper,
            // the flag is decided from the current application type, that feature's table and the
            // user's overrides for it.
            foreach (string privilageKey in _appPrivilege.Keys)
            {
                bool authorized = true;
                if (h != null)
                    authorized = h.IsAuthorized(this.GetInterface<IApplicationInfo>("APPLICATION_INFO").ApplicationType,
                                                _appPrivilege[privilageKey] as IPrivilegeDictionary,
                                                _userPrivilege[privilageKey] as IPrivilegeDictionary);
                AddInterfaceX(privilageKey, authorized);
            }
        }

        /// <summary>
        /// Reads the flag SetPrivilege registered under the panel key. If the lookup throws or
        /// yields anything but a bool, the panel counts as enabled; for example, a key that
        /// resolves to null returns true.
        /// </summary>
        public bool GetEnabled(string panel)
        {
            try
            {
                object n = GetInterfaceX(panel);
                if (n is bool)
                    return (bool)n;
            }
            catch { }

            return true;
        }

        /// <summary>
        /// The application type is not used, so this gives the same answer as the one-argument
        /// overload.
        /// </summary>
        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            try
            {
                object n = GetInterfaceX(panel);
                if (n is bool)
                    return (bool)n;
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Reading each property builds its component if needed, so saving can instantiate
        /// components. Processor is read before SmearCorrection, which makes sure the smear
        /// corrector is cached by then. Capture and VideoTrigger are cast directly, and the cast
        /// throws InvalidCastException if either does not implement IPersistent.
        /// </summary>
        public virtual IPersistentStateDictionary GetState()
        {
            var rootDictionary = new PersistentStateDictionary();
            rootDictionary.Add("SOURCE_SELECT_CONNECT", (this.SourceSelectConnect as IPersistent)?.GetState());
            rootDictionary.Add("FRAMEBUFFER", (this.FrameBuffer as IPersistent)?.GetState());
            rootDictionary.Add("PROCESSOR", (this.Processor as IPersistent)?.GetState());
            rootDictionary.Add("CAPTURE", ((IPersistent)this.Capture).GetState());
            rootDictionary.Add("VIDEO_TRIGGER", ((IPersistent)this.VideoTrigger)?.GetState());
            rootDictionary.Add("SMEAR_CORRECTION", (this.SmearCorrection as IPersistent)?.GetState());
            rootDictionary.Add("BLOOMING_CORRECTION", ((IPersistent)this._bloomingEnabler.Value)?.GetState());

            // AutoX state is added only when AutoX is persistent and returns a state.
            var autoXState = (this.AutoX as IPersistent)?.GetState();
            if (autoXState != null)
            {
                rootDictionary.Add("AUTOX", autoXState);

                // The unboxing cast requires ON to hold a bool. When it is true, the exposure gain
                // entry is dropped from the saved source state.
                if ((Boolean)autoXState["ON"])
                    RemoveEGBStates((IPersistentStateDictionary)rootDictionary[ "SOURCE_SELECT_CONNECT" ]);
            }

            return rootDictionary;
        }

        private void RemoveEGBStates(IPersistentStateDictionary state)// Remove the properties EX_G_B_STATE from the Current Exposure Gain interface ( which is an subchild of the SourceSelectConnnect )
        {
            // The argument is replaced by its DATA_SOURCE child; if that child is null, nothing is
            // removed.
            state = (IPersistentStateDictionary)state["DATA_SOURCE"];
            if (state != null)
                state.Remove("EGB");
        }

        /// <summary>
        /// Each entry is handed to its component through TryApplyValue, and a component that is not
        /// IPersistent is skipped by the null-conditional call. PROCESSOR is applied before
        /// SMEAR_CORRECTION, so the smear corrector has been created by the time its state is read.
        /// </summary>
        public virtual void SetState(IPersistentStateDictionary nodes)
        {
            nodes.TryApplyValue("SOURCE_SELECT_CONNECT", s => (this.SourceSelectConnect as IPersistent)?.SetState(s));
            nodes.TryApplyValue("FRAMEBUFFER", s => (this.FrameBuffer as IPersistent)?.SetState(s));
            nodes.TryApplyValue("PROCESSOR", s => (this.Processor as IPersistent)?.SetState(s));
            nodes.TryApplyValue("CAPTURE", s => ((IPersistent)this.Capture)?.SetState(s));
            nodes.TryApplyValue("SMEAR_CORRECTION", s => (this.SmearCorrection as IPersistent)?.SetState(s));
            nodes.TryApplyValue("BLOOMING_CORRECTION", s => ((IPersistent)this._bloomingEnabler.Value)?.SetState(s));
        }

        // IDisposable - Exceptions to our rule on dispose methods. 
        // Here because the dispose method should not need to be
        // overridden in a sub class.
#pragma warning disable 1591
        // IDisposable
        public void Dispose()
        {
            // Call the virtual implementation to actually 
            // carry out the action of disposing.
            Dispose(true);
            // Tells the runtime not to run a finalizer for this object, since disposal has already
            // happened.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing here; subclasses override it to release their own resources, with disposing
        /// set to true when it is called from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
#pragma warning restore 1591
    }
}
